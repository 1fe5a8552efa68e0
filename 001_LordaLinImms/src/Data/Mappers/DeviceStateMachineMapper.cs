/*
 * Converts a device state machine between its client DTO and its data entity in both directions,
 * each Map filling a caller-supplied output and returning that same object. Each direction first
 * delegates shared members to EntityStateMachineMapper, then copies the enforcement flag and
 * converts four related collections through the shared IMapper, so nested elements pass through
 * their own registered mappers.
 */
using System.Linq;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceStateMachineMapper
{
    internal static DeviceStateMachine Map(DeviceStateMachine_DTO input, DeviceStateMachine output, IMapper mapper)
    {
        EntityStateMachineMapper.Map(input, output, mapper);
        var _Temp_ChildDeviceStateDependencies = input.ChildDeviceStateDependencies;
        // A null input collection stays null rather than becoming empty; otherwise each element is
        // mapped to the entity type and gathered into an observable hash set, and the same pattern
        // repeats for the next three collections.
        output.ChildDeviceStateDependencies = _Temp_ChildDeviceStateDependencies == null ? null : _Temp_ChildDeviceStateDependencies.Map<DeviceStateDependency>(mapper).ToObservableHashSet();
        output.EnforceStateDependency = input.EnforceStateDependency;
        var _Temp_Links = input.Links;
        output.Links = _Temp_Links == null ? null : _Temp_Links.Map<DeviceStateDeviceStateMachineLink>(mapper).ToObservableHashSet();
        var _Temp_ParentDeviceStateDependencies = input.ParentDeviceStateDependencies;
        output.ParentDeviceStateDependencies = _Temp_ParentDeviceStateDependencies == null ? null : _Temp_ParentDeviceStateDependencies.Map<DeviceStateDependency>(mapper).ToObservableHashSet();
        var _Temp_Types = input.Types;
        output.Types = _Temp_Types == null ? null : _Temp_Types.Map<DeviceType>(mapper).ToObservableHashSet();
        return output;
    }

    internal static DeviceStateMachine_DTO Map(DeviceStateMachine input, DeviceStateMachine_DTO output, IMapper mapper)
    {
        EntityStateMachineMapper.Map(input, output, mapper);
        var _Temp_ChildDeviceStateDependencies = input.ChildDeviceStateDependencies;
        // Toward the DTO the collections become arrays instead of observable hash sets, so a null
        // source still yields null and an empty source yields an empty array.
        output.ChildDeviceStateDependencies = _Temp_ChildDeviceStateDependencies == null ? null : _Temp_ChildDeviceStateDependencies.Map<DeviceStateDependency_DTO>(mapper).ToArray();
        output.EnforceStateDependency = input.EnforceStateDependency;
        var _Temp_Links = input.Links;
        output.Links = _Temp_Links == null ? null : _Temp_Links.Map<DeviceStateDeviceStateMachineLink_DTO>(mapper).ToArray();
        var _Temp_ParentDeviceStateDependencies = input.ParentDeviceStateDependencies;
        output.ParentDeviceStateDependencies = _Temp_ParentDeviceStateDependencies == null ? null : _Temp_ParentDeviceStateDependencies.Map<DeviceStateDependency_DTO>(mapper).ToArray();
        var _Temp_Types = input.Types;
        output.Types = _Temp_Types == null ? null : _Temp_Types.Map<DeviceType_DTO>(mapper).ToArray();
        return output;
    }
}
