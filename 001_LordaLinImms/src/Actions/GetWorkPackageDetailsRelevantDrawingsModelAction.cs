/*
 * Builds the relevant-drawings model for one work package. It reads the package number by Id and
 * returns null if there is none. Otherwise it adds P6 custom fields, a per-drawing map of latest
 * visit times and the scored drawings from inherited helpers, and maps each drawing to a result
 * entry. A package with no drawings comes back with only its name and activity id. Otherwise
 * progress figures decide whether start sweep is shown and what its text says.
 */
using System.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;


namespace LordaLin.Imms.Actions;

/// <summary>
/// The start sweep flag defaults to true, so a caller must pass false to hide the start sweep.
/// </summary>
public class GetWorkPackageDetailsRelevantDrawingsModelAction(long workPackageId, long currentUserId, IRecentScreenManager recentScreenManager, IDrawingManager drawingManager, bool isStartSweepFeatureEnabled = true) : WorkPackageAction, IDataAction<WorkPackageDetailsRelevantDrawingsModel>
{
    // ReSharper disable once InconsistentNaming
    private const string TypeName = "GetWorkPackageDetailsRelevantDrawingsModelAction";

    private readonly long workPackageId = workPackageId;
    private readonly long currentUserId = currentUserId;
    private readonly IRecentScreenManager recentScreenManager = recentScreenManager;
    private readonly IDrawingManager drawingManager = drawingManager;
    private readonly bool isStartSweepFeatureEnabled = isStartSweepFeatureEnabled;

    /// <summary>
    /// Stays null until the first build, then holds that dictionary for later Execute calls on this
    /// instance, so visits made afterwards are not seen.
    /// </summary>
    private Dictionary<long, DateTime>? cachedRecentlyViewedDrawingsMap;


    public async Task<WorkPackageDetailsRelevantDrawingsModel?> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        // Taken once so that each of the three return paths logs elapsed time from the same start.
        long t = Stopwatch.GetTimestamp();

        Logger.LogInformation("Executing {TypeName} ...", TypeName);

        // Only Number is selected, so a missing row and a row whose Number is null both give null
        // and are treated as not found.
        string? workPackageName = await dc.Set<SR>().Where(workPackage => workPackage.Id == workPackageId).Select(workPackage => workPackage.Number).FirstOrDefaultAsync(ct);

        if (workPackageName == null)
        {
            Logger.LogWarning("{TypeName}: Work package with ID {WorkPackageId} not found.", TypeName, workPackageId);
            Logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(t));

            return null;
        }

        // May be null, in which case P6ActivityId stays null.
        P6CustomFieldModel? p6CustomFields = await GetP6CustomFieldsForWorkPackage(dc, workPackageId, ct);

        var workPackageResponseModel = new WorkPackageDetailsRelevantDrawingsModel
        {
            WorkPackageName = workPackageName,
            P6ActivityId = p6CustomFields?.P6ActivityId
        };

        // Get or build the recently viewed drawings map once and cache it
        Dictionary<long, DateTime> recentlyViewedDrawingsMap = GetOrBuildRecentlyViewedDrawingsMap();

        // The recent-visit map is passed in so relevance scoring and the recently-viewed flag can
        // use the latest visit per drawing.
        List<DrawingWithRelevanceScore> drawings = await GetDrawingsWithRelevanceScoresAsync(dc, workPackageId, currentUserId, recentlyViewedDrawingsMap, drawingManager, ct);

        if (drawings.Count == 0)
        {
            Logger.LogWarning("{TypeName}: Work package with ID {WorkPackageId} no drawings found .", TypeName, workPackageId);
            Logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(t));

            return workPackageResponseModel;
        }

        // Built in the order the helper returns; IsRecentlyViewed is shown to the user as the
        // resume icon.
        workPackageResponseModel.RelevantDrawings = [.. drawings.Select(drawing => new WorkPackageDetailsRelevantDrawingsModel.WorkPackageDetailsRelevantDrawingModel
        {
            WorkPackageId = drawing.WorkPackageId,
            DrawingId = drawing.DrawingId,
            DrawingName = drawing.DrawingName,
            OpenTasksCount = drawing.OpenTasksCount,
            TotalTasksCount = drawing.TotalTasksCount,
            IsResumeIconVisible = drawing.IsRecentlyViewed,
            RelevanceScore = drawing.RelevanceScore
        })];

        Logger.LogInformation("Relevance scoring complete: {DrawingCount} drawings scored and sorted", workPackageResponseModel.RelevantDrawings.Count);

        // Set start sweep with start sweep business rules:
        // 1. Feature is enabled.
        // Task progress calculation
        (TaskProgressRecord taskProgress, UnitsProgressRecord? unitsProgress) = await GetWorkPackageProgressAsync(dc, workPackageId, ct);
        bool isCloseout = IsCloseout(taskProgress, unitsProgress);
        // Closeout alone is not enough: the feature flag must also be on.
        workPackageResponseModel.IsStartSweepVisible = isStartSweepFeatureEnabled && isCloseout;

        // Example: TotalTaskCount 20 and CompletedTasksCount 15 give 5; drawings with 3, 0 and 2
        // open tasks give 2 remaining.
        int startSweepTotalTasks = taskProgress.TotalTaskCount - taskProgress.CompletedTasksCount;
        int startSweepRemainingTasks = workPackageResponseModel.RelevantDrawings.Count(d => d.OpenTasksCount > 0);
        // The text is built only when start sweep is visible; otherwise it is empty rather than
        // null.
        workPackageResponseModel.StartSweepText = workPackageResponseModel.IsStartSweepVisible ? GetStartSweepText(startSweepTotalTasks, startSweepRemainingTasks) : string.Empty;

        Logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(t));
        
        return workPackageResponseModel;
    }

    private Dictionary<long, DateTime> GetOrBuildRecentlyViewedDrawingsMap()
    {
        if (cachedRecentlyViewedDrawingsMap != null)
        {
            return cachedRecentlyViewedDrawingsMap;
        }

        // Screens without a DrawingId are dropped, and grouping keeps the latest LastVisit per
        // drawing. For example, two visits to drawing 7 give one key 7 with the later visit time.
        // Grouping first means ToDictionary never sees a duplicate key.
        cachedRecentlyViewedDrawingsMap = recentScreenManager.GetScreensOfType<ViewModels.DrawingViewModel.Parameter>()
            .Where(parameter => parameter.DeviceContainer.DrawingId.HasValue)
            .GroupBy(parameter => parameter.DeviceContainer.DrawingId!.Value)
            .ToDictionary(group => group.Key, group => group.Max(parameter => parameter.LastVisit));

        return cachedRecentlyViewedDrawingsMap;
    }
}
