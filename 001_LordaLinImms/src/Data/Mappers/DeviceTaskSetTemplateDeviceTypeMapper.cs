/*
 * Maps the link record joining a device task set template to a device type, in both directions.
 * EntityWithIdMapper copies the identity members first, then both ends of the link go through the
 * IMapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceTaskSetTemplateDeviceTypeMapper
{
    internal static DeviceTaskSetTemplateDeviceType Map(DeviceTaskSetTemplateDeviceType_DTO input, DeviceTaskSetTemplateDeviceType output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        // Each end is passed to the IMapper for its own registered conversion rather than assigned
        // directly.
        output.DeviceTaskSetTemplate = mapper.Map<DeviceTaskSetTemplate>(input.DeviceTaskSetTemplate);
        output.DeviceType = mapper.Map<DeviceType>(input.DeviceType);
        return output;
    }

    internal static DeviceTaskSetTemplateDeviceType_DTO Map(DeviceTaskSetTemplateDeviceType input, DeviceTaskSetTemplateDeviceType_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.DeviceTaskSetTemplate = mapper.Map<DeviceTaskSetTemplate_DTO>(input.DeviceTaskSetTemplate);
        output.DeviceType = mapper.Map<DeviceType_DTO>(input.DeviceType);
        return output;
    }
}
