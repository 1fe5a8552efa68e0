/*
 * Sends a queued device-task material usage edit to the server. CommitUpdates resolves the server
 * ids of the usage, its update and the owning task. It fills any zero ids in the queued DTO, calls
 * the device-task endpoint and persists the response. The three ids are kept in fields so that
 * GetHttpRequestForLogging can rebuild the same request.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Actions;

public sealed class EditDeviceTaskMaterialUsageServerAction(IFileManager fileManager, IEventBus eventBus, IHasUserSession hasUserSession, INetworkStatusMonitor networkStatusMonitor) : MaterialUsageUpdateServerAction<DeviceTaskMaterialUsageEdit, EditDeviceTaskMaterialUsageSnapshot>(fileManager, eventBus, hasUserSession, networkStatusMonitor)
{
    /// <summary>
    /// Set only inside CommitUpdates; until then they are 0.
    /// </summary>
    private long materialUsageId;
    private long updateId;
    private long taskId;

    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        var materialUsage = await LoadEntityAsync(dc, ct);
        // A missing SyncId on the usage, its update or the task throws before any request is sent.
        materialUsageId = materialUsage.SyncId ?? throw new InvalidOperationException(nameof(materialUsage.SyncId));
        updateId = materialUsage.Update.SyncId ?? throw new InvalidOperationException(nameof(materialUsage.Update.SyncId));
        // Snapshot.EntityId is the task's local id; the server knows the task by its SyncId.
        taskId = await dc.Set<Data.Entities.DeviceTask>().Where(it => it.Id == Snapshot.EntityId).Select(it => it.SyncId).FirstOrDefaultAsync(ct)
            ?? throw new InvalidOperationException("task.SyncId");

        // A zero id means the DTO was mapped before the server had assigned one; ids that are
        // already set are kept.
        if (Snapshot.Action.Entity.Id == 0) Snapshot.Action.Entity.Id = materialUsageId;
        if (Snapshot.Action.Entity.Update.Id == 0) Snapshot.Action.Entity.Update.Id = updateId;

        var response = await client.DeviceTask.EditMaterialUsage(taskId, updateId, materialUsageId, Snapshot.Action, ct);
        await PersistServerResultAsync(dc, response, ct);
    }

    /// <summary>
    /// Uses the ids stored by the last CommitUpdates call.
    /// </summary>
    protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client) => client.DeviceTask.NewEditMaterialUsageRequest(taskId, updateId, materialUsageId, Snapshot.Action);
}
