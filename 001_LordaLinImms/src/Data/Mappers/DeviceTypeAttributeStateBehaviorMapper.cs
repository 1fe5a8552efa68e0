/*
 * Maps device type attribute state behaviors both ways through the generic EavStateBehaviorMapper,
 * whose type arguments DeviceTypeAttribute and DeviceState fix the attribute and state types
 * involved; nothing else is copied.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceTypeAttributeStateBehaviorMapper
{
    internal static DeviceTypeAttributeStateBehavior Map(DeviceTypeAttributeStateBehavior_DTO input, DeviceTypeAttributeStateBehavior output, IMapper mapper)
    {
        EavStateBehaviorMapper.Map<DeviceTypeAttribute, DeviceState>(input, output, mapper);
        return output;
    }

    internal static DeviceTypeAttributeStateBehavior_DTO Map(DeviceTypeAttributeStateBehavior input, DeviceTypeAttributeStateBehavior_DTO output, IMapper mapper)
    {
        EavStateBehaviorMapper.Map<DeviceTypeAttribute, DeviceState>(input, output, mapper);
        return output;
    }
}
