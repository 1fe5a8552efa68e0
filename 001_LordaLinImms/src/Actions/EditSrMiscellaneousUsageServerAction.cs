/*
 * Sends a queued case miscellaneous-usage edit to the API. CommitUpdates reads the server ids of
 * the usage, its update and the case, fills any zero ids in the snapshot's DTO, links the case by
 * reference, calls the edit endpoint and persists the reply. The id fields carry those ids to
 * GetHttpRequestForLogging, which builds the same request for logging.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Server-side action to edit a miscellaneous usage on a case by dispatching the change to the API.
/// </summary>
/// <param name="fileManager">File manager instance.</param>
/// <param name="eventBus">Event bus instance.</param>
/// <param name="hasUserSession">User session provider.</param>
/// <param name="networkStatusMonitor">Network status monitor instance.</param>
public sealed class EditSrMiscellaneousUsageServerAction(
    IFileManager fileManager,
    IEventBus eventBus,
    IHasUserSession hasUserSession,
    INetworkStatusMonitor networkStatusMonitor
)
    : MiscellaneousUsageUpdateServerAction<SRMiscellaneousUsageEdit, EditSrMiscellaneousUsageSnapshot>(
        fileManager,
        eventBus,
        hasUserSession,
        networkStatusMonitor
    )
{
    /// <summary>
    /// These stay 0 until CommitUpdates assigns them, so a logging request built before that uses
    /// zero ids.
    /// </summary>
    private long miscellaneousUsageId;
    private long updateId;
    private long srId;

    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        var miscellaneousUsage = await LoadEntityAsync(dc, ct);
        // Each id must already exist on the server, and a null SyncId throws
        // InvalidOperationException naming the property.
        miscellaneousUsageId = miscellaneousUsage.SyncId ?? throw new InvalidOperationException(nameof(miscellaneousUsage.SyncId));
        updateId = miscellaneousUsage.Update.SyncId ?? throw new InvalidOperationException(nameof(miscellaneousUsage.Update.SyncId));
        srId = miscellaneousUsage.Update.Sr.SyncId ?? throw new InvalidOperationException(nameof(miscellaneousUsage.Update.Sr.SyncId));

        // An id of 0 is replaced with the server id, so 0 becomes miscellaneousUsageId, and any
        // non-zero id is sent unchanged.
        if (Snapshot.Action.Entity.Id == 0)
        {
            Snapshot.Action.Entity.Id = miscellaneousUsageId;
        }

        if (Snapshot.Action.Entity.Update.Id == 0)
        {
            Snapshot.Action.Entity.Update.Id = updateId;
        }

        // Unlike the ids above, this is always replaced with a reference-only link that holds the
        // case's server id.
        Snapshot.Action.Entity.Update.Sr = new() { Id = srId, ReferenceOnly = true };

        var result = await client.SR.EditMiscellaneousUsage(
            srId,
            updateId,
            miscellaneousUsageId,
            Snapshot.Action,
            ct
        );

        await PersistServerResultAsync(dc, result, ct);
    }

    protected override System.Net.Http.HttpRequestMessage GetHttpRequestForLogging(ImmsClient client)
    {
        return client.SR.NewEditMiscellaneousUsageRequest(srId, updateId, miscellaneousUsageId, Snapshot.Action);
    }
}
