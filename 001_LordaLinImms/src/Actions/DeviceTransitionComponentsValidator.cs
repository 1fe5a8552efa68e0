/*
 * Rejects a device state-machine transition when enabled component devices beneath a device in its
 * materialized-path tree are behind the states that the transition's target state requires of
 * them. ValidateAsync calls GetNoncompliantComponentNamesAsync, which loads the transition and its
 * machine's enforcement flag, then the device's path, then joins descendant devices to component
 * dependency rules and state orders. Any names it returns go through CreateErrorMessage into a
 * DeviceTransitionStatusDependencyException.
 */
using System.Linq.Expressions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions;

internal static class DeviceTransitionComponentsValidator
{
    /// <summary>
    /// Limits how many names the error message lists; any beyond this become a trailing ellipsis.
    /// </summary>
    private const int MaxDisplayedComponents = 20;

    /// <summary>
    /// Validates that all component devices under the related device satisfy the state dependencies configured for the target transition.
    /// </summary>
    internal static async Task ValidateAsync(DataContext dc, long deviceId, long transitionId, CancellationToken ct)
    {
        // An empty list means enforcement is off, the device has no path, or every component
        // complies.
        IReadOnlyList<string> noncompliantComponentNames = await GetNoncompliantComponentNamesAsync(dc, deviceId, transitionId, ct);
        if (noncompliantComponentNames.Count == 0)
        {
            return;
        }

        throw new DeviceTransitionStatusDependencyException(CreateErrorMessage(noncompliantComponentNames));
    }

    /// <summary>
    /// Gets the names of the component devices, ordered by path, that do not satisfy the target transition's state dependencies.
    /// </summary>
    internal static async Task<IReadOnlyList<string>> GetNoncompliantComponentNamesAsync(DataContext dc, long deviceId, long transitionId, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // The inner join drops a transition whose MachineId matches no machine, and a null
        // enforcement flag counts as false.
        var transition = await dc.Set<DeviceMachineTransition>()
            .Where(it => it.Id == transitionId && it.MachineId.HasValue)
            .Join(dc.Set<DeviceStateMachine>(), machineTransition => machineTransition.MachineId, machine => machine.Id,
                (machineTransition, machine) => new
                {
                    MachineId = machineTransition.MachineId,
                    TargetId = machineTransition.TargetId,
                    EnforceStateDependency = (bool?)machine.EnforceStateDependency ?? false
                })
            .SingleOrDefaultAsync(ct);
        // A missing transition, a machine that does not enforce dependencies, or an unset target
        // state lets the transition pass.
        if (transition is not { EnforceStateDependency: true, MachineId: not null, TargetId: not null })
        {
            return [];
        }

        // Load the related device's materialized path so the component query can be filtered path-first.
        var deviceArea = await dc.Set<Device>()
            .Where(it => it.Id == deviceId)
            .Select(it => it.MaterializedPath.Path)
            .SingleOrDefaultAsync(ct);
        // A missing device or a blank path also lets the transition pass.
        if (string.IsNullOrWhiteSpace(deviceArea))
        {
            return [];
        }

        // Trimming and then appending one slash makes the prefix match only descendants: for
        // "/a/b" or "/a/b/" the prefix is "/a/b/", so "/a/b/c" matches but "/a/bc" does not.
        string componentPathPrefix = deviceArea.TrimEnd('/') + "/";
        // Each remaining device yields one row per Component rule whose child machine is its
        // type's machine and whose parent machine and state are the transition's machine and
        // target.
        var componentDevices = dc.Set<Device>()
            .Where(it => it.Id != deviceId &&
                         !it.Disabled &&
                         it.MaterializedPath.Path.StartsWith(componentPathPrefix) &&
                         it.TypeId.HasValue &&
                         it.StateId.HasValue)
            .Join(dc.Set<DeviceType>(), device => device.TypeId, deviceType => deviceType.Id,
                (device, deviceType) => new { Device = device, DeviceTypeMachineId = deviceType.MachineId })
            .Join(dc.Set<DeviceStateDependency>(), record => record.DeviceTypeMachineId, dependency => dependency.ChildLifeCycleId,
                (record, dependency) => new { record.Device, Dependency = dependency })
            .Where(it => it.Dependency.ParentLifeCycleId == transition.MachineId &&
                         it.Dependency.StateId == transition.TargetId &&
                         it.Dependency.Type == DeviceStateDependencyType.Component &&
                         it.Dependency.ChildStateId != null)
            .Join(dc.Set<DeviceState>(), record => record.Device.StateId, currentState => currentState.Id,
                (record, currentState) => new { record.Device, record.Dependency, CurrentStateOrder = currentState.Order })
            .Join(dc.Set<DeviceState>(), record => record.Dependency.ChildStateId, requiredState => requiredState.Id,
                (record, requiredState) => new ComponentDependencyRecord(
                    record.Device.Id,
                    record.Device.Name,
                    record.Device.MaterializedPath.Path,
                    record.CurrentStateOrder,
                    requiredState.Order));

        // Rows are still one per device and rule, so compliance is decided in memory below.
        var noncompliantRecords = await componentDevices
            .AsNoTracking()
            .ToListAsync(ct);

        // A device fails only when all of its rules require a higher order than its current state:
        // with current order 2 and rules requiring 3 and 1, it passes. Null orders count as 0, and
        // each failing device is named once, sorted by path.
        return noncompliantRecords
            .GroupBy(it => it.DeviceId)
            .Where(group => group.All(it => it.CurrentStateOrder.GetValueOrDefault() < it.RequiredStateOrder.GetValueOrDefault()))
            .Select(group => group.OrderBy(it => it.Path).First())
            .OrderBy(it => it.Path)
            .Select(it => it.Name)
            .ToList();
    }

    /// <summary>
    /// Creates a localized user-facing error message listing the noncompliant component names.
    /// </summary>
    internal static string CreateErrorMessage(IReadOnlyCollection<string> componentNames)
    {
        // With 25 names, the first 20 are joined and "..." is appended; with 20 or fewer, all are
        // shown.
        string displayedNames = string.Join(", ", componentNames.Take(MaxDisplayedComponents));
        if (componentNames.Count > MaxDisplayedComponents)
        {
            displayedNames += "...";
        }

        return string.Format(AppResources.DeviceTransitionComponentsNotInProperStatus, displayedNames);
    }

    /// <summary>
    /// One row per pairing of a component device with a matching dependency rule.
    /// </summary>
    private sealed record ComponentDependencyRecord(long DeviceId, string Name, string Path, int? CurrentStateOrder, int? RequiredStateOrder);
}
