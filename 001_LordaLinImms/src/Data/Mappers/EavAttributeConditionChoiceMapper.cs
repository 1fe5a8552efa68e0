/*
 * Maps choice-based attribute conditions in both directions. It first runs
 * EavAttributeConditionMapper for the inherited Attribute and WidgetOrder fields, then converts
 * the one extra Choice reference through the IMapper. The given output object is filled and
 * returned.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class EavAttributeConditionChoiceMapper
    {
        internal static Data.Entities.EavAttributeConditionChoice Map(EavAttributeConditionChoice_DTO input, Data.Entities.EavAttributeConditionChoice output, IMapper mapper)
        {
            EavAttributeConditionMapper.Map(input, output, mapper);
            output.Choice       = mapper.Map<Data.Entities.AttributeChoice>(input.Choice);
            return output;
        }

        internal static EavAttributeConditionChoice_DTO Map(Data.Entities.EavAttributeConditionChoice input, EavAttributeConditionChoice_DTO output, IMapper mapper)
        {
            EavAttributeConditionMapper.Map(input, output, mapper);
            output.Choice       = mapper.Map<AttributeChoice_DTO>(input.Choice);
            return output;
        }
    }
}
