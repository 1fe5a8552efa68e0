/*
 * Turns asset create, edit, field-update, transition and confirmation requests into local actions,
 * each executed and queued for the server through the snapshot processor inside a data context
 * supplied by the data action executor. Each public entry point posts a memory-log event, runs its
 * private worker, and maps the outcome to a result. A rejected snapshot, whether thrown or
 * returned as null, yields 0 or a silent return. Local update conflicts are logged, tracked and
 * shown to the user as an error message, while other exceptions reach the caller. Workers open a
 * progress indicator around the enqueue work, dispose it in a finally block, and post an
 * UpdatesCreatedEvent naming the asset unless a snapshot was rejected.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

public sealed class AssetActionManager : EntityActionManager, IAssetActionManager
{
    /// <summary>
    /// Shows progress indicators and user-facing messages; the constructor requires it non-null,
    /// while the remaining dependencies go straight to the base class.
    /// </summary>
    private readonly IViewModelNavigator navigator;

    public AssetActionManager(IDataActionExecutor dataActionExecutor,
        IFileManager fileManager,
        IEventBus eventBus,
        IViewModelNavigator navigator,
        IHasUserSession hasUserSession,
        IServerUpdateSnapshotProcessor serverUpdateSnapshotProcessor)
        : base(dataActionExecutor, fileManager, hasUserSession, serverUpdateSnapshotProcessor, eventBus)
    {
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
    }

    /// <summary>
    /// Creates or edits depending on model.IsCreate and returns the asset id. A result of 0 means
    /// no update was made: the snapshot was rejected (thrown, or returned as null inside the
    /// worker) or a local update conflict was handled here.
    /// </summary>
    public async Task<long> EditAsset(AssetEditModel model, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(model);

        ct.ThrowIfCancellationRequested();

        // Posted before the data work starts, so it is sent even when the action is later rejected
        // or fails.
        await EventBus.Post(new LogMemoryEvent());

        try
        {
            // The executor supplies the data context and the token that the workers receive in
            // place of ct.
            return await DataActionExecutor.Run(async (dc, ct2) =>
            {
                return model.IsCreate
                    ? await DoCreateAssetAsync(dc, model, ct2)
                    : await DoEditAssetAsync(dc, model, ct2);
            }, ct);
        }
        catch (ServerUpdateSnapshotRejectedException)
        {
            // Snapshot rejected - do not create update, return 0
            return 0;
        }
        catch (Exception e) when (e.IsLocalUpdateConflict())
        {
            // Reached only for exceptions the IsLocalUpdateConflict filter accepts; any other
            // exception propagates uncaught. Create failures are logged without an id.
            if (model.IsCreate)
            {
                Logger.LogError(e, "Failed to create asset");
            }
            else
            {
                Logger.LogError(e, "Failed to update asset: {AssetId}", model.AssetId);
            }
            
            // Capture error with crash helper
            CrashHelper.TrackError(e);

            await navigator.NavigateMessage(AppConstants.Strings.ErrorOccurredWhileTryingToCreateAnUpdate, null, null, ct);
            return 0;
        }
    }

    /// <summary>
    /// Sets or resets an asset's confirmation and returns nothing, so a rejection ends silently and
    /// a handled conflict ends with only the error message.
    /// </summary>
    public async Task UpdateAssetConfirmation(AssetConfirmModel model, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(model);

        // An AssetId of 0 is refused before the memory-log event or any data work; the exception
        // message is just the property name.
        if (model.AssetId == 0)
        {
            throw new InvalidOperationException(nameof(model.AssetId));
        }

        ct.ThrowIfCancellationRequested();

        await EventBus.Post(new LogMemoryEvent());

        try
        {
            await DataActionExecutor.Run(async (dc, ct2) =>
            {
                await DoUpdateAssetConfirmationAsync(dc, model, ct2);
            }, ct);
        }
        catch (ServerUpdateSnapshotRejectedException)
        {
            // Snapshot rejected - do not create update, return silently
            return;
        }
        catch (Exception e) when (e.IsLocalUpdateConflict())
        {
            Logger.LogError(e, "Failed to update asset confirmation: {AssetId}", model.AssetId);
            
            // Capture error with crash helper
            CrashHelper.TrackError(e);

            await navigator.NavigateMessage(AppConstants.Strings.ErrorOccurredWhileTryingToCreateAnUpdate, null, null, ct);
        }
    }

    /// <summary>
    /// Records a field update or a workflow transition for an existing asset and returns
    /// model.AssetId. Here 0 comes only from a thrown rejection or a handled conflict.
    /// </summary>
    public async Task<long> CreateAssetUpdate(AssetUpdateModel model, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(model);

        ct.ThrowIfCancellationRequested();

        await EventBus.Post(new LogMemoryEvent());

        try
        {
            return await DataActionExecutor.Run((dc, ct2) =>
            {
                return DoCreateAssetUpdateAsync(dc, model, ct2);
            }, ct);
        }
        catch (ServerUpdateSnapshotRejectedException)
        {
            // Snapshot rejected - do not create update, return 0
            return 0;
        }
        catch (Exception e) when (e.IsLocalUpdateConflict())
        {
            Logger.LogError(e, "Failed to create asset update: {AssetId}", model.AssetId);
            
            // Capture error with crash helper
            CrashHelper.TrackError(e);

            await navigator.NavigateMessage(AppConstants.Strings.ErrorOccurredWhileTryingToCreateAnUpdate, null, null, ct);
            return 0;
        }
    }

    /// <summary>
    /// Enqueues a create action with a freshly generated UUID string, so every call yields a
    /// distinct asset UUID, and returns the new id once the snapshot is accepted.
    /// </summary>
    private async Task<long> DoCreateAssetAsync(DataContext dc, AssetEditModel model, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // Opened before the try, so if showing it fails there is nothing to dispose; once it is
        // open, the finally block closes it on every exit path.
        var pc = await navigator.DisplayProgressAsync(ct: ct);

        try
        {
            pc.Report(AppResources.CreatingAsset);

            var snapshot = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<CreateAssetServerAction, CreateAssetSnapshot>(
                dc,
                new CreateAssetLocalAction(HasUserSession, FileManager)
                {
                    UserId = HasUserSession.UserSession.UserId,
                    Model = model,
                    AssetUuid = Guid.NewGuid().ToString(), // Generate UUID when creating asset
                    CustomFields = model.CustomFieldsModel
                },
                ct: ct);

            if (snapshot == null)
            {
                // Snapshot rejected - do not create update
                return 0;
            }

            // The entity IDs are only available at this point.
            if (!model.AssetId.HasValue)
            {
                // A snapshot was accepted but the model still has no id; this is treated as an
                // invalid state rather than returned as 0.
                throw new InvalidOperationException("model.AssetId");
            }

            var updateActionData = new UpdateActionData(model.AssetId.Value, UpdateActionType.Create, UpdateActionObject.Asset, UpdateActionKind.Local);
            await EventBus.Post(new UpdatesCreatedEvent([updateActionData]));

            return model.AssetId.Value;
        }
        finally
        {
            await pc.DisposeAsync();
        }
    }

    /// <summary>
    /// Rejects an id-less model before showing progress, then completes contracts from the stored
    /// asset before building the edit action.
    /// </summary>
    private async Task<long> DoEditAssetAsync(DataContext dc, AssetEditModel model, CancellationToken ct)
    {
        if (!model.AssetId.HasValue)
        {
            throw new InvalidOperationException(nameof(model.AssetId));
        }

        ct.ThrowIfCancellationRequested();

        var pc = await navigator.DisplayProgressAsync(ct: ct);

        try
        {
            pc.Report(AppResources.EditingAsset);

            // Runs first so the model handed to the action already carries the merged contract
            // set.
            await DoFinalizeModelAsync(dc, model, model.AssetId.Value, ct);

            var snapshot = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<EditAssetServerAction, EditAssetSnapshot>(
                dc,
                new EditAssetLocalAction(HasUserSession, FileManager)
                {
                    UserId = HasUserSession.UserSession.UserId,
                    Model = model,
                    EntityId = model.AssetId.Value,
                    CustomFields = model.CustomFieldsModel
                },
                ct: ct);

            if (snapshot == null)
            {
                // Snapshot rejected - do not create update
                return 0;
            }

            var updateActionData = new UpdateActionData(model.AssetId.Value, UpdateActionType.Edit, UpdateActionObject.Asset, UpdateActionKind.Local);
            await EventBus.Post(new UpdatesCreatedEvent([updateActionData]));

            return model.AssetId.Value;
        }
        finally
        {
            await pc.DisposeAsync();
        }
    }

    /// <summary>
    /// Branches on Transition and returns model.AssetId on both paths. The sub-workers return
    /// nothing, so a snapshot rejected inside them still yields the id here.
    /// </summary>
    private async Task<long> DoCreateAssetUpdateAsync(
        DataContext dc,
        AssetUpdateModel model,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var pc = await navigator.DisplayProgressAsync(ct: ct);

        try
        {
            // With a transition, the label is its name followed by the Asset resource string;
            // without one, the generic updating text is used.
            pc.Report(model.Transition is not null ? $"{model.Transition.Name} {AppResources.Asset}" : AppResources.UpdatingAsset);

            if (model.Transition is null)
            {
                await DoAssetUpdateWithoutTransitionAsync(dc, model, ct);
            }
            else
            {
                await DoAssetUpdateWithTransitionAsync(dc, model, ct);
            }

            return model.AssetId;
        }
        finally
        {
            await pc.DisposeAsync();
        }
    }

    private async Task DoAssetUpdateWithTransitionAsync(
        DataContext dc,
        AssetUpdateModel model,
        CancellationToken ct)
    {
        // Guards direct calls, since the dispatcher in this class already branches on Transition.
        if (model.Transition is null)
        {
            throw new InvalidOperationException("model.Transition == null");
        }

        ct.ThrowIfCancellationRequested();

        var transitionSnapshot = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<CreateAssetTransitServerAction, CreateAssetTransitSnapshot>(
            dc,
            new CreateAssetTransitLocalAction(HasUserSession, FileManager)
            {
                UserId = HasUserSession.UserSession.UserId,
                Model = model,
                EntityId = model.AssetId,
                TransitionId = model.Transition.Id,
                CustomFields = model.CustomFieldsModel
            },
            ct: ct);

        if (transitionSnapshot == null)
        {
            // Snapshot rejected - do not create update
            return;
        }

        var updateActionData = new UpdateActionData(model.AssetId, UpdateActionType.Edit, UpdateActionObject.Asset, UpdateActionKind.Local);
        await EventBus.Post(new UpdatesCreatedEvent([updateActionData]));
    }

    /// <summary>
    /// Handles up to two actions in order: a location change becomes a full asset edit, and other
    /// property changes become a separate update action. Example: location plus another field
    /// modified gives two enqueues and one notification. With neither flag set, nothing is
    /// enqueued, yet the notification is still posted.
    /// </summary>
    private async Task DoAssetUpdateWithoutTransitionAsync(
        DataContext dc,
        AssetUpdateModel model,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        if (model.IsLocationModified)
        {
            // Get the current asset and merge with the model

            var asset = await dc.GetAssetAsync(model.AssetId, ct);

            // Built from the stored asset rather than from the update model, with only the
            // location replaced afterwards.
            var editModel = new AssetEditModel(asset);
            // A null Location in the model clears the location. Otherwise the entity is looked up
            // by id, and FindAsync yields null if no such row exists.
            editModel.SetLocation(model.Location is not null
                ? await dc.FindAsync<Location>(new object[] { model.Location.Id }, ct)
                : null);

            var snapshot = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<EditAssetServerAction, EditAssetSnapshot>(
                dc,
                new EditAssetLocalAction(HasUserSession, FileManager)
                {
                    UserId = HasUserSession.UserSession.UserId,
                    Model = editModel,
                    EntityId = model.AssetId,
                    CustomFields = model.CustomFieldsModel
                },
                ct: ct);

            // Returning here also skips the other-property update and the notification.
            if (snapshot == null)
            {
                // Snapshot rejected - do not create update
                return;
            }
        }

        if (model.IsPropertyOtherThanLocationModified)
        {
            // When the location edit already carried the custom fields, they are passed as null
            // here, so they travel with only one of the two actions.
            var snapshot = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<CreateAssetUpdateServerAction, CreateAssetUpdateSnapshot>(
                dc,
                new CreateAssetUpdateLocalAction(HasUserSession, FileManager)
                {
                    UserId = HasUserSession.UserSession.UserId,
                    Model = model,
                    EntityId = model.AssetId,
                    CustomFields = model.IsLocationModified ? null : model.CustomFieldsModel
                },
                ct: ct);

            if (snapshot == null)
            {
                // Snapshot rejected - do not create update
                return;
            }
        }

        var updateActionData = new UpdateActionData(model.AssetId, UpdateActionType.Edit, UpdateActionObject.Asset, UpdateActionKind.Local);
        await EventBus.Post(new UpdatesCreatedEvent([updateActionData]));
    }

    /// <summary>
    /// Checks that the asset still exists before showing progress; if it is gone, the user is told
    /// and nothing is enqueued.
    /// </summary>
    private async Task DoUpdateAssetConfirmationAsync(
        DataContext dc,
        AssetConfirmModel model,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // Asset could have been deleted since the confirmation scan was initiated.

        var flagAssetExists = await dc.Set<Asset>().AnyAsync(it => it.Id == model.AssetId, ct);

        if (!flagAssetExists)
        {
            Logger.LogInformation("An asset [ID: {AssetId}] no longer exists on the device; skipping confirmation update", model.AssetId);

            await navigator.NavigateMessage(AppResources.AssetNoLongerExistsOnTheDevice, null, null, ct);
            return;
        }

        var pc = await navigator.DisplayProgressAsync(ct: ct);

        try
        {
            // The label depends on IsConfirmed: confirming when true, resetting the confirmation
            // when false.
            pc.Report(model.IsConfirmed ? AppResources.ConfirmingAsset : AppResources.ResettingAssetConfirmation);

            var asc = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<ConfirmAssetServerAction, ConfirmAssetSnapshot>(dc,
                new ConfirmAssetLocalAction(HasUserSession, FileManager)
                {
                    UserId = HasUserSession.UserSession.UserId,
                    Model = model,
                    EntityId = model.AssetId
                },
                ct: ct);

            // Only an accepted snapshot posts the edit notification; a null result leaves without
            // posting anything.
            if (asc != null)
            {
                var updateActionData = new UpdateActionData(model.AssetId, UpdateActionType.Edit, UpdateActionObject.Asset, UpdateActionKind.Local);
                await EventBus.Post(new UpdatesCreatedEvent([updateActionData]));
            }
            else
            {
                // Snapshot rejected - do not create update
                return;
            }
        }
        finally
        {
            await pc.DisposeAsync();
        }
    }

    /// <summary>
    /// Merges into the model every stored contract lacking full record data together with the
    /// model's own contracts. Example: stored A (full) and B (not full) plus model C gives B and C.
    /// </summary>
    private static async Task DoFinalizeModelAsync(DbContext dc, AssetEditModel model, long assetId, CancellationToken ct)
    {
        // Contracts may require to be populated fully with their data, e.g. when
        // restoring auto-saved asset edit. This does not capture all mods on contract
        // data tree but only a single level data (we are not going to take into account tracking entities here).

        var contractsSubmitted = (await dc.GetAssetAsync(assetId, ct))
            .Contracts
            .Where(it => !it.Contract.HasFullRecordData())
            .Select(it => it.Contract)
            .ToHashSet();

        // When every stored contract is already full, the model keeps its own contract list
        // untouched, even if it holds contracts.
        if (contractsSubmitted.Count == 0)
        {
            return;
        }

        if (model.Contracts.Any())
        {
            contractsSubmitted.UnionWith(model.Contracts);
        }

        model.SetContracts(contractsSubmitted);
    }
}
