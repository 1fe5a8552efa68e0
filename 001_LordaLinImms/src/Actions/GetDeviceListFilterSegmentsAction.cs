/*
 * Builds the filter segments for a device list: each segment carries a display name, a title with
 * its device count and an optional filter value, and the model maps every segment's Id to the set
 * of device ids it covers. Execute picks one of four builders from the work activity type and logs
 * its start and elapsed time. The All builder adds one segment per device state. The State builder
 * derives fixed Ready, In Milestone, Completed and Not Ready segments. Both task-template modes
 * run the same GetTaskTemplateSegmentsAsync and differ only in where their task ids come from.
 */
using System.Collections.Immutable;
using System.Diagnostics;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public class GetDeviceListFilterSegmentsAction : DeviceListAction, IDataAction<DeviceListFilterSegmentsModel>
{
    private const string TypeName = nameof(GetDeviceListFilterSegmentsAction);

    private readonly ILogger logger = Logging.GetLogger<GetDeviceListFilterSegmentsAction>();

    public async Task<DeviceListFilterSegmentsModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        // A null context fails here, and a token that is already cancelled stops the action before
        // any logging or query runs.
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        // The raw timestamp is taken before dispatch, so the elapsed time logged at the end covers
        // the whole chosen builder.
        var totalStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // Any work activity type not listed throws, so a new type needs its own branch here.
        var modelRes =
            WorkActivity.GetWorkActivityType() switch
            {
                WorkActivity.Type.All => await GetSegmentsForAllAsync(dc, ct),
                WorkActivity.Type.State => await GetSegmentsForStateAsync(dc, ct),
                WorkActivity.Type.StateTaskTemplate => await GetSegmentsForStateTaskTemplateAsync(dc, ct),
                WorkActivity.Type.TaskTemplate => await GetSegmentsForTaskTemplateAsync(dc, ct),
                _ => throw new ArgumentOutOfRangeException()
            };

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalStartTimestamp));
        return modelRes;
    }

    /// <summary>
    /// The All segment has no Value and always counts DeviceIds.Count, even when some of those
    /// devices have no state and so appear in no state segment.
    /// </summary>
    private async Task<DeviceListFilterSegmentsModel> GetSegmentsForAllAsync(DbContext dc, CancellationToken ct)
    {
        Segment allSegment = new()
        {
            Name = AppResources.All,
            Title = $"{AppResources.All} ({DeviceIds.Count})"
        };

        List<Segment> segments = [allSegment];

        Dictionary<Guid, ImmutableHashSet<long>> deviceIdsBySegmentId = new()
        {
            { allSegment.Id, DeviceIds.ToImmutableHashSet() }
        };

        // Only devices in DeviceIds with a non-null State are read, so devices without a state
        // show up in All alone. AsNoTracking keeps this read-only projection out of the change
        // tracker.
        var deviceStateGroups = await dc.Set<Data.Entities.Device>()
            .Where(it => DeviceIds.Contains(it.Id) && it.State != null)
            .Select(it =>
                new
                {
                    DeviceId = it.Id,
                    StateId = it.State.Id,
                    StateName = it.State.Name,
                    StateOrder = it.State.Order
                })
            .AsNoTracking()
            .ToListAsync(ct);

        // Rows are grouped by state id, name and order together and sorted by order. For example,
        // state A (order 2, devices 5 and 7) and state B (order 1, device 9) give All, B (1), then
        // A (2).
        foreach (var grp in deviceStateGroups.GroupBy(it => new { it.StateId, it.StateName, it.StateOrder }).OrderBy(it => it.Key.StateOrder))
        {
            var deviceIds = grp.Select(it => it.DeviceId).ToImmutableHashSet();

            Segment deviceStateSegment = new()
            {
                Name = grp.Key.StateName,
                Title = $"{grp.Key.StateName} ({deviceIds.Count})",
                Value = grp.Key.StateId
            };

            segments.Add(deviceStateSegment);
            // Add throws if a segment Id repeats, so each segment must carry a distinct Id.
            deviceIdsBySegmentId.Add(deviceStateSegment.Id, deviceIds);
        }

        return new()
        {
            Segments = segments,
            DeviceIdsBySegmentId = deviceIdsBySegmentId
        };
    }

    private async Task<DeviceListFilterSegmentsModel> GetSegmentsForStateAsync(DbContext dc, CancellationToken ct)
    {
        // The machine ids feed both the device id lookup and the ready lookup, and deviceIds then
        // bounds the other segments.
        var machineIds = await GetMachineIdsForStateAsync(dc, ct);

        //? Segment All
        var deviceIds = await GetDeviceIdsForStateAsync(dc, machineIds, ct);
        Segment allSegment = new() { Name = AppResources.All, Title = $"{AppResources.All} ({deviceIds.Count})", Value = DeviceFilterSegmentStateOption.All };

        //? Segment Ready
        var readyDeviceIds = await GetReadyStateDeviceIdsAsync(dc, machineIds, deviceIds, ct);
        Segment readySegment = new() { Name = AppResources.Ready, Title = $"{AppResources.Ready} ({readyDeviceIds.Count})", Value = DeviceFilterSegmentStateOption.Ready };

        //? Segment InState 
        var inMilestoneDeviceIds = await GetInStateDeviceIdsAsync(dc, deviceIds, ct);
        Segment inMilestoneSegment = new() { Name = AppResources.InMilestone, Title = $"{AppResources.InMilestone} ({inMilestoneDeviceIds.Count})", Value = DeviceFilterSegmentStateOption.InMilestone };

        //? Segment Completed
        var completedDeviceIds = await GetCompletedStateDeviceIdsAsync(dc, deviceIds, ct);
        // Name falls back to an empty string when WorkActivity.Name is null, and the interpolated
        // title then reads only " (n)".
        Segment completedSegment = new() { Name = WorkActivity.Name ?? string.Empty, Title = $"{WorkActivity.Name} ({completedDeviceIds.Count})", Value = DeviceFilterSegmentStateOption.Completed };

        //? Segment NotReady
        List<long> notReadyDeviceIds = [.. deviceIds.Except(readyDeviceIds).Except(completedDeviceIds)];
        // Not Ready is All minus Ready minus Completed. In Milestone devices are not removed, so
        // one device can count in both. With All {1,2,3,4}, Ready {1} and Completed {4}, Not Ready
        // is {2,3}.
        Segment notReadySegment = new() { Name = AppResources.NotReady, Title = $"{AppResources.NotReady} ({notReadyDeviceIds.Count})", Value = DeviceFilterSegmentStateOption.NotReady };

        // Every list becomes an immutable set keyed by its segment Id, so duplicate ids within one
        // list collapse.
        Dictionary<Guid, ImmutableHashSet<long>> deviceIdsBySegmentId = new()
        {
            { allSegment.Id, deviceIds.ToImmutableHashSet() },
            { readySegment.Id, readyDeviceIds.ToImmutableHashSet() },
            { inMilestoneSegment.Id, inMilestoneDeviceIds.ToImmutableHashSet() },
            { completedSegment.Id, completedDeviceIds.ToImmutableHashSet() },
            { notReadySegment.Id, notReadyDeviceIds.ToImmutableHashSet() },
        };

        return
        new()
        {
            Segments = [allSegment, readySegment, inMilestoneSegment, completedSegment, notReadySegment],
            DeviceIdsBySegmentId = deviceIdsBySegmentId
        };
    }

    private async Task<DeviceListFilterSegmentsModel> GetSegmentsForStateTaskTemplateAsync(DbContext dc, CancellationToken ct)
    {
        // Both task-template modes share the same segment builder and differ only in which task
        // ids they pass.
        var taskIds = await GetStateTaskTemplateTaskIdsAsync(dc, ct);

        return await GetTaskTemplateSegmentsAsync(dc, taskIds, ct);
    }

    private async Task<DeviceListFilterSegmentsModel> GetSegmentsForTaskTemplateAsync(DbContext dc, CancellationToken ct)
    {
        var taskIds = await GetNoStateTaskTemplateTaskIdsAsync(dc, ct);

        return await GetTaskTemplateSegmentsAsync(dc, taskIds, ct);
    }

    /// <summary>
    /// Only tasks in taskIds that have a DeviceId are read, so tasks without a device add to no
    /// segment.
    /// </summary>
    private async Task<DeviceListFilterSegmentsModel> GetTaskTemplateSegmentsAsync(DbContext dc, ICollection<long> taskIds, CancellationToken ct)
    {
        var taskStatusRows = await dc.Set<Data.Entities.DeviceTask>()
            .Where(task => taskIds.Contains(task.Id) && task.DeviceId.HasValue)
            .Select(task => new
            {
                DeviceId = task.DeviceId!.Value,
                task.Status,
                task.Completed
            })
            .ToListAsync(ct);

        //? Segment All
        List<long> taskDeviceIds = taskStatusRows.Select(row => row.DeviceId).Distinct().ToList();
        // All counts the distinct devices among the loaded task rows, not DeviceIds. A device with
        // three matching tasks counts once.
        Segment allSegment = new() { Name = AppResources.All, Title = $"{AppResources.All} ({taskDeviceIds.Count})", Value = DeviceFilterSegmentTaskTemplateOption.All };

        //? Segment Ready
        var readyDeviceIds = await GetReadyStateTaskTemplateDeviceIdsAsync(dc, taskIds, ct);
        // Ready and In Task come from separate queries over the same task ids, not from the loaded
        // rows, so they need not be subsets of All.
        Segment readySegment = new() { Name = AppResources.Ready, Title = $"{AppResources.Ready} ({readyDeviceIds.Count})", Value = DeviceFilterSegmentTaskTemplateOption.Ready };

        //? Segment InTask 
        var inTaskDeviceIds = await GetInTaskStateTaskTemplateDeviceIdsAsync(dc, taskIds, null, ct);
        Segment inTaskSegment = new() { Name = AppResources.InTask, Title = $"{AppResources.InTask} ({inTaskDeviceIds.Count})", Value = DeviceFilterSegmentTaskTemplateOption.InTask };

        //? Segment NotStarted
        List<long> notStartedDeviceIds = [.. taskStatusRows.Where(row => row.Status == TaskStatus.Open).Select(row => row.DeviceId).Distinct()];
        // The status segments are not exclusive. A device with one Open task and one Paused task
        // counts in both Not Started and Paused, and Distinct keeps it once within each.
        Segment notStartedSegment = new() { Name = AppResources.NotStarted, Title = $"{AppResources.NotStarted} ({notStartedDeviceIds.Count})", Value = DeviceFilterSegmentTaskTemplateOption.NotStarted };

        //? Segment InProgress
        List<long> inProgressDeviceIds = [.. taskStatusRows.Where(row => row.Status == TaskStatus.InProgress).Select(row => row.DeviceId).Distinct()];
        Segment inProgressSegment = new() { Name = AppResources.InProgress, Title = $"{AppResources.InProgress} ({inProgressDeviceIds.Count})", Value = DeviceFilterSegmentTaskTemplateOption.InProgress };

        //? Segment Paused
        List<long> pausedDeviceIds = [.. taskStatusRows.Where(row => row.Status == TaskStatus.Paused).Select(row => row.DeviceId).Distinct()];
        Segment pausedSegment = new() { Name = AppResources.Paused, Title = $"{AppResources.Paused} ({pausedDeviceIds.Count})", Value = DeviceFilterSegmentTaskTemplateOption.Paused };

        //? Segment Completed
        List<long> completedDeviceIds = [.. taskStatusRows.Where(row => row.Status == TaskStatus.Completed && row.Completed != null).Select(row => row.DeviceId).Distinct()];
        // Completed needs both the Completed status and a non-null Completed value, so a Completed
        // task without that value lands in no status segment.
        Segment completedSegment = new() { Name = WorkActivity.Name ?? string.Empty, Title = $"{WorkActivity.Name} ({completedDeviceIds.Count})", Value = DeviceFilterSegmentTaskTemplateOption.Completed };

        //? Segment Skipped
        List<long> skippedDeviceIds = [.. taskStatusRows.Where(row => row.Status == TaskStatus.UnableToPerform).Select(row => row.DeviceId).Distinct()];
        // Skipped collects devices with an UnableToPerform task.
        Segment skippedSegment = new() { Name = AppResources.Skipped, Title = $"{AppResources.Skipped} ({skippedDeviceIds.Count})", Value = DeviceFilterSegmentTaskTemplateOption.Skipped };

        // The keys must match the Ids of the segments returned below, since the model joins a
        // chosen segment to its device set through this map.
        Dictionary<Guid, ImmutableHashSet<long>> deviceIdsBySegmentId = new()
        {
            { allSegment.Id, taskDeviceIds.ToImmutableHashSet() },
            { readySegment.Id, readyDeviceIds.ToImmutableHashSet() },
            { inTaskSegment.Id, inTaskDeviceIds.ToImmutableHashSet() },
            { notStartedSegment.Id, notStartedDeviceIds.ToImmutableHashSet() },
            { inProgressSegment.Id, inProgressDeviceIds.ToImmutableHashSet() },
            { pausedSegment.Id, pausedDeviceIds.ToImmutableHashSet() },
            { completedSegment.Id, completedDeviceIds.ToImmutableHashSet() },
            { skippedSegment.Id, skippedDeviceIds.ToImmutableHashSet() }
        };

        // This list fixes the display order of the segments, independent of the order in which
        // they were computed above.
        return
        new()
        {
            Segments = [allSegment, readySegment, inTaskSegment, notStartedSegment, inProgressSegment, pausedSegment, completedSegment, skippedSegment],
            DeviceIdsBySegmentId = deviceIdsBySegmentId
        };
    }
}
