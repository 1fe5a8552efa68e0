/*
 * Copies a choice's magnitude, Uuid and value between the DTO and entity forms, after
 * EntityWithIdMapper has copied the identity members. Both directions copy the same three members
 * by plain assignment, with no nested mapping.
 */
namespace LordaLin.Imms.Data.Mappers
{
    using LordaLin.Imms.Client;

    internal static class ChoiceMapper
    {
        internal static LordaLin.Imms.Data.Entities.Choice Map(Choice_DTO input, LordaLin.Imms.Data.Entities.Choice output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Magnitude = input.Magnitude;
            output.Uuid = input.Uuid;
            output.Value = input.Value;
            return output;
        }

        internal static Choice_DTO Map(LordaLin.Imms.Data.Entities.Choice input, Choice_DTO output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Magnitude = input.Magnitude;
            output.Uuid = input.Uuid;
            output.Value = input.Value;
            return output;
        }
    }
}
