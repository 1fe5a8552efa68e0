/*
 * Maps a choice set value between DTO and entity forms. A choice set value is a choice that also
 * points back to its owning ChoiceSet. ChoiceMapper copies the choice members first, then the
 * parent set is mapped through the IMapper.
 */
namespace LordaLin.Imms.Data.Mappers
{
    using LordaLin.Imms.Client;

    internal static class ChoiceSetValueMapper
    {
        internal static LordaLin.Imms.Data.Entities.ChoiceSetValue Map(ChoiceSetValue_DTO input, LordaLin.Imms.Data.Entities.ChoiceSetValue output, IMapper mapper)
        {
            ChoiceMapper.Map(input, output, mapper);
            output.ChoiceSet = mapper.Map<LordaLin.Imms.Data.Entities.ChoiceSet>(input.ChoiceSet);
            return output;
        }

        internal static ChoiceSetValue_DTO Map(LordaLin.Imms.Data.Entities.ChoiceSetValue input, ChoiceSetValue_DTO output, IMapper mapper)
        {
            ChoiceMapper.Map(input, output, mapper);
            output.ChoiceSet = mapper.Map<ChoiceSet_DTO>(input.ChoiceSet);
            return output;
        }
    }
}
