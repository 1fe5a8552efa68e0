/*
 * Builds the detail view of one work package, identified by an SR ID. A single projection query
 * reads the SR with its state name, color and cancelled/closed flags. Further queries collect the
 * assignees, task and unit progress, the device open-issue count, the custom fields and an
 * optional top drawing. These are merged into a WorkPackageDetailsModel. When no SR matches, the
 * action returns null and no later query runs.
 */
using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Actions.Utility;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Action to retrieve a WorkPackageDetailsModel by work package ID
/// </summary>
public class GetWorkPackageDetailsModelAction : WorkPackageAction, IDataAction<WorkPackageDetailsModel>
{
    /// <summary>
    /// Used as the prefix of every log message this action writes.
    /// </summary>
    private const string TypeName = nameof(GetWorkPackageDetailsModelAction);

    private readonly long _workPackageId;
    /// <summary>
    /// May be null; it is passed unchanged to GetTopDrawingAsync.
    /// </summary>
    private readonly IDrawingManager? _drawingManager;

    public GetWorkPackageDetailsModelAction(long workPackageId, IDrawingManager? drawingManager = null)
    {
        _workPackageId = workPackageId;
        _drawingManager = drawingManager;
    }

    public async Task<WorkPackageDetailsModel?> Execute(DataContext dc, CancellationToken ct = default)
    {
        // A null context or an already cancelled token throws before anything is logged or
        // queried.
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        // The state kinds are resolved once outside the query, so the expression tree compares
        // Kind against captured values rather than calling the extension per row.
        var srCanceledKind = EnumExtensions.GetEnumMemberAttributeValue(SRLogicalStateType.SrCanceled);
        var srClosedKind = EnumExtensions.GetEnumMemberAttributeValue(SRLogicalStateType.SrClosed);

        // Taken before the first query, so the elapsed time logged on both return paths covers all
        // the database work.
        long startTicks = Stopwatch.GetTimestamp();
        Logger.LogInformation("Executing {TypeName} ...", TypeName);

        // Step 1: Fetch SR with state information
        var sr = await dc.Set<SR>()
            .AsNoTracking()
            .Where(sr => sr.Id == _workPackageId)
            .Select(sr => new
            {
                Sr = sr,
                StateName = sr.State != null
                    ? sr.State.Name
                    : string.Empty,
                StateColor = sr.State != null
                    ? sr.State.Color
                    : 0,
                IsCancelled = sr.State != null && sr.State.Logicals.Any(logical => logical.Kind == srCanceledKind),
                IsClosed = sr.State != null && sr.State.Logicals.Any(logical => logical.Kind == srClosedKind)
            })
            .FirstOrDefaultAsync(ct);

        // FirstOrDefaultAsync yields null for an unknown ID, which ends the action with a warning
        // and a null result.
        if (sr is null)
        {
            Logger.LogWarning("{TypeName}: Work package with ID {WorkPackageId} not found.", TypeName, _workPackageId);
            Logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", 
                TypeName, StopwatchUtils.GetElapsedTime(startTicks));
            return null;
        }

        // Step 2: Fetch responsible party
        var responsiblePartyNames = await GetAssigneeNamesForSrIdAsync(dc, _workPackageId, ct);

        // Step 3: Fetch work package progress
        var (taskProgress, unitsProgress) = await GetWorkPackageProgressAsync(dc, _workPackageId, ct);

        // Step 4: Fetch devices with open issues count
        var devicesWithIssues = await GetDevicesWithOpenIssuesCountAsync(dc, new HashSet<long> { _workPackageId }, ct);

        // Step 5: Fetch P6 Custom Fields for Work Package
        var p6CustomFields = await GetP6CustomFieldsForWorkPackage(dc, _workPackageId, ct);

        // Step 6: Fetch top drawing (optional, fail gracefully)
        TopDrawingResult? topDrawing = null;
        // Only the drawing lookup is guarded. A failure here is logged and leaves topDrawing null,
        // so TopDrawingId and TopDrawingName come out null, while failures in the earlier steps
        // propagate to the caller.
        try
        {
            topDrawing = await GetTopDrawingAsync(dc, _workPackageId, _drawingManager, ct);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "{TypeName}: Failed to get top drawing for work package {WorkPackageId}", TypeName, _workPackageId);
        }

        var responsiblePartyText = ResponsiblePartyTextFormatter.GetResponsiblePartyText(responsiblePartyNames);

        // WorkPackageId prefers the custom-field activity ID and falls back to the SR number when
        // that ID is null, empty or whitespace; for example, an activity ID of "  " yields the SR
        // number. DevicesWithIssuesCount is 0 when the lookup has no entry for this ID.
        var details = new WorkPackageDetailsModel
        {
            Id = _workPackageId,
            Status = sr.StateName ?? string.Empty,
            StatusColor = sr.StateColor.ToArgbColor(),
            Description = sr.Sr.Name ?? string.Empty,
            WorkPackageId = !string.IsNullOrWhiteSpace(p6CustomFields?.P6ActivityId)
                ? p6CustomFields!.P6ActivityId 
                : sr.Sr.Number,
            P6ActivityId = p6CustomFields?.P6ActivityId,
            ResponsiblePartyText = responsiblePartyText,
            PlannedStartDate = p6CustomFields?.P6PlannedStartDate,
            DueDate = sr.Sr.DueDate,
            DueDateType = DueDateTypeHelper.Calculate(sr.IsCancelled, sr.IsClosed, sr.Sr.Closed, sr.Sr.DueDate),
            TaskProgressRecord = taskProgress,
            UnitsProgressRecord = unitsProgress,
            IsUnscheduled = IsUnscheduled(sr.Sr.DueDate),
            ShowDocLagPill = ShouldShowDocLagPill(unitsProgress.CompletedPercentage, taskProgress.CompletedPercentage),
            ShowVerifyPill = ShouldShowVerifyPill(taskProgress.CompletedPercentage, unitsProgress.CompletedPercentage),
            ShowCloseoutPill = IsCloseout(taskProgress, unitsProgress),
            TopDrawingId = topDrawing?.DrawingId,
            TopDrawingName = topDrawing?.DrawingName,
            DevicesWithIssuesCount = devicesWithIssues.GetValueOrDefault(_workPackageId, 0)
        };

        Logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", 
            TypeName, StopwatchUtils.GetElapsedTime(startTicks));

        return details;
    }

    /// <summary>
    /// Gets the list of assignee names for a WorkPackage (SR ID)
    /// </summary>
    private static async Task<List<string>> GetAssigneeNamesForSrIdAsync(DataContext dc, long workPackageId, CancellationToken ct)
    {
        // The inner join keeps only assignees whose user passes NonRefOnly and exists, so the list
        // may be empty. It holds one name per matching assignee row, duplicates included.
        var assigneeNames = await dc.Set<SRAssignee>()
          .Where(srAssignee => srAssignee.SrId == workPackageId)
          .Join(
              dc.Set<User>().NonRefOnly(),
              srAssignee => srAssignee.UserId,
              user => user.Id,
              (srAssignee, user) => user.FullName)
          .ToListAsync(ct);

        return assigneeNames;
    }
}
