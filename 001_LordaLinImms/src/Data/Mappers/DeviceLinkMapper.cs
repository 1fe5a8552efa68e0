/*
 * Copies a device link between its client DTO and its data entity in both directions, filling the
 * output object the caller passes in and returning that same instance. Each direction first runs
 * EntityLinkMapper for the shared link fields, then copies the flags directly and passes every
 * referenced device, template and update to the shared IMapper.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceLinkMapper
{
    internal static Entities.DeviceLink Map(DeviceLink_DTO input, Entities.DeviceLink output, IMapper mapper)
    {
        EntityLinkMapper.Map(input, output, mapper);

        output.Disabled = input.Disabled;
        // FromPort, ToPoint and ToPort are all mapped to the device entity type, as FromPoint is.
        output.FromPoint = mapper.Map<Entities.Device>(input.FromPoint);
        output.FromPort = mapper.Map<Entities.Device>(input.FromPort);
        output.LastUpdate = mapper.Map<Entities.DeviceLinkUpdate>(input.LastUpdate);
        output.MarkedForPurge = input.MarkedForPurge;
        output.Provider = mapper.Map<Entities.Device>(input.Provider);
        output.Template = mapper.Map<Entities.AssemblyTemplateElement>(input.Template);
        output.ToPoint = mapper.Map<Entities.Device>(input.ToPoint);
        output.ToPort = mapper.Map<Entities.Device>(input.ToPort);
        // A null Updates collection leaves output.Updates null; otherwise the mapped updates are
        // collected into an observable hash set for the entity.
        output.Updates = input.Updates?.Map<Entities.DeviceLinkUpdate>(mapper).ToObservableHashSet();

        return output;

    }

    internal static DeviceLink_DTO Map(Entities.DeviceLink input, DeviceLink_DTO output, IMapper mapper)
    {
        EntityLinkMapper.Map(input, output, mapper);

        output.FromPoint = mapper.Map<Device_DTO>(input.FromPoint);
        output.FromPort = mapper.Map<Device_DTO>(input.FromPort);
        output.LastUpdate = mapper.Map<DeviceLinkUpdate_DTO>(input.LastUpdate);
        output.MarkedForPurge = input.MarkedForPurge;
        output.Disabled = input.Disabled;
        output.Provider = mapper.Map<Device_DTO>(input.Provider);
        output.Template = mapper.Map<AssemblyTemplateElement_DTO>(input.Template);
        output.ToPoint = mapper.Map<Device_DTO>(input.ToPoint);
        output.ToPort = mapper.Map<Device_DTO>(input.ToPort);
        // In this direction the updates become a plain array, and a null collection again stays
        // null.
        output.Updates = input.Updates?.Map<DeviceLinkUpdate_DTO>(mapper).ToArray();

        return output;

    }
}
