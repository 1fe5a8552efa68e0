/*
 * Maps allowed connections between device types in both directions. EntityWithIdMapper copies
 * identity members, AllowedFrom and AllowedTo are assigned directly, and both LinkType and
 * MainType, each a device type, go through the IMapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceTypeAllowedConnectionMapper
{
    internal static DeviceTypeAllowedConnection Map(DeviceTypeAllowedConnection_DTO input, DeviceTypeAllowedConnection output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.AllowedFrom = input.AllowedFrom;
        output.AllowedTo = input.AllowedTo;
        // LinkType and MainType share one target type, so the same device type mapping serves both
        // ends.
        output.LinkType = mapper.Map<DeviceType>(input.LinkType);
        output.MainType = mapper.Map<DeviceType>(input.MainType);
        return output;
    }

    internal static DeviceTypeAllowedConnection_DTO Map(DeviceTypeAllowedConnection input, DeviceTypeAllowedConnection_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.AllowedFrom = input.AllowedFrom;
        output.AllowedTo = input.AllowedTo;
        output.LinkType = mapper.Map<DeviceType_DTO>(input.LinkType);
        output.MainType = mapper.Map<DeviceType_DTO>(input.MainType);
        return output;
    }
}
