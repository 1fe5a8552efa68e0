/*
 * Maps attribute conditions in both directions. EntityWithIdMapper fills the identity fields, the
 * Attribute reference goes through the IMapper, and WidgetOrder is copied as is.
 * EavAttributeConditionChoiceMapper calls these methods first, so fields added here also reach
 * choice conditions.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class EavAttributeConditionMapper
    {
        internal static Data.Entities.EavAttributeCondition Map(EavAttributeCondition_DTO input, Data.Entities.EavAttributeCondition output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Attribute    = mapper.Map<Data.Entities.EavAttribute>(input.Attribute);
            output.WidgetOrder  = input.WidgetOrder;
            return output;
        }

        internal static EavAttributeCondition_DTO Map(Data.Entities.EavAttributeCondition input, EavAttributeCondition_DTO output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Attribute    = mapper.Map<EavAttribute_DTO>(input.Attribute);
            output.WidgetOrder  = input.WidgetOrder;
            return output;
        }
    }
}
