/*
 * Sends a queued work-ticket material usage edit to the server. CommitUpdates loads the local
 * entity, resolves the server ids of the usage, its update and its WT, writes them into the
 * snapshot's DTO, calls the edit endpoint and persists the result. GetHttpRequestForLogging reads
 * the id fields that CommitUpdates sets, so it must run afterwards.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Represents an action to edit a WT Material Usage entity on the server.
/// </summary>
public sealed class EditWtMaterialUsageServerAction(
    IFileManager fileManager,
    IEventBus eventBus,
    IHasUserSession hasUserSession,
    INetworkStatusMonitor networkStatusMonitor
) : MaterialUsageUpdateServerAction<WTMaterialUsageEdit, EditWtMaterialUsageSnapshot>(fileManager, eventBus, hasUserSession, networkStatusMonitor)
{
    /// <summary>
    /// Server ids, zero until CommitUpdates assigns them.
    /// </summary>
    private long materialUsageId;
    private long updateId;
    private long wtId;

    /// <inheritdoc />
    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        var materialUsage = await LoadEntityAsync(dc, ct);

        materialUsageId = ResourceUsageServerActionGuard.RequireServerBackedWorkTicketUsage(materialUsage, Logger, "material usage");

        this.updateId = materialUsage.Update.SyncId ?? throw new InvalidOperationException(nameof(materialUsage.Update.SyncId));

        var srCaseId = materialUsage.Update.Sr?.SyncId;

        this.wtId = materialUsage.Update.Wt.SyncId ?? throw new InvalidOperationException(nameof(materialUsage.Update.Wt.SyncId));

        // Ids are filled only when zero, so a nonzero id already on the DTO is kept.
        if (Snapshot.Action.Entity.Id == 0)
            Snapshot.Action.Entity.Id = materialUsageId;
        
        if (Snapshot.Action.Entity.Update.Id == 0)
            Snapshot.Action.Entity.Update.Id = updateId;

        // A case reference is attached only when the update's case has a server id; otherwise Sr
        // stays as mapped.
        if (srCaseId.HasValue)
            Snapshot.Action.Entity.Update.Sr = new SR_DTO { Id = srCaseId.Value, ReferenceOnly = true };
        Snapshot.Action.Entity.Update.Wt = new WT_DTO { Id = wtId, ReferenceOnly = true };

        var result = await client.WT.EditMaterialUsage(wtId, updateId, materialUsageId, Snapshot.Action, ct);

        await PersistServerResultAsync(dc, result, ct);
    }

    /// <inheritdoc />
    protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client)
    {
        // If CommitUpdates has not run, all three ids here are still 0.
        return client.WT.NewEditMaterialUsageRequest(wtId, updateId, materialUsageId, Snapshot.Action);
    }
}
