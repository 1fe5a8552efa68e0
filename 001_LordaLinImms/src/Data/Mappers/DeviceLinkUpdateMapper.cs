/*
 * Converts a device link update between DTO and entity. EntityUpdateMapper handles the shared
 * update fields, then the owning DeviceLink is mapped through IMapper. DeviceLinkMapper also maps
 * each link's updates, so the two refer to each other.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceLinkUpdateMapper
{
    internal static Entities.DeviceLinkUpdate Map(DeviceLinkUpdate_DTO input, Entities.DeviceLinkUpdate output, IMapper mapper)
    {
        EntityUpdateMapper.Map(input, output, mapper);

        output.DeviceLink = mapper.Map<Entities.DeviceLink>(input.DeviceLink);

        return output;
    }

    internal static DeviceLinkUpdate_DTO Map(Entities.DeviceLinkUpdate input, DeviceLinkUpdate_DTO output, IMapper mapper)
    {
        EntityUpdateMapper.Map(input, output, mapper);

        output.DeviceLink = mapper.Map<DeviceLink_DTO>(input.DeviceLink);

        return output;
    }
}
