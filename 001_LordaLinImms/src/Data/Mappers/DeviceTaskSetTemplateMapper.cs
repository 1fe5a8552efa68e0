/*
 * Converts device task set templates both ways: ImmsTaskSetTemplateMapper handles shared template
 * members, then the device type links and the Source template are mapped.
 */
using System.Linq;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceTaskSetTemplateMapper
{
    internal static DeviceTaskSetTemplate Map(DeviceTaskSetTemplate_DTO input, DeviceTaskSetTemplate output, IMapper mapper)
    {
        ImmsTaskSetTemplateMapper.Map(input, output, mapper);
        var _Temp_DeviceTypes = input.DeviceTypes;
        // A null link collection stays null; the entity side collects mapped links into an
        // observable hash set, while the DTO side builds an array.
        output.DeviceTypes = _Temp_DeviceTypes == null ? null : _Temp_DeviceTypes.Map<DeviceTaskSetTemplateDeviceType>(mapper).ToObservableHashSet();
        // Source is another template of the same type, so the IMapper handles it as a nested
        // template.
        output.Source = mapper.Map<DeviceTaskSetTemplate>(input.Source);
        return output;
    }

    internal static DeviceTaskSetTemplate_DTO Map(DeviceTaskSetTemplate input, DeviceTaskSetTemplate_DTO output, IMapper mapper)
    {
        ImmsTaskSetTemplateMapper.Map(input, output, mapper);
        var _Temp_DeviceTypes = input.DeviceTypes;
        output.DeviceTypes = _Temp_DeviceTypes == null ? null : _Temp_DeviceTypes.Map<DeviceTaskSetTemplateDeviceType_DTO>(mapper).ToArray();
        output.Source = mapper.Map<DeviceTaskSetTemplate_DTO>(input.Source);
        return output;
    }
}
