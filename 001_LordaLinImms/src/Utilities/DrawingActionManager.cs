/*
 * Runs the edit-drawing flow: EditDrawing checks the ids, then runs DoEditDrawingAsync inside
 * DataActionExecutor.Run, which supplies the DataContext. DoEditDrawingAsync shows a progress
 * display and builds a local edit action from the session user, the location and the drawing. It
 * hands that action to ServerUpdateSnapshotProcessor to execute and enqueue, and posts an
 * UpdatesCreatedEvent once the update is accepted. Local update conflicts are logged, tracked and
 * reported to the user through the navigator.
 */
using System.Diagnostics.CodeAnalysis;
using Sentry.Protocol;

// ReSharper disable StatementWithEmptyBody

namespace LordaLin.Imms.Utilities;

public sealed class DrawingActionManager : EntityActionManager, IDrawingActionManager
{
    private readonly IViewModelNavigator navigator;

    public DrawingActionManager(IDataActionExecutor dataActionExecutor, IFileManager fileManager, IEventBus eventBus, IViewModelNavigator navigator,
        IHasUserSession hasUserSession, IServerUpdateSnapshotProcessor serverUpdateSnapshotProcessor)
        : base(dataActionExecutor, fileManager, hasUserSession, serverUpdateSnapshotProcessor, eventBus)
    {
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
    }

    public async Task EditDrawing(long drawingId, long locationId, CancellationToken ct = default)
    {
        // Zero ids are rejected before any work starts, so no progress display or local action is
        // ever created for them.
        if (drawingId == 0)
        {
            throw new InvalidOperationException("drawingId");
        }

        if (locationId == 0)
        {
            throw new InvalidOperationException(nameof(locationId));
        }

        ct.ThrowIfCancellationRequested();

        try
        {
            await DataActionExecutor.Run(async (dc, ct) =>
            {
                await DoEditDrawingAsync(dc, drawingId, locationId, ct);
            }, ct);
        }
        catch(ServerUpdateSnapshotRejectedException exception)
        {
        }
        catch (Exception e) when (e.IsLocalUpdateConflict())
        {
            // Only exceptions that IsLocalUpdateConflict accepts are handled here; any other
            // failure propagates to the caller.
            Logger.LogError(e, "Failed to update drawing -- Drawing Id: {DrawingId}, Location Id: {LocationId}", drawingId, locationId);

            CrashHelper.TrackError(e);

            await navigator.NavigateMessage(AppConstants.Strings.ErrorOccurredWhileTryingToCreateAnUpdate, null, null, ct);
        }
    }

    private async Task DoEditDrawingAsync(DataContext dc, long drawingId, long locationId, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // The progress display is disposed by await using when the method returns, including the
        // early return for a rejected update.
        await using var pc = await navigator.DisplayProgressAsync(null, ct);

        pc.Report(AppResources.EditingDrawing);

        var updateResult = await ServerUpdateSnapshotProcessor
            .ExecuteAndEnqueue<EditDrawingServerAction, EditDrawingSnapshot>
            (
                dc,
                new EditDrawingLocalAction(HasUserSession, FileManager)
                {
                    UserId     = HasUserSession.UserSession.UserId,
                    LocationId = locationId,
                    EntityId   = drawingId
                },
                null,
                ct
            );

        // Update was rejected
        if (updateResult is null)
        {
            return;
        }

        // The event is posted only after the update was accepted, so listeners hear of a created
        // update only for an enqueued edit.
        var updateActionData = new UpdateActionData(drawingId, UpdateActionType.Edit, UpdateActionObject.Drawing, UpdateActionKind.Local);

        await EventBus.Post(new UpdatesCreatedEvent(updateActionData));
    }
}
