/*
 * Builds the legend table that goes with an exported drawing: a title plus a list of
 * BaseFilterStateModel rows. Execute either returns a caller-supplied custom coloring as it is, or
 * picks a builder from the current work activity type. For all work it runs two list-model actions
 * in sequence. For the state and task template types it queries sets of device ids and turns each
 * set's count into a WorkActivityModel row with a fixed status color. The properties are
 * init-only, so callers set them before calling Execute.
 */
using System.Diagnostics;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.PdfGenerator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public sealed class GetDrawingExportLegendTableAction : DeviceListAction, IDataAction<ExportLegendTable>
{
    private readonly ILogger logger = Logging.GetLogger<GetDrawingExportLegendTableAction>();
    private const string TypeName = nameof(GetDrawingExportLegendTableAction);

    /// <summary>
    /// Status colors come from app-wide device colors. Not ready is drawn with the inactive device
    /// color, and several task segments below reuse the ready and completed colors.
    /// </summary>
    private const int ReadyStatusColor = AppConstants.DeviceReadyColor;
    private const int CompletedStatusColor = AppConstants.DeviceCompletedColor;
    private const int NotReadyStatusColor = AppConstants.DeviceInactiveColor;

    public IObjectSelectionManager? ObjectSelectionManager { get; init; }

    public DrawingCustomColoringOption? ColoringOption { get; init; }

    public List<BaseFilterStateModel>? ColoringValueModels { get; init; }
    public DrawingModel? DrawingModel { get; init; }

    public async Task<ExportLegendTable> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        // This check runs before the custom coloring shortcut, so a selection manager is required
        // on every call, even when it is never used.
        if (ObjectSelectionManager is null) throw new InvalidOperationException(nameof(ObjectSelectionManager));

        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // A custom coloring option skips every database query. It needs its own value rows, and
        // both are returned with the option's title. Elapsed time is logged on this path too.
        if (ColoringOption is not null)
        {
            if (ColoringValueModels is null) throw new InvalidOperationException(nameof(ColoringValueModels));

            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

            return new ExportLegendTable
            {
                Title = ColoringOption.Title,
                Table = ColoringValueModels
            };
        }

        // Any work activity type other than these four throws ArgumentOutOfRangeException, so a
        // new type needs its own branch here.
        var table = WorkActivity.GetWorkActivityType() switch
        {
            WorkActivity.Type.All => await GetLegendTableForAllAsync(dc, ct),
            WorkActivity.Type.State => await GetLegendTableForStateAsync(dc, ct),
            WorkActivity.Type.StateTaskTemplate => await GetLegendTableForStateTaskTemplateAsync(dc,ct),
            WorkActivity.Type.TaskTemplate => await GetLegendTableForTaskTemplateAsync(dc, ct),
            _ => throw new ArgumentOutOfRangeException()
        };

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        return table;
    }

    private async Task<ExportLegendTable> GetLegendTableForAllAsync(DataContext dc, CancellationToken ct)
    {
        // Passes AllWork explicitly rather than the current WorkActivity. The selection manager
        // and drawing are forwarded so the list covers the same devices as the drawing.
        var action = new GetWorkActivityListModelAction
        {
            WorkActivity = WorkActivity.AllWork,
            DeviceIds = DeviceIds,
            DrawingModel = DrawingModel,
            HasUserSession = HasUserSession,
            ObjectSelectionManager = ObjectSelectionManager
        };
        var workActivityListModel = await action.Execute(dc, ct);

        var activitiesAction = new GetWorkActivityListModelActivitiesAction
        {
            HasUserSession = HasUserSession,
            DeviceIds = workActivityListModel.DeviceIds,
            WorkActivities = workActivityListModel.WorkActivities
        };
        // The return value is discarded. The legend rows are read from
        // workActivityListModel.WorkActivities only after this call finishes, so it must stay
        // between building the list and the Cast below.
        await activitiesAction.Execute(dc, ct);

        return new ExportLegendTable
        {
            Title = AppResources.Legend,
            Table = workActivityListModel.WorkActivities.Cast<BaseFilterStateModel>().ToList()
        };
    }

    /// <summary>
    /// Produces three rows that share the same denominator, the number of process machine device
    /// ids. For example, with 10 devices, 4 ready, 3 completed and 2 not ready, the rows read 4/10,
    /// 3/10 and 2/10. Nothing here forces the counts to add up to the total.
    /// </summary>
    private async Task<ExportLegendTable> GetLegendTableForStateAsync(DbContext dc, CancellationToken ct)
    {
        // Machine ids are fetched first because the ready and not-ready queries need them. The
        // completed query only uses the device ids.
        var machineIds = await GetMachineIdsForStateAsync(dc, ct);
        var processMachineDeviceIds = await GetDeviceIdsForStateAsync(dc, machineIds, ct);

        var rows = new List<BaseFilterStateModel>();

        // ready
        var readyDeviceIds = await GetReadyStateDeviceIdsAsync(dc, machineIds, processMachineDeviceIds, ct);
        var readyActivity = new WorkActivityListModel.WorkActivityModel
        {
            Name = AppResources.Ready,
            CompletedItemsCount = readyDeviceIds.Count,
            TotalItemsCount = processMachineDeviceIds.Count,
            StatusColor = ReadyStatusColor,
        };
        rows.Add(readyActivity);

        // completed
        var completedDeviceIds = await GetCompletedStateDeviceIdsAsync(dc, processMachineDeviceIds, ct);
        var completedActivity = new WorkActivityListModel.WorkActivityModel
        {
            Name = AppResources.Completed,
            CompletedItemsCount = completedDeviceIds.Count,
            TotalItemsCount = processMachineDeviceIds.Count,
            StatusColor = CompletedStatusColor,
        };
        rows.Add(completedActivity);

        // not ready
        var notReadyDeviceIds = await GetNotReadyStateDeviceIdsAsync(dc, machineIds, processMachineDeviceIds, ct);
        var notReadyActivity = new WorkActivityListModel.WorkActivityModel
        {
            Name = AppResources.NotReady,
            CompletedItemsCount = notReadyDeviceIds.Count,
            TotalItemsCount = processMachineDeviceIds.Count,
            StatusColor = NotReadyStatusColor,
        };
        rows.Add(notReadyActivity);

        return new ExportLegendTable
        {
            Title = WorkActivity.Name,
            Table = rows
        };
    }

    /// <summary>
    /// Task ids come from templates tied to a state. The six status rows are built by the same
    /// segment builder used for templates without a state.
    /// </summary>
    private async Task<ExportLegendTable> GetLegendTableForStateTaskTemplateAsync(DbContext dc, CancellationToken ct)
    {
        var taskIds = await GetStateTaskTemplateTaskIdsAsync(dc, ct);

        return await GetTaskTemplateSegmentsAsync(dc, taskIds, ct);

    }

    /// <summary>
    /// Same as the state variant, except the task ids come from templates with no state.
    /// </summary>
    private async Task<ExportLegendTable> GetLegendTableForTaskTemplateAsync(DbContext dc, CancellationToken ct)
    {
        var taskIds = await GetNoStateTaskTemplateTaskIdsAsync(dc, ct);

        return await GetTaskTemplateSegmentsAsync(dc, taskIds, ct);
    }


    /// <summary>
    /// Emits six rows in a fixed order: not started, ready, in progress, paused, completed,
    /// skipped. Each row's total is the count of all devices for the given task ids. The queries
    /// are awaited one after another because they share a single DbContext, which does not allow
    /// concurrent operations.
    /// </summary>
    private async Task<ExportLegendTable> GetTaskTemplateSegmentsAsync(DbContext dc, ICollection<long> taskIds, CancellationToken ct)
    {
        var rows = new List<BaseFilterStateModel>();

        //All
        var allDeviceIds = await GetAllTaskTemplateDeviceIdsAsync(dc, taskIds, ct);

        // not started
        var notStartedDeviceIds = await GetNotStartedStateTaskTemplateDeviceIdsAsync(dc, taskIds, ct);
        var notStartedActivity = new WorkActivityListModel.WorkActivityModel
        {
            Name = AppResources.NotStarted,
            CompletedItemsCount = notStartedDeviceIds.Count,
            TotalItemsCount = allDeviceIds.Count,
            StatusColor = NotReadyStatusColor,
        };
        rows.Add(notStartedActivity);

        // ready
        var readyDeviceIds = await GetReadyStateTaskTemplateDeviceIdsAsync(dc, taskIds, ct);
        var readyActivity = new WorkActivityListModel.WorkActivityModel
        {
            Name = AppResources.Ready,
            CompletedItemsCount = readyDeviceIds.Count,
            TotalItemsCount = allDeviceIds.Count,
            StatusColor = ReadyStatusColor,
        };
        rows.Add(readyActivity);

        // in progress
        var inProgressDeviceIds = await GetInProgressStateTaskTemplateDeviceIdsAsync(dc, taskIds, ct);
        var inProgressActivity = new WorkActivityListModel.WorkActivityModel
        {
            Name = AppResources.InProgress,
            CompletedItemsCount = inProgressDeviceIds.Count,
            TotalItemsCount = allDeviceIds.Count,
            StatusColor = ReadyStatusColor,
        };
        rows.Add(inProgressActivity);

        // paused
        var pausedCompletedDeviceIds = await GetPausedStateTaskTemplateDeviceIdsAsync(dc, taskIds, ct);
        var pausedCompletedActivity = new WorkActivityListModel.WorkActivityModel
        {
            Name = AppResources.Paused,
            CompletedItemsCount = pausedCompletedDeviceIds.Count,
            TotalItemsCount = allDeviceIds.Count,
            StatusColor = ReadyStatusColor,
        };
        rows.Add(pausedCompletedActivity);

        // completed
        var completedDeviceIds = await GetCompletedStateTaskTemplateDeviceIdsAsync(dc, taskIds, ct);
        var completedActivity = new WorkActivityListModel.WorkActivityModel
        {
            Name = AppResources.Completed,
            CompletedItemsCount = completedDeviceIds.Count,
            TotalItemsCount = allDeviceIds.Count,
            StatusColor = CompletedStatusColor,
        };
        rows.Add(completedActivity);

        // skipped
        var notReadyDeviceIds = await GetSkippedStateTaskTemplateDeviceIdsAsync(dc, taskIds, ct);
        var notReadyActivity = new WorkActivityListModel.WorkActivityModel
        {
            Name = AppResources.Skipped,
            CompletedItemsCount = notReadyDeviceIds.Count,
            TotalItemsCount = allDeviceIds.Count,
            StatusColor = CompletedStatusColor,
        };
        rows.Add(notReadyActivity);

        return new ExportLegendTable
        {
            Title = WorkActivity.Name,
            Table = rows
        };
    }

}
