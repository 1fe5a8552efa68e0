/*
 * Converts PMPlanDevice between its DTO and entity forms in both directions. Each overload first
 * has PMPlanScopeMapper copy the shared scope fields, then maps the Device reference through the
 * injected mapper and returns the output it was given.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;

namespace LordaLin.Imms.Data.Mappers;

internal static class PMPlanDeviceMapper
{
    internal static PMPlanDevice Map(PMPlanDevice_DTO input, PMPlanDevice output, IMapper mapper)
    {
        PMPlanScopeMapper.Map(input, output, mapper);

        output.Device = mapper.Map<Device>(input.Device);

        return output;
    }

    internal static PMPlanDevice_DTO Map(PMPlanDevice input, PMPlanDevice_DTO output, IMapper mapper)
    {
        PMPlanScopeMapper.Map(input, output, mapper);

        output.Device = mapper.Map<Device_DTO>(input.Device);

        return output;
    }
}
