/*
 * Builds the feeder view model for the device link whose provider is the current device. Execute
 * loads that link with both end devices, then the current device and its link-point children, and
 * fills one shared model with length, edit permission, end and termination states, available
 * transitions and open case counts. It returns DeviceFeederModel.Default when no link or no user
 * is found, and throws when the device query yields nothing. A task lookup is built once and
 * handed to both termination updates, so matching terminations do not each query their tasks.
 */
using System.Diagnostics;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace LordaLin.Imms.Actions;

public sealed class GetDeviceFeederModelAction : DeviceAction, IDataAction<DeviceFeederModel>
{
    private const string TypeName = nameof(GetDeviceFeederModelAction);

    private readonly ILogger logger = Logging.GetLogger<GetDeviceFeederModelAction>();

    public async Task<DeviceFeederModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // One start timestamp feeds all three completion logs, so early exits also report elapsed
        // time.
        var start = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var deviceLink = await GetDeviceLinkAsync(dc, ct);

        // With no link for this provider the user is never loaded and the default model is
        // returned.
        if (deviceLink == null)
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(start));
            return DeviceFeederModel.Default;
        }

        var user = await GetUserAsync(dc, ct);

        if (user == null)
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(start));
            return DeviceFeederModel.Default;
        }

        // Unlike the link and user checks above, a missing device is treated as an error rather
        // than returning the default model.
        var device = await GetDeviceQuery(dc)
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(ct) ?? throw new InvalidOperationException("device == null");

        // Only direct children of this device whose type class is LinkPoint are read; their state,
        // contracts and type machine are included because the termination helpers read them.
        var childDevices = await dc.Set<Device>()
            .Include(it => it.Type)
                .ThenInclude(it => it.Machine)
            .Include(it => it.State)
            .Include(it => it.Contracts)
                .ThenInclude(it => it.Contract)
            .AsNoTrackingWithIdentityResolution()
            .Where(it => it.ParentId == device.Id && it.Type.DeviceClass == DeviceClass.LinkPoint)
            .ToListAsync(ct);

        var model = new DeviceFeederModel
        {
            FeederLength = GetDeviceLinkLength(device),
            CanCreateUpdate = user.CanUpdateDevice(device.GetActiveContractIds())
        };

        // If several children match, the first in query order wins; either termination may be null
        // when none matches.
        var fromTermination = childDevices.FirstOrDefault(it => it.IsFromTermination());
        var toTermination = childDevices.FirstOrDefault(it => it.IsToTermination());
        // Yields null unless both terminations exist and share type and active contracts; a null
        // value makes each termination load its own tasks.
        var sharedDeviceTasks = await ResolveSharedTerminationDeviceTasksAsync(dc, fromTermination, toTermination, ct);

        // The two end updates write separate From and To properties, and the open case counts are
        // filled in last from the same devices.
        await UpdateFromInfoAsync(dc, deviceLink, fromTermination, model, user, sharedDeviceTasks, ct);
        await UpdateToInfoAsync(dc, deviceLink, toTermination, model, user, sharedDeviceTasks, ct);
        await UpdateOpenCaseCountsAsync(dc, deviceLink, fromTermination, toTermination, model, ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(start));
        return model;
    }

    /// <summary>
    /// The From and To ends each get type machine, state and contracts loaded, matching what the
    /// end updates and transition checks read.
    /// </summary>
    private Task<DeviceLink?> GetDeviceLinkAsync(DbContext dc, CancellationToken ct)
    {
        return dc.Set<DeviceLink>()
            .Include(it => it.From)
                .ThenInclude(it => it.Type)
                    .ThenInclude(it => it.Machine)
            .Include(it => it.From)
                .ThenInclude(it => it.State)
            .Include(it => it.From)
                .ThenInclude(it => it.Contracts)
                    .ThenInclude(it => it.Contract)
            .Include(it => it.To)
                .ThenInclude(it => it.Type)
                    .ThenInclude(it => it.Machine)
            .Include(it => it.To)
                .ThenInclude(it => it.State)
            .Include(it => it.To)
                .ThenInclude(it => it.Contracts)
                    .ThenInclude(it => it.Contract)
            .FirstOrDefaultAsync(it => it.Provider.Id == DeviceId, ct);
    }

    /// <summary>
    /// The end device fields are set only when the link has a From device, and its colour falls
    /// back to 0 when it has no state. Termination fields stay unset when no from-termination
    /// exists.
    /// </summary>
    private static async Task UpdateFromInfoAsync(DbContext dc, DeviceLink deviceLink, Device? fromTermination, DeviceFeederModel model, User user, IReadOnlyDictionary<long, List<DeviceTask>>? sharedDeviceTasks, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        if (deviceLink.From is { } fromDevice)
        {
            model.FromDevice = fromDevice;
            model.FromDeviceState = fromDevice.State;
            model.FromStateColor = fromDevice.State?.Color ?? 0;
        }

        if (fromTermination != null)
        {
            var transitions = await GetAvailableTransitionsAsync(dc, fromTermination, user, sharedDeviceTasks, ct);

            model.FromTermination = fromTermination;
            // Terminated status is judged against the transitions this user may take, and the
            // first of them is exposed as the suggested transition.
            model.FromTerminationIsTerminated = fromTermination.IsTerminated(transitions);
            model.FromTerminationState = fromTermination.State;
            model.FromTerminationStateColor = fromTermination.State?.Color ?? 0;
            model.FromTerminationTransition = transitions.FirstOrDefault();
        }
    }

    /// <summary>
    /// Mirrors UpdateFromInfoAsync for the To end, using the same shared task lookup.
    /// </summary>
    private static async Task UpdateToInfoAsync(DbContext dc, DeviceLink deviceLink, Device? toTermination, DeviceFeederModel model, User user, IReadOnlyDictionary<long, List<DeviceTask>>? sharedDeviceTasks, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        if (deviceLink.To is { } toDevice)
        {
            model.ToDevice = toDevice;
            model.ToDeviceState = toDevice.State;
            model.ToStateColor = toDevice.State?.Color ?? 0;
        }

        if (toTermination != null)
        {
            var transitions = await GetAvailableTransitionsAsync(dc, toTermination, user, sharedDeviceTasks, ct);

            model.ToTermination = toTermination;
            model.ToTerminationIsTerminated = toTermination.IsTerminated(transitions);
            model.ToTerminationState = toTermination.State;
            model.ToTerminationStateColor = toTermination.State?.Color ?? 0;
            model.ToTerminationTransition = transitions.FirstOrDefault();
        }
    }

    /// <summary>
    /// Gathers up to four devices, both ends and both terminations, so their open case counts come
    /// from one query.
    /// </summary>
    private static async Task UpdateOpenCaseCountsAsync(DbContext dc, DeviceLink deviceLink, Device? fromTermination, Device? toTermination, DeviceFeederModel model, CancellationToken ct)
    {
        var fromDevice = deviceLink.From;
        var toDevice = deviceLink.To;
        var devices = new List<Device>(4);

        if (fromDevice != null)
        {
            devices.Add(fromDevice);
        }

        if (fromTermination != null)
        {
            devices.Add(fromTermination);
        }

        if (toDevice != null)
        {
            devices.Add(toDevice);
        }

        if (toTermination != null)
        {
            devices.Add(toTermination);
        }

        // With no devices at all the query is skipped and every count property keeps its initial
        // value.
        if (devices.Count == 0)
        {
            return;
        }

        // Distinct keeps one id when the same device fills two roles.
        var openCasesCounts = await ResolveOpenCasesCountAsync(dc, devices.GetIds().Distinct(), null, true, ct);

        if (fromDevice != null)
        {
            model.FromDeviceOpenCaseCount = openCasesCounts.GetOrDefault(fromDevice.Id);
        }

        if (fromTermination != null)
        {
            model.FromTerminationOpenCaseCount = openCasesCounts.GetOrDefault(fromTermination.Id);
        }

        if (toDevice != null)
        {
            model.ToDeviceOpenCaseCount = openCasesCounts.GetOrDefault(toDevice.Id);
        }

        if (toTermination != null)
        {
            model.ToTerminationOpenCaseCount = openCasesCounts.GetOrDefault(toTermination.Id);
        }
    }

    /// <summary>
    /// Tasks are shared only when both terminations exist, both have a type, the types match and
    /// the active contract sets are equal. For example, types 7 and 7 with contracts {1,2} and
    /// {2,1} pass, since SetEquals ignores order.
    /// </summary>
    private static async Task<Dictionary<long, List<DeviceTask>>?> ResolveSharedTerminationDeviceTasksAsync(DbContext dc, Device? fromTermination, Device? toTermination, CancellationToken ct)
    {
        if (fromTermination == null || toTermination == null)
        {
            return null;
        }

        if (!fromTermination.TypeId.HasValue || !toTermination.TypeId.HasValue)
        {
            return null;
        }

        if (fromTermination.TypeId.Value != toTermination.TypeId.Value)
        {
            return null;
        }

        var fromActiveContractIds = fromTermination.GetActiveContractIds();
        var toActiveContractIds = toTermination.GetActiveContractIds();

        if (!fromActiveContractIds.SetEquals(toActiveContractIds))
        {
            return null;
        }

        var taskTemplateIds = await DeviceTypeQueries.GetDeviceTaskTemplateIdsAsync(dc, fromTermination.TypeId.Value, fromActiveContractIds, ct);
        var taskSetTemplateIds = await DeviceTypeQueries.GetDeviceTaskSetTemplateIdsAsync(dc, fromTermination.TypeId.Value, fromActiveContractIds, ct);

        // An empty dictionary, unlike null, still counts as shared, so both terminations then see
        // an empty task list without a further query.
        if (taskTemplateIds.Count == 0 || taskSetTemplateIds.Count == 0)
        {
            return new Dictionary<long, List<DeviceTask>>();
        }

        // Distinct keeps a single id should both terminations be the same device.
        var deviceIds = new[] { fromTermination.Id, toTermination.Id }.Distinct().ToList();
        var deviceTasks = await GetDeviceTasksAsync(dc, deviceIds, taskTemplateIds, taskSetTemplateIds, false, ct);

        // Tasks are grouped by owning device so each termination can look up only its own list.
        return deviceTasks
            .GroupBy(task => task.DeviceId!.Value)
            .ToDictionary(grouping => grouping.Key, grouping => grouping.ToList());
    }

    /// <summary>
    /// Reads the first custom field whose attribute is named Length; a value of 120 gives "120 ft",
    /// while a missing or blank value gives null.
    /// </summary>
    private static string? GetDeviceLinkLength(Device device)
    {
        var lengthValue = device.GetCustomFieldValues()
            .FirstOrDefault(it => it.Attribute?.Name == "Length")
            ?.Value?.ToString();

        if (string.IsNullOrWhiteSpace(lengthValue))
        {
            return null;
        }

        return lengthValue + " ft";
    }

    private static async Task<IList<DeviceMachineTransition>> GetAvailableTransitionsAsync(DbContext dc, Device? device, User user, IReadOnlyDictionary<long, List<DeviceTask>>? sharedDeviceTasks, CancellationToken ct)
    {
        // A missing device or one without a type has no transitions to offer.
        if (device == null || !device.TypeId.HasValue)
        {
            return new List<DeviceMachineTransition>();
        }

        var activeContractIds = device.GetActiveContractIds();

        var allTransitions = await GetTransitionsAsync(dc, device, false, ct);
        // Transitions the user may not take are dropped first, and their targets are then used to
        // filter tasks.
        var allowedTransitions = allTransitions
            .Where(it => user.CanTransitDevice(it, activeContractIds))
            .ToArray();

        var allowedTargetStates = allowedTransitions.Select(it => it.Target).ToArray();

        var taskTemplateIds = await DeviceTypeQueries.GetDeviceTaskTemplateIdsAsync(dc, device.TypeId.Value, activeContractIds, ct);
        var taskSetTemplateIds = await DeviceTypeQueries.GetDeviceTaskSetTemplateIdsAsync(dc, device.TypeId.Value, activeContractIds, ct);
        var taskSetTaskTemplateLinks = await GetFormTaskSetTaskTemplateLinksAsync(dc, taskSetTemplateIds, ct);
        var taskStateLookup = taskSetTaskTemplateLinks.ToTaskStateLookup();

        // With a shared lookup, a device id absent from it gets an empty list rather than a
        // database query.
        var deviceTasks = sharedDeviceTasks != null
            ? sharedDeviceTasks.GetValueOrDefault(device.Id, new List<DeviceTask>())
            : await GetDeviceTasksAsync(dc, device.Id, taskTemplateIds, taskSetTemplateIds, false, ct);

        // Only incomplete tasks whose states include at least one allowed target state are kept.
        var incompleteTasks = deviceTasks
            .Where(it => it.IsIncomplete)
            .Where(it => it.GetStates(taskStateLookup).Intersect(allowedTargetStates).Any())
            .ToArray();

        // The final choice is made by GetAvailableTransitions, which also receives whether the
        // device type supports assets, treated as false when the type is not loaded.
        return GetAvailableTransitions(incompleteTasks, allowedTransitions, taskStateLookup, device.Type?.SupportsAssets ?? false);
    }
}
