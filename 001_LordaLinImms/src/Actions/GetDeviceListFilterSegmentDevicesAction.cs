/*
 * Narrows a set of device ids using a segment value. Execute picks one query path from the current
 * work activity type. Segment.Value is read as a long state id, a state option or a task template
 * option, depending on that path. The state path first gathers machine ids and state device ids,
 * then narrows them by option. Both task template paths first gather task ids, then share one
 * option switch.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public class GetDeviceListFilterSegmentDevicesAction : DeviceListAction, IDataAction<List<long>>
{
    /// <summary>
    /// The logger and TypeName label the start and end messages written by Execute.
    /// </summary>
    private readonly ILogger logger = Logging.GetLogger<GetDeviceListFilterSegmentDevicesAction>();

    private const string TypeName = nameof(GetDeviceListFilterSegmentDevicesAction);

    /// <summary>
    /// Must be set before Execute. Under All, a null or non-long value returns DeviceIds
    /// unfiltered. Under the other types, a value of the wrong type logs an error and returns an
    /// empty list.
    /// </summary>
    public Segment? Segment { get; set; }

    /// <summary>
    /// Throws ArgumentNullException for a null context. An activity type outside the four handled
    /// cases throws ArgumentOutOfRangeException.
    /// </summary>
    public async Task<List<long>> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // The timestamp is taken before dispatch, so the logged elapsed time covers the whole
        // query, including awaits.
        var totalWatchStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var result = WorkActivity.GetWorkActivityType() switch
        {
            WorkActivity.Type.All => await GetDeviceIdsForAllAsync(dc, ct),
            WorkActivity.Type.State => await GetDeviceIdsForStateAsync(dc, ct),
            WorkActivity.Type.StateTaskTemplate => await GetDeviceIdsForStateTaskTemplateAsync(dc, ct),
            WorkActivity.Type.TaskTemplate => await GetDeviceIdsForTaskTemplateAsync(dc, ct),
            _ => throw new ArgumentOutOfRangeException()
        };

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        return result;
    }

    private Task<List<long>> GetDeviceIdsForAllAsync(DbContext dc, CancellationToken ct)
    {
        // For example, Segment.Value = 5L keeps only those ids in DeviceIds whose device has
        // StateId 5. A boxed int would not match and falls through unfiltered.
        if (Segment?.Value is long stateId)
        {
            return dc.Set<Data.Entities.Device>()
                .Where(it => DeviceIds.Contains(it.Id) && it.StateId == stateId)
                .Select(it => it.Id)
                .ToListAsync(ct);
        }

        // No database query runs here; DeviceIds is returned through a completed task.
        return Task.FromResult(DeviceIds);
    }

    private async Task<List<long>> GetDeviceIdsForStateAsync(DbContext dc, CancellationToken ct)
    {
        // A value of the wrong type is logged and yields an empty list rather than an exception.
        if (Segment?.Value is not DeviceFilterSegmentStateOption option)
        {
            logger.LogError("Invalid segment value: {Value}", Segment?.Value?.ToString());
            return [];
        }
        
        // machineIds is fetched first because the state device query takes it as input. The Ready
        // and NotReady branches also take it.
        var machineIds = await GetMachineIdsForStateAsync(dc, ct);
        var stateDeviceIds = await GetDeviceIdsForStateAsync(dc, machineIds, ct);
        
        // All returns the state device ids as they are. The other options narrow stateDeviceIds
        // with a further query.
        return option switch
        {
            DeviceFilterSegmentStateOption.All => stateDeviceIds,
            DeviceFilterSegmentStateOption.Ready => await GetReadyStateDeviceIdsAsync(dc, machineIds, stateDeviceIds, ct),
            DeviceFilterSegmentStateOption.InMilestone => await GetInStateDeviceIdsAsync(dc, stateDeviceIds, ct),
            DeviceFilterSegmentStateOption.Completed => await GetCompletedStateDeviceIdsAsync(dc, stateDeviceIds, ct),
            DeviceFilterSegmentStateOption.NotReady => await GetNotReadyStateDeviceIdsAsync(dc, machineIds, stateDeviceIds, ct),
            _ => throw new ArgumentOutOfRangeException()
        };
    }
    
    private async Task<List<long>> GetDeviceIdsForStateTaskTemplateAsync(DbContext dc, CancellationToken ct)
    {
        // Task ids come from templates tied to a state. The segment option then selects devices by
        // status.
        var taskIds = await GetStateTaskTemplateTaskIdsAsync(dc, ct);
        return await GetTaskTemplateDeviceIdsAsync(dc, taskIds, ct);
    }
    
    private async Task<List<long>> GetDeviceIdsForTaskTemplateAsync(DbContext dc, CancellationToken ct)
    {
        // Same as the state template path, but task ids come from templates with no state.
        var taskIds = await GetNoStateTaskTemplateTaskIdsAsync(dc, ct);
        return await GetTaskTemplateDeviceIdsAsync(dc, taskIds, ct);
    }
    
    /// <summary>
    /// The two template paths differ only in taskIds. The option here decides which status query
    /// runs, and InTask passes null as its third argument.
    /// </summary>
    private async Task<List<long>> GetTaskTemplateDeviceIdsAsync(DbContext dc, ICollection<long> taskIds, CancellationToken ct)
    {
        if (Segment?.Value is not DeviceFilterSegmentTaskTemplateOption option)
        {
            logger.LogError("Invalid segment value: {Value}", Segment?.Value?.ToString());
            return [];
        }
        
        return option switch
        {
            DeviceFilterSegmentTaskTemplateOption.All => await GetAllTaskTemplateDeviceIdsAsync(dc, taskIds, ct),
            DeviceFilterSegmentTaskTemplateOption.Ready => await GetReadyStateTaskTemplateDeviceIdsAsync(dc, taskIds, ct),
            DeviceFilterSegmentTaskTemplateOption.InTask => await GetInTaskStateTaskTemplateDeviceIdsAsync(dc, taskIds, null, ct),
            DeviceFilterSegmentTaskTemplateOption.NotStarted => await GetNotStartedStateTaskTemplateDeviceIdsAsync(dc, taskIds, ct),
            DeviceFilterSegmentTaskTemplateOption.InProgress => await GetInProgressStateTaskTemplateDeviceIdsAsync(dc, taskIds, ct),
            DeviceFilterSegmentTaskTemplateOption.Paused => await GetPausedStateTaskTemplateDeviceIdsAsync(dc, taskIds, ct),
            DeviceFilterSegmentTaskTemplateOption.Completed => await GetCompletedStateTaskTemplateDeviceIdsAsync(dc, taskIds, ct),
            DeviceFilterSegmentTaskTemplateOption.Skipped => await GetSkippedStateTaskTemplateDeviceIdsAsync(dc, taskIds, ct),
            _ => throw new ArgumentOutOfRangeException()
        };
    }
}
