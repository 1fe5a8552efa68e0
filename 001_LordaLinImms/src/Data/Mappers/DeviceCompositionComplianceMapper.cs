/*
 * Maps device composition compliance records between the client DTO and the entity. Both
 * directions copy the id fields first, then convert the compliance and device references through
 * the IMapper and copy the Type value directly.
 */
namespace LordaLin.Imms.Data.Mappers;

using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;

internal static class DeviceCompositionComplianceMapper
{
    internal static DeviceCompositionCompliance Map(DeviceCompositionCompliance_DTO input, DeviceCompositionCompliance output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        // Unlike the other references, this call passes the entity's current Compliance as the
        // destination argument. The reverse direction maps from the input alone, and in both cases
        // the result replaces the property.
        output.Compliance = mapper.Map<Compliance_DTO, Compliance>(input.Compliance, output.Compliance);
        output.Device = mapper.Map<Device>(input.Device);
        output.Type = input.Type;
        return output;
    }

    internal static DeviceCompositionCompliance_DTO Map(DeviceCompositionCompliance input, DeviceCompositionCompliance_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Compliance = mapper.Map<Compliance_DTO>(input.Compliance);
        output.Device = mapper.Map<Device_DTO>(input.Device);
        output.Type = input.Type;
        return output;
    }
}
