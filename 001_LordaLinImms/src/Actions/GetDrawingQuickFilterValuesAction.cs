/*
 * Collects the distinct values of one custom attribute across a set of devices, each paired with
 * the ids of the devices holding it, for a drawing quick filter. Execute chooses the device set:
 * the ids in FilterStateModel when one is set, or else DeviceIds narrowed according to the work
 * activity type. GetDeviceValuesAsync then groups that attribute's rows by value. The
 * state-task-template and task-template paths share GetInStateTaskTemplateDeviceIdsAsync, which
 * keeps devices whose last completed workflow task is one of the given tasks and has no later
 * transition. Elapsed time is logged on each successful return.
 */
using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using static LordaLin.Imms.Models.DrawingModel;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public class GetDrawingQuickFilterValuesAction : DeviceListAction,
    IDataAction<List<DrawingQuickFilterValueModel>>
{
    private const string TypeName = nameof(GetDrawingQuickFilterValuesAction);
    private readonly ILogger logger = Logging.GetLogger<GetDrawingQuickFilterValuesAction>();

    public QuickFilterModel QuickFilter { get; init; } = null!;
    public QuickFilterStateModel? FilterStateModel { get; set; }

    public async Task<List<DrawingQuickFilterValueModel>> Execute(DataContext dc,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // When a filter state is supplied, its device ids are used as they are and the work
        // activity branching below is skipped.
        if (FilterStateModel != null)
        {
            var stateFilterValues = await GetDeviceValuesAsync(dc, FilterStateModel.DeviceIds, ct);
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
                StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
            return stateFilterValues;
        }

        // The work activity type decides how DeviceIds is narrowed before values are read; an
        // unrecognised type throws before any value query runs.
        var values = WorkActivity.GetWorkActivityType() switch
        {
            WorkActivity.Type.State => await GetValuesForStateAsync(dc, ct),
            WorkActivity.Type.StateTaskTemplate => await GetValuesForStateTaskTemplateAsync(dc, ct),
            WorkActivity.Type.TaskTemplate => await GetValuesForTaskTemplateAsync(dc, ct),
            WorkActivity.Type.All => QuickFilter.IsValueOnly
                ? await GetDeviceValuesAsync(dc, DeviceIds, ct)
                : await GetDeviceValuesAsync(dc, DeviceIds, ct),
            _ => throw new ArgumentOutOfRangeException(nameof(WorkActivity))
        };


        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
            StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
        return values;
    }

    private async Task<List<DrawingQuickFilterValueModel>> GetValuesForStateAsync(
        DataContext dc,
        CancellationToken ct)
    {
        var deviceIds = await GetInStateDeviceIdsAsync(dc, DeviceIds, ct);
        return await GetDeviceValuesAsync(dc, deviceIds, ct);
    }

    private async Task<List<DrawingQuickFilterValueModel>> GetValuesForStateTaskTemplateAsync(
        DataContext dc,
        CancellationToken ct)
    {
        var taskIds = await GetStateTaskTemplateTaskIdsAsync(dc, ct);
        var deviceIds = await GetInStateTaskTemplateDeviceIdsAsync(dc, taskIds, DeviceIds, ct);
        return await GetDeviceValuesAsync(dc, deviceIds, ct);
    }

    private async Task<List<DrawingQuickFilterValueModel>> GetValuesForTaskTemplateAsync(
        DataContext dc,
        CancellationToken ct)
    {
        var taskIds = await GetNoStateTaskTemplateTaskIdsAsync(dc, ct);
        var deviceIds = await GetInStateTaskTemplateDeviceIdsAsync(dc, taskIds, DeviceIds, ct);
        return await GetDeviceValuesAsync(dc, deviceIds, ct);
    }

    private async Task<List<DrawingQuickFilterValueModel>> GetDeviceValuesAsync(
        DataContext dc,
        ICollection<long> deviceIds,
        CancellationToken ct)
    {
        // FirstAsync throws when no attribute has QuickFilter.AttributeId, so a missing attribute
        // fails the action instead of yielding an empty list.
        var dt = await dc.Set<EavAttribute>()
            .FirstAsync(it => it.Id == QuickFilter.AttributeId, ct);

        // The loaded attribute selects which queryable of device attribute rows to read; when none
        // is returned, the result is an empty list and no value query runs.
        var ef = GetDeviceAttributeQueryableFromDatatype(dc, dt);

        if (ef == null)
        {
            return [];
        }

        // Rows with no device or a null value are dropped, and the rest are grouped by value in
        // ascending key order; for example, devices 1 and 3 holding "Red" and device 2 holding
        // "Blue" give Blue with [2], then Red with [1, 3].
        var queryable = ef
            .Where(it =>
                it.AttributeId == QuickFilter.AttributeId
                && it.DeviceId.HasValue
                && deviceIds.Contains(it.DeviceId.Value)
                && it.Value != null)
            .GroupBy(it => it.Value)
            .OrderBy(it => it.Key)
            .Select(it => new DrawingQuickFilterValueModel
            {
                CustomFieldValue = it.Key,
                DeviceIds = it.Select(d => d.DeviceId!.Value).ToList()
            });

        return await queryable
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);
    }

    private async Task<List<long>> GetInStateTaskTemplateDeviceIdsAsync(
        DbContext dc,
        ICollection<long> taskIds,
        ICollection<long> deviceIds,
        CancellationToken ct = default)
    {
        // All devices tied to the task ids form the starting set, and an empty set returns early
        // without the later queries.
        var smallSet = await GetAllTaskTemplateDeviceIdsAsync(dc, taskIds, ct);

        if (smallSet.Count == 0)
        {
            return [];
        }

        var lastCompletedDeviceTasks = await GetLastCompletedWorkflowDeviceTasksAsync(dc, smallSet.ToHashSet(), false, ct);

        if (lastCompletedDeviceTasks.Count == 0)
        {
            return [];
        }

        var lastTransitionedDeviceDates = await GetLastTransitionedDeviceDatesAsync(dc, smallSet, ct);

        // Loads completed tasks from taskIds together with their device, limited to the requested
        // deviceIds.
        var completedDeviceTaskPairs = await dc.Set<DeviceTask>()
            .Where(it =>
                taskIds.Contains(it.Id)
                && it.Status == TaskStatus.Completed
                && it.DeviceId.HasValue
                && (deviceIds == null! || deviceIds.Contains(it.DeviceId.Value)))
            .Select(it => new { TaskId = it.Id, DeviceId = it.DeviceId!.Value })
            .ToListAsync(ct);

        // A pair survives only if its task is the device's last completed workflow task, and the
        // device either has no recorded transition or transitioned strictly before that
        // completion; for example, a completion at time 5 keeps the device for a transition at
        // time 3 and drops it for one at 5 or 7. Distinct removes repeated device ids.
        return completedDeviceTaskPairs
            .Where(it => lastCompletedDeviceTasks.TryGetValue(it.DeviceId, out var task) && task.Id == it.TaskId)
            .Where(it =>
                !lastTransitionedDeviceDates.TryGetValue(it.DeviceId, out var date)
                || date < lastCompletedDeviceTasks[it.DeviceId].Completed)
            .Select(it => it.DeviceId)
            .Distinct()
            .ToList();
    }
}
