/*
 * Converts PMPlanDeviceType between DTO and entity in both directions. Each overload first has
 * PMPlanScopeMapper fill the common scope fields, including the plan link, then maps the
 * DeviceType reference through the shared mapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;

namespace LordaLin.Imms.Data.Mappers;

internal static class PMPlanDeviceTypeMapper
{
    internal static PMPlanDeviceType Map(PMPlanDeviceType_DTO input, PMPlanDeviceType output, IMapper mapper)
    {
        PMPlanScopeMapper.Map(input, output, mapper);

        output.DeviceType = mapper.Map<DeviceType>(input.DeviceType);

        return output;
    }

    internal static PMPlanDeviceType_DTO Map(PMPlanDeviceType input, PMPlanDeviceType_DTO output, IMapper mapper)
    {
        PMPlanScopeMapper.Map(input, output, mapper);

        output.DeviceType = mapper.Map<DeviceType_DTO>(input.DeviceType);

        return output;
    }
}
