/*
 * Converts device task templates both ways: ImmsTaskTemplateMapper copies shared template members,
 * then the per-device-type settings collection is mapped element by element through the IMapper.
 */
using System.Linq;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceTaskTemplateMapper
{
    internal static DeviceTaskTemplate Map(DeviceTaskTemplate_DTO input, DeviceTaskTemplate output, IMapper mapper)
    {
        ImmsTaskTemplateMapper.Map(input, output, mapper);
        var _Temp_DeviceTypes = input.DeviceTypes;
        // Null stays null; otherwise the entity receives an observable hash set and the DTO, in
        // the reverse method, an array.
        output.DeviceTypes = _Temp_DeviceTypes == null ? null : _Temp_DeviceTypes.Map<DeviceTaskTemplateDeviceType>(mapper).ToObservableHashSet();
        return output;
    }

    internal static DeviceTaskTemplate_DTO Map(DeviceTaskTemplate input, DeviceTaskTemplate_DTO output, IMapper mapper)
    {
        ImmsTaskTemplateMapper.Map(input, output, mapper);
        var _Temp_DeviceTypes = input.DeviceTypes;
        output.DeviceTypes = _Temp_DeviceTypes == null ? null : _Temp_DeviceTypes.Map<DeviceTaskTemplateDeviceType_DTO>(mapper).ToArray();
        return output;
    }
}
