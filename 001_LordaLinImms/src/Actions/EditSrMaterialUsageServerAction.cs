/*
 * Sends a queued SR material usage edit to the server. CommitUpdates takes the server ids of the
 * usage, its update and its SR, and throws when any of them is missing. It then fills zero DTO
 * ids, replaces the DTO's SR with an id-only reference and calls the SR endpoint. The resolved ids
 * are kept for request logging.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Actions;

public sealed class EditSrMaterialUsageServerAction(IFileManager fileManager, IEventBus eventBus, IHasUserSession hasUserSession, INetworkStatusMonitor networkStatusMonitor) : MaterialUsageUpdateServerAction<SRMaterialUsageEdit, EditSrMaterialUsageSnapshot>(fileManager, eventBus, hasUserSession, networkStatusMonitor)
{
    /// <summary>
    /// Set by CommitUpdates and read again by GetHttpRequestForLogging.
    /// </summary>
    private long materialUsageId;
    private long updateId;
    private long srId;

    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        var materialUsage = await LoadEntityAsync(dc, ct);
        materialUsageId = materialUsage.SyncId ?? throw new InvalidOperationException(nameof(materialUsage.SyncId));
        updateId = materialUsage.Update.SyncId ?? throw new InvalidOperationException(nameof(materialUsage.Update.SyncId));
        // The SR id is read through the usage's Update navigation, not from Snapshot.EntityId.
        srId = materialUsage.Update.Sr.SyncId ?? throw new InvalidOperationException(nameof(materialUsage.Update.Sr.SyncId));

        if (Snapshot.Action.Entity.Id == 0) Snapshot.Action.Entity.Id = materialUsageId;
        if (Snapshot.Action.Entity.Update.Id == 0) Snapshot.Action.Entity.Update.Id = updateId;

        // Replaces any SR data in the DTO with a reference that carries only the server id, marked
        // ReferenceOnly.
        Snapshot.Action.Entity.Update.Sr = new()
        {
            Id = srId,
            ReferenceOnly = true
        };

        // Persisting the response follows the call, so the local data is updated only after the
        // server accepts the edit.
        var response = await client.SR.EditMaterialUsage(srId, updateId, materialUsageId, Snapshot.Action, ct);
        await PersistServerResultAsync(dc, response, ct);
    }

    protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client) => client.SR.NewEditMaterialUsageRequest(srId, updateId, materialUsageId, Snapshot.Action);
}
