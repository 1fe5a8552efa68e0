/*
 * Maps a condition choice, which ties an EAV association to an attribute choice with a
 * WidgetOrder, between DTO and entity. Unlike EavAttributeConditionChoiceMapper, it does not go
 * through EavAttributeConditionMapper. It calls EntityWithIdMapper directly and maps Association
 * and Choice through the IMapper.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class EavConditionChoiceMapper
    {
        internal static Data.Entities.EavConditionChoice Map(EavConditionChoice_DTO input, Data.Entities.EavConditionChoice output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Association      = mapper.Map<Data.Entities.EavAssociation>(input.Association);
            output.Choice           = mapper.Map<Data.Entities.AttributeChoice>(input.Choice);
            output.WidgetOrder      = input.WidgetOrder;
            return output;
        }

        internal static EavConditionChoice_DTO Map(Data.Entities.EavConditionChoice input, EavConditionChoice_DTO output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Association      = mapper.Map<EavAssociation_DTO>(input.Association);
            output.Choice           = mapper.Map<AttributeChoice_DTO>(input.Choice);
            output.WidgetOrder      = input.WidgetOrder;
            return output;
        }
    }
}
