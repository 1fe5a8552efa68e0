using System.Text.Json;
using LordaLin.Imms.Actions.Helpers;
using LordaLin.Imms.Actions.Utility;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using WTUpdate = LordaLin.Imms.Client.WTUpdate;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Base class for MobileWorkTicket update ServerActions that support automatic
/// splitting when the activity value count exceeds the server's limit.
/// </summary>
public abstract class WorkTicketUpdateServerAction<TServerAction, TSnapshot>
    : WorkTicketCreateServerAction<TServerAction, TSnapshot>
    where TServerAction : EntityUpdateAction<WT_MDTO, EavString_DTO, EavLong_DTO, EavDouble_DTO, EavChoiceValue_DTO, EavDatetime_DTO, EavFile_DTO, WTUpdate_DTO>
    where TSnapshot : WorkTicketUpdateSnapshot<TServerAction>
{
    protected WorkTicketUpdateServerAction(
        IFileManager fileManager,
        IEventBus eventBus,
        IHasUserSession hasUserSession,
        INetworkStatusMonitor networkStatusMonitor)
        : base(fileManager, eventBus, hasUserSession, networkStatusMonitor)
    {
    }

    /// <summary>
    /// Processes the result of an update that returns a WorkTicket response directly
    /// from the WorkTickets.Update API. Wraps both entity and update processing in a
    /// single transaction for atomicity.
    /// </summary>
    protected async Task ProcessWorkTicketResultAsync(
        DataContext dc,
        HttpResult<MobileListResult<WT_MDTO>> result,
        CancellationToken ct,
        string? sentUpdateUuid = null)
    {
        // The transaction is opened before any tracked change so that the update record and the
        // returned entity are committed together or not at all.
        await using var tx = await dc.BeginTransactionAsync(ct);

        // Clearing the tracker drops entities left from earlier steps, so the save below writes
        // only what this response produces.
        dc.ChangeTracker.Clear();
        await ProcessResultUpdateAsync(dc, result, ct, sentUpdateUuid);

        // WT update responses always contain exactly one WT entity
        var wtResponse = result.Content.Data.Single();
        // Single throws when the response holds zero or several entities, which aborts before
        // anything is saved and lets the transaction roll back.
        await ProcessResultEntityAsync(dc, wtResponse, ct);

        // Save the tracked changes from both steps in the same transaction
        // for atomicity.
        await dc.SaveChangesAsync(ct);
        // Disposal without this commit rolls back, so any exception thrown above leaves the local
        // database unchanged.
        await tx.CommitAsync(ct);
    }

    /// <summary>
    /// If the outer WorkTicketUpdate's entity update supports splitting,
    /// splits the failing inner action into two and retries.
    /// Called by derived classes before falling through to their own handlers.
    /// </summary>
    protected Task<bool> TrySplitWorkTicketUpdateAsync(
        DataContext dc,
        ImmsClient client,
        HttpStatusCodeException exception,
        CancellationToken ct)
    {
        return EntityUpdateSplitHelper.TrySplitAsync(
            new EntityUpdateSplitContext<WTUpdate>(
                dc,
                Logger,
                LogPrefix: "WT",
                GetTemplateAction: GetTemplateAction,
                CloneAction: Clone,
                GetEntityUpdate: action => action?.EntityUpdate,
                GetSnapshotEntityUpdate: GetSnapshotEntityUpdate,
                StripSnapshotAction: StripSnapshotAction,
                ResetActionIdentifiers: ResetActionIdentifiers,
                SendPartialUpdateAsync: (action, token) => SendPartialUpdateAsync(dc, client, action, token),
                EnableSingleActivityRequests: true),
            exception,
            ct);
    }

    /// <summary>
    /// Sends the partially-updated action to the WorkTickets.Update endpoint,
    /// then processes the result atomically.
    /// </summary>
    private async Task SendPartialUpdateAsync(
        DataContext dc,
        ImmsClient client,
        WTUpdate action,
        CancellationToken ct)
    {
        var result = await client.WT.Update(action.Entity.Id, action, ct);

        // The sent entity update's Uuid is passed on so the result is matched to this partial
        // update rather than to the whole original.
        await ProcessWorkTicketResultAsync(dc, result, ct, action.EntityUpdate?.Uuid);
    }

    private static WTUpdate? Clone(WTUpdate? action)
    {
        if (action is null)
            return null;

        // Cloning goes through a JSON round trip so each part can be changed without touching the
        // template or the other part.
        return JsonSerializer.Deserialize<WTUpdate>(
            JsonSerializer.Serialize(action, WorkTicketCloneSerializerOptions.Value),
            WorkTicketCloneSerializerOptions.Value);
    }

    private WTUpdate? GetTemplateAction()
    {
        // An explicit update template wins; otherwise the queued action is used only when it is
        // itself a WTUpdate, and a WTTransit gives null.
        return Snapshot.UpdateTemplate ?? Snapshot.Action as WTUpdate;
    }

    private ImmsEntityUpdate_DTO? GetSnapshotEntityUpdate()
    {
        return Snapshot.Action switch
        {
            WTUpdate wtUpdate => wtUpdate.EntityUpdate,
            WTTransit transit => transit.EntityUpdate,
            _ => null
        };
    }

    /// <summary>
    /// Resets server-action identifiers for each partial send. This prevents
    /// duplicate-action errors when the same action content is sent with
    /// different entity updates.
    /// </summary>
    private static void ResetActionIdentifiers(WTUpdate? action)
    {
        if (action is null)
            return;

        // A fresh ActionId is needed each time, since parts built from one action would otherwise
        // repeat its identifier.
        action.ActionId = Guid.NewGuid().ToString();
    }

    private void StripSnapshotAction()
    {
        // Activities and resource usage are stripped for both action kinds; any other kind is left
        // as it is.
        switch (Snapshot.Action)
        {
            case WTUpdate wtUpdate:
                EntityUpdateSplitHelper.StripActivities(wtUpdate.EntityUpdate);
                EntityUpdateSplitHelper.StripResourceUsage(wtUpdate.EntityUpdate);
                break;
            case WTTransit transit:
                EntityUpdateSplitHelper.StripActivities(transit.EntityUpdate);
                EntityUpdateSplitHelper.StripResourceUsage(transit.EntityUpdate);
                break;
        }
    }
}
