/*
 * Maps choice-typed EAV values in both directions. EavValueMapper sets the identity, Attribute and
 * Uuid fields. Then Value, which is an AttributeChoice reference rather than a scalar, is
 * converted through the IMapper.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class EavChoiceValueMapper
    {
        internal static Data.Entities.EavChoiceValue Map(EavChoiceValue_DTO input, Data.Entities.EavChoiceValue output, IMapper mapper)
        {
            EavValueMapper.Map(input, output, mapper);
            output.Value = mapper.Map<Data.Entities.AttributeChoice>(input.Value);
            return output;
        }

        internal static EavChoiceValue_DTO Map(Data.Entities.EavChoiceValue input, EavChoiceValue_DTO output, IMapper mapper)
        {
            EavValueMapper.Map(input, output, mapper);
            output.Value = mapper.Map<AttributeChoice_DTO>(input.Value);
            return output;
        }
    }
}
