/*
 * Copies the record linking a device link type to device types between its DTO and entity forms,
 * in both directions, writing into the supplied output and returning it. EntityWithIdMapper runs
 * first for the id fields. The link type and both device types are converted through the shared
 * IMapper, and Name is copied unchanged.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceLinkTypeDeviceTypeMapper
{
    internal static Entities.DeviceLinkTypeDeviceType Map(DeviceLinkTypeDeviceType_DTO input, Entities.DeviceLinkTypeDeviceType output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.DeviceType = mapper.Map<Entities.DeviceType>(input.DeviceType);
        output.LinkType = mapper.Map<Entities.DeviceLinkType>(input.LinkType);
        output.Name = input.Name;
        // PointType maps to the same device type entity as DeviceType.
        output.PointType = mapper.Map<Entities.DeviceType>(input.PointType);

        return output;        
    }

    internal static DeviceLinkTypeDeviceType_DTO Map(Entities.DeviceLinkTypeDeviceType input, DeviceLinkTypeDeviceType_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.DeviceType = mapper.Map<DeviceType_DTO>(input.DeviceType);
        output.LinkType = mapper.Map<DeviceLinkType_DTO>(input.LinkType);
        output.Name = input.Name;
        output.PointType = mapper.Map<DeviceType_DTO>(input.PointType);

        return output;
    }

}
