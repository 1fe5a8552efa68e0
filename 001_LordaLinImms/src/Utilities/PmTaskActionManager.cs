/*
 * Attaches a follow-up case to a PM task by running a local action through the server-update
 * snapshot processor while a progress modal is shown. The public SetFollowupCase posts a
 * memory-log event, then calls DoSetFollowupCaseAsync and filters its exceptions. A rejected
 * snapshot is swallowed, local update conflicts are logged, tracked and shown to the user, and any
 * other exception propagates. The private path reads the task name for the progress text, enqueues
 * the action, posts an update event when the processor returns null, and disposes the progress
 * handle in a finally block.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Services;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using LordaLin.Imms.Actions;

namespace LordaLin.Imms.Utilities;

public sealed class PmTaskActionManager : EntityActionManager, IPmTaskActionManager
{
    // Navigator is used only to display a blocking progress modal and to
    // surface the error message.
    private readonly IViewModelNavigator navigator;
    private readonly IUserLocationService userLocationService;

    public PmTaskActionManager(
        IDataActionExecutor dataActionExecutor,
        IFileManager fileManager,
        IEventBus eventBus,
        IViewModelNavigator navigator,
        IHasUserSession hasUserSession,
        IServerUpdateSnapshotProcessor serverUpdateSnapshotProcessor,
        IUserLocationService userLocationService)
        : base(dataActionExecutor, fileManager, hasUserSession, serverUpdateSnapshotProcessor, eventBus)
    {
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.userLocationService = userLocationService ?? throw new ArgumentNullException(nameof(userLocationService));
    }

    public async Task SetFollowupCase(
        DataContext dc,
        long taskId,
        long caseId,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        // Checked before the memory-log event is posted, so an already cancelled call posts
        // nothing.
        ct.ThrowIfCancellationRequested();

        await EventBus.Post(new LogMemoryEvent());

        try
        {
            await DoSetFollowupCaseAsync(dc, taskId, caseId, ct);
        }
        catch (ServerUpdateSnapshotRejectedException)
        {
            // A rejected snapshot is expected control flow — surface nothing.
        }
        catch (Exception e) when (e.IsLocalUpdateConflict())
        {
            // Only exceptions matching IsLocalUpdateConflict reach this handler; any other failure
            // is not caught here and reaches the caller.
            Logger.LogError(
                e,
                "Failed to set followup case -- Task Id: {TaskId}, Case Id: {CaseId}",
                taskId, caseId);
            CrashHelper.TrackError(e);
            await navigator.NavigateMessage(
                AppConstants.Strings.ErrorOccurredWhileTryingToCreateAnUpdate, ct: ct);
        }
    }

    private async Task DoSetFollowupCaseAsync(
        DataContext dc,
        long taskId,
        long caseId,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // Read before the modal opens; a missing task yields null, and the name is then left out
        // of the progress text.
        var taskName = await GetPmTaskNameAsync(dc, taskId, ct);

        var pc = await navigator.DisplayProgressAsync(null, ct);
        try
        {
            // For a task named Pump the text is SavingPMTask, a space, Pump, a space,
            // FollowUpCase; a null or blank name drops the name and its leading space.
            pc.Report(AppResources.SavingPMTask
                + (string.IsNullOrWhiteSpace(taskName) ? string.Empty : " " + taskName)
                + " " + AppResources.FollowUpCase);

            var result = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<SetPmTaskFollowupSrServerAction, SetPmTaskFollowupSrSnapshot>(
                dc,
                new SetPmTaskFollowupSrLocalAction(HasUserSession, FileManager, userLocationService)
                {
                    UserId = HasUserSession.UserSession.UserId,
                    EntityId = taskId,
                    CaseId = caseId
                },
                ct: ct);

            // The update event is posted only for a null result; any other result returns without
            // posting it.
            if (result == null)
            {
                await EventBus.Post(new UpdatesCreatedEvent(
                    new UpdateActionData(taskId, UpdateActionType.Edit, UpdateActionObject.PmTask, UpdateActionKind.Local)));
            }
        }
        finally
        {
            // Guards against DisplayProgressAsync returning no handle.
            if (pc != null)
            {
                await pc.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// Projects only Name, and returns null when no task has this id.
    /// </summary>
    private static Task<string> GetPmTaskNameAsync(DbContext dc, long taskId, CancellationToken ct)
        => dc.Set<PMTask>()
           .Where(it => it.Id == taskId)
           .Select(it => it.Name)
           .FirstOrDefaultAsync(ct);
}
