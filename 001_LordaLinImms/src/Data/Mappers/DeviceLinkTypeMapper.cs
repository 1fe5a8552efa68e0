/*
 * Converts a device link type between DTO and entity, writing into the given output.
 * EntityLinkTypeMapper fills the shared link-type fields, then LinkByDevice is copied and each
 * template is mapped through IMapper.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceLinkTypeMapper
{
    internal static Entities.DeviceLinkType Map(DeviceLinkType_DTO input, Entities.DeviceLinkType output, IMapper mapper)
    {
        EntityLinkTypeMapper.Map(input, output, mapper);

        output.LinkByDevice = input.LinkByDevice;
        // A null Templates stays null. The entity gets an observable hash set, and the DTO gets an
        // array.
        output.Templates = input.Templates?.Map<Entities.DeviceLinkTypeDeviceType>(mapper).ToObservableHashSet();

        return output;
    }

    internal static DeviceLinkType_DTO Map(Entities.DeviceLinkType input, DeviceLinkType_DTO output, IMapper mapper)
    {
        EntityLinkTypeMapper.Map(input, output, mapper);

        output.LinkByDevice = input.LinkByDevice;
        output.Templates = input.Templates?.Map<DeviceLinkTypeDeviceType_DTO>(mapper).ToArray();

        return output;
    }
}
