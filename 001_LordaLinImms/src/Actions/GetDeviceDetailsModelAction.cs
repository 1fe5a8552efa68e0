/*
 * Builds the details model for the device whose id is DeviceId. The device is loaded once, with
 * its type, state, location and parent, and the method throws if it does not exist. The status
 * source is chosen in order: the last completed workflow task, then the last status update, then
 * none. The chosen source feeds ResolveDeviceStatus, and termination links, component count and
 * connection count are added after it. Each step logs the time elapsed since the start, and every
 * failure is logged and then rethrown unchanged.
 */
using System.Diagnostics;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

#pragma warning disable MA0048 // File name must match type name
public class GetDeviceDetailsModelAction : DeviceAction, IDataAction<DeviceDetailsModel>
#pragma warning restore MA0048 // File name must match type name
{
    /// <summary>
    /// Passed as the TypeName property of every log message, so all entries from this action can be
    /// filtered together.
    /// </summary>
    private const string TypeName = nameof(GetDeviceDetailsModelAction);

    private readonly ILogger logger = Logging.GetLogger<GetDeviceDetailsModelAction>();

    /// <summary>
    /// Because it is required, every object initializer must set it; it is only forwarded to the
    /// child task summary action.
    /// </summary>
    public required IFileManager FileManager { get; init; }

    public async Task<DeviceDetailsModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // All "Elapsed" values are measured from this timestamp, so they are running totals rather
        // than per-step times.
        var startTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        try
        {
            // Entities are read without change tracking, but identity resolution still shares
            // instances for rows that repeat. The Includes exist because Type, State, Location and
            // Parent are all read further down.
            var device = await dc.Set<Device>()
                .Include(it => it.Type)
                .Include(it => it.State)
                .Include(it => it.Location)
                .Include(it => it.Parent)
                .AsNoTrackingWithIdentityResolution()
                .FirstOrDefaultAsync(it => it.Id == DeviceId, ct);

            // A missing device becomes an InvalidOperationException whose message is only
            // "device"; the general catch below logs it as an error and rethrows it.
            if (device is null) throw new InvalidOperationException(nameof(device));

            // Child summaries are fetched only when the configuration accepts the type's
            // description, which is null if the device has no type. Otherwise the result is an
            // empty collection.
            var childTaskSummaries = TorqueManagementConfiguration.DisplaysChildrenTasks(device.Type?.Description)
                ? await new GetDeviceChildTaskSummaryAction
                    {
                        ParentDeviceId = device.Id,
                        FileManager = FileManager,
                        HasUserSession = HasUserSession
                    }
                    .Execute(dc, ct)
                : [];

            // Type falls back to the N/A resource string when the device has no type.
            DeviceDetailsModel? deviceDetails = new()
            {
                SectionHeader = device.ResolveName,
                Type = device.Type?.Name ?? AppResources.NSlashA,
                Description = device.Description,
                BuildId = device.BuildId,
                Location = device.Location,
                HasAccModel = device.HasAccModel,
                AccModelViewerUrl = device.AccModelViewerUrl,
                ChildTaskSummaries = childTaskSummaries
            };

            // The dictionary returned is keyed by device id, so passing only DeviceId yields at
            // most one entry.
            var lastCompletedTask = await GetLastCompletedWorkflowDeviceTasksAsync(dc, [DeviceId], false, ct);
            DeviceLastStatusUpdateModel? lastStatusUpdate = null;
            // When no entry exists, task keeps its default value and the status update query runs
            // instead. This means at most one of task and lastStatusUpdate is ever set before
            // ResolveDeviceStatus.
            if (lastCompletedTask.TryGetValue(device.Id, out var task))
            {
                deviceDetails.StatusEntity = DeviceDetailsModel.StatusEntityType.DeviceTask;
                deviceDetails.StatusEntityId = task.Id;
                deviceDetails.CanShowStatus = true;
            }
            else
            {
                var lastStatusUpdateTimestamp = Stopwatch.GetTimestamp();
                lastStatusUpdate = await DeviceQueries.GetDeviceLastStatusUpdateAsync(dc, DeviceId, ct);

                logger.LogInformation(
                    "{TypeName} last status update resolved. Found: {FoundLastStatusUpdate}. StepElapsed: {StepElapsed}. TotalElapsed: {Elapsed}",
                    TypeName, lastStatusUpdate is not null, StopwatchUtils.GetElapsedTime(lastStatusUpdateTimestamp),
                    StopwatchUtils.GetElapsedTime(startTimestamp));

                if (lastStatusUpdate is not null)
                {
                    deviceDetails.StatusEntity = DeviceDetailsModel.StatusEntityType.DeviceUpdate;
                    deviceDetails.StatusEntityId = lastStatusUpdate.Id;
                    deviceDetails.CanShowStatus = true;
                }
                else
                    deviceDetails.StatusEntity = DeviceDetailsModel.StatusEntityType.None;
            }

            (deviceDetails.StatusColor, deviceDetails.Status) =
                ResolveDeviceStatus(task, lastStatusUpdate, device.State);

            logger.LogInformation("{TypeName} status resolved. Elapsed: {Elapsed}", TypeName,
                StopwatchUtils.GetElapsedTime(startTimestamp));

            // Termination details apply only to a device with a parent and a termination type; the
            // termination itself is looked up by the parent's id.
            if (device.ParentId.HasValue && device.Type != null && device.Type.IsTerminationType)
            {
                var termination = await DeviceQueries.GetDeviceTerminationAsync(dc, device.ParentId.Value, ct);
                if (termination != null)
                {
                    deviceDetails.TerminationParentId = device.ParentId;
                    deviceDetails.TerminationParent = device.Parent?.ResolveName;

                    // The name suffix picks the end of the termination. For example, "P1-A" links
                    // to termination.From and "P1-Z" links to termination.To. Any other name still
                    // gets the parent fields but leaves the connected-to fields null.
                    if (device.Name != null && device.Name.EndsWith("-A"))
                    {
                        deviceDetails.TerminationConnectedToId = termination.From?.Id;
                        deviceDetails.TerminationConnectedTo = termination.From?.ResolveName;
                    }
                    else if (device.Name != null && device.Name.EndsWith("-Z"))
                    {
                        deviceDetails.TerminationConnectedToId = termination.To?.Id;
                        deviceDetails.TerminationConnectedTo = termination.To?.ResolveName;
                    }
                }
            }

            logger.LogInformation("{TypeName} termination details resolved. Elapsed: {Elapsed}", TypeName,
                StopwatchUtils.GetElapsedTime(startTimestamp));

            // Only direct children that are not disabled are counted, not deeper descendants.
            deviceDetails.ComponentsCount = await DoGetDeviceComponentsCountAsync(dc, ct);

            logger.LogInformation("{TypeName} components count resolved. Count: {ComponentsCount}. Elapsed: {Elapsed}",
                TypeName, deviceDetails.ComponentsCount, StopwatchUtils.GetElapsedTime(startTimestamp));

            deviceDetails.ConnectionsCount = await DeviceQueries.GetDeviceConnectionsCountAsync(dc, device.Id, ct);

            logger.LogInformation(
                "{TypeName} connections count resolved. Count: {ConnectionsCount}. Elapsed: {Elapsed}",
                TypeName, deviceDetails.ConnectionsCount, StopwatchUtils.GetElapsedTime(startTimestamp));

            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
                StopwatchUtils.GetElapsedTime(startTimestamp));

            return deviceDetails;
        }
        catch (OperationCanceledException)
        {
            // Cancellation is logged at information level rather than as an error, and "throw;"
            // keeps the original stack trace.
            logger.LogInformation("{TypeName} cancelled. Elapsed: {Elapsed}", TypeName,
                StopwatchUtils.GetElapsedTime(startTimestamp));
            throw;
        }
        catch (Exception err)
        {
            logger.LogError(err, "{TypeName} failed. Elapsed: {Elapsed}", TypeName,
                StopwatchUtils.GetElapsedTime(startTimestamp));
            throw;
        }
    }

    private Task<int> DoGetDeviceComponentsCountAsync(DbContext dc, CancellationToken ct)
    {
        // The count runs in the database, so no child rows are loaded.
        return dc.Set<Device>().Where(it => it.ParentId == DeviceId && !it.Disabled).CountAsync(ct);
    }
}
