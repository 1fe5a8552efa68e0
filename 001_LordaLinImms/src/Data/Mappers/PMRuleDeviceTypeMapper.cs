/*
 * Converts PMRuleDeviceType between DTO and entity in both directions.
 * PMRuleWorkFormAssociationMapper first fills the common association fields. The DeviceType
 * reference is then mapped to the entity or DTO form through the same mapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;

namespace LordaLin.Imms.Data.Mappers;

internal static class PMRuleDeviceTypeMapper
{
    internal static PMRuleDeviceType Map(PMRuleDeviceType_DTO input, PMRuleDeviceType output, IMapper mapper)
    {
        PMRuleWorkFormAssociationMapper.Map(input, output, mapper);

        output.DeviceType = mapper.Map<DeviceType>(input.DeviceType);

        return output;
    }

    internal static PMRuleDeviceType_DTO Map(PMRuleDeviceType input, PMRuleDeviceType_DTO output, IMapper mapper)
    {
        PMRuleWorkFormAssociationMapper.Map(input, output, mapper);

        output.DeviceType = mapper.Map<DeviceType_DTO>(input.DeviceType);

        return output;
    }
}
