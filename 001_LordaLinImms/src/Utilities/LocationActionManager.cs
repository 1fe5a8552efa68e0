/*
 * Edits an existing location and queues the change for the server. EditLocation validates its
 * arguments, posts a memory-logging event, and rejects creation requests. DoEditLocationAsync then
 * runs an EditLocationLocalAction through the snapshot processor under a progress display and
 * announces the edit with UpdatesCreatedEvent. The result is the location id on success and 0 when
 * nothing was queued, when the snapshot was rejected, or when a local update conflict occurred.
 * Any other exception propagates.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities;

public sealed class LocationActionManager : EntityActionManager, ILocationActionManager
{
    private readonly IViewModelNavigator navigator;

    public LocationActionManager(IDataActionExecutor dataActionExecutor, IFileManager fileManager, IEventBus eventBus,
        IViewModelNavigator navigator, IHasUserSession hasUserSession,
        IServerUpdateSnapshotProcessor serverUpdateSnapshotProcessor)
        : base(dataActionExecutor, fileManager, hasUserSession, serverUpdateSnapshotProcessor, eventBus)
        => this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));

    public async Task<long> EditLocation(DataContext dc, LocationUpdateModel model, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(model);

        ct.ThrowIfCancellationRequested();

        await EventBus.Post(new LogMemoryEvent());

        // The memory event is posted before this check, so it is sent even for create requests
        // that then throw.
        if (model.IsCreate) throw new NotImplementedException("location creation");

        try
        {
            return await DoEditLocationAsync(dc, model, ct);
        }
        catch (ServerUpdateSnapshotRejectedException)
        {
            // A rejected snapshot returns 0 without logging or showing a message.
            return 0;
        }
        catch (Exception exception) when (exception.IsLocalUpdateConflict())
        {
            Logger.LogError(exception, "Failed to update location -- Location Id: {Id}", model.LocationId);

            CrashHelper.TrackError(exception);

            await navigator.NavigateMessage(AppConstants.Strings.ErrorOccurredWhileTryingToCreateAnUpdate, ct: ct);
            return 0;
        }
    }

    private async Task<long> DoEditLocationAsync(DataContext dc, LocationUpdateModel model, CancellationToken ct)
    {
        if (!model.LocationId.HasValue) throw new InvalidOperationException(nameof(model.LocationId));

        ct.ThrowIfCancellationRequested();

        // The progress display is disposed on every exit, including exceptions thrown by the
        // snapshot processor.
        await using var pc = await navigator.DisplayProgressAsync(ct: ct);
        pc.Report(AppResources.EditingLocation);

        var snapshotEnqueueResult = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<EditLocationServerAction, EditLocationSnapshot>(dc,
            new EditLocationLocalAction(HasUserSession, FileManager)
        {
            UserId = HasUserSession.UserSession.UserId,
            Model = model,
            EntityId = model.LocationId.Value,
            CustomFields = model.CustomFieldsModel
        }, null, ct);
        // A null enqueue result returns 0 and posts no UpdatesCreatedEvent, so no update is
        // announced for an edit that was not queued.
        if (snapshotEnqueueResult == null) return 0;

        var actionData = new UpdateActionData(model.LocationId.Value, UpdateActionType.Edit, UpdateActionObject.Location);
        await EventBus.Post(new UpdatesCreatedEvent([actionData]));
        return model.LocationId.Value;
    }
}
