/*
 * Sends a queued work-ticket miscellaneous-usage edit to the API. CommitUpdates takes the usage id
 * from a guard that requires a server-backed work ticket usage and requires server ids for the
 * update and the work ticket. It fills zero ids in the snapshot's DTO, links the work ticket and,
 * when one exists, the case by reference, calls the edit endpoint and persists the reply.
 * GetHttpRequestForLogging reuses the ids stored in the fields.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Server-side action to edit a miscellaneous usage on a work ticket by dispatching the change to the API.
/// </summary>
/// <param name="fileManager">File manager instance.</param>
/// <param name="eventBus">Event bus instance.</param>
/// <param name="hasUserSession">User session provider.</param>
/// <param name="networkStatusMonitor">Network status monitor instance.</param>
public sealed class EditWtMiscellaneousUsageServerAction(
    IFileManager fileManager,
    IEventBus eventBus,
    IHasUserSession hasUserSession,
    INetworkStatusMonitor networkStatusMonitor
)
    : MiscellaneousUsageUpdateServerAction<WTMiscellaneousUsageEdit, EditWtMiscellaneousUsageSnapshot>(
        fileManager,
        eventBus,
        hasUserSession,
        networkStatusMonitor
    )
{
    /// <summary>
    /// These are zero until CommitUpdates assigns them, and GetHttpRequestForLogging reads them to
    /// rebuild the same request.
    /// </summary>
    private long miscellaneousUsageId;
    private long updateId;
    private long wtId;

    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        var miscellaneousUsage = await LoadEntityAsync(dc, ct);
        miscellaneousUsageId = ResourceUsageServerActionGuard.RequireServerBackedWorkTicketUsage(
            miscellaneousUsage,
            Logger,
            "miscellaneous usage"
        );
        updateId = miscellaneousUsage.Update.SyncId ?? throw new InvalidOperationException(nameof(miscellaneousUsage.Update.SyncId));
        // The case is optional here: a missing case or a null SyncId gives null instead of
        // throwing.
        var srSyncId = miscellaneousUsage.Update.Sr?.SyncId;
        wtId = miscellaneousUsage.Update.Wt.SyncId ?? throw new InvalidOperationException(nameof(miscellaneousUsage.Update.Wt.SyncId));

        if (Snapshot.Action.Entity.Id == 0)
        {
            Snapshot.Action.Entity.Id = miscellaneousUsageId;
        }

        if (Snapshot.Action.Entity.Update.Id == 0)
        {
            Snapshot.Action.Entity.Update.Id = updateId;
        }

        // With no case id, the DTO's Sr is left as mapped, while the work ticket link below is
        // always set.
        if (srSyncId is not null)
        {
            Snapshot.Action.Entity.Update.Sr = new() { Id = srSyncId.Value, ReferenceOnly = true };
        }
        Snapshot.Action.Entity.Update.Wt = new() { Id = wtId, ReferenceOnly = true };

        var result = await client.WT.EditMiscellaneousUsage(
            wtId,
            updateId,
            miscellaneousUsageId,
            Snapshot.Action,
            ct
        );

        await PersistServerResultAsync(dc, result, ct);
    }

    protected override System.Net.Http.HttpRequestMessage GetHttpRequestForLogging(ImmsClient client)
    {
        return client.WT.NewEditMiscellaneousUsageRequest(wtId, updateId, miscellaneousUsageId, Snapshot.Action);
    }
}
