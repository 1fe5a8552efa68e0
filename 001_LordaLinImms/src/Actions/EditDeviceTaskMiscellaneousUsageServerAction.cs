using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Represents an action to edit a Device Task Miscellaneous Usage entity on the server.
/// </summary>
public sealed class EditDeviceTaskMiscellaneousUsageServerAction(
    IFileManager fileManager,
    IEventBus eventBus,
    IHasUserSession hasUserSession,
    INetworkStatusMonitor networkStatusMonitor
) : MiscellaneousUsageUpdateServerAction<DeviceTaskMiscellaneousUsageEdit, EditDeviceTaskMiscellaneousUsageSnapshot>(fileManager, eventBus, hasUserSession, networkStatusMonitor)
{
    private long miscellaneousUsageId;
    private long updateId;
    private long taskId;

    /// <inheritdoc />
    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        var miscellaneousUsage = await LoadEntityAsync(dc, ct);

        // Both server ids must already be assigned; a null SyncId on the usage or its update stops
        // the commit with an exception.
        this.miscellaneousUsageId = miscellaneousUsage.SyncId ?? throw new InvalidOperationException(nameof(miscellaneousUsage.SyncId));
        this.updateId = miscellaneousUsage.Update.SyncId ?? throw new InvalidOperationException(nameof(miscellaneousUsage.Update.SyncId));
        // Snapshot.EntityId is the task's local id; the server knows the task by its SyncId.
        this.taskId = await dc.Set<Data.Entities.DeviceTask>().Where(it => it.Id == Snapshot.EntityId).Select(it => it.SyncId).FirstOrDefaultAsync(ct)
            ?? throw new InvalidOperationException("task.SyncId");

        // An id of 0 in the queued DTO is filled in from the local entity's server id; a non-zero
        // id is kept as it is.
        if (Snapshot.Action.Entity.Id == 0)
            Snapshot.Action.Entity.Id = this.miscellaneousUsageId;
        
        if (Snapshot.Action.Entity.Update.Id == 0)
            Snapshot.Action.Entity.Update.Id = this.updateId;

        // The ids are stored in fields because the logging request is built from them after this
        // method has set them.
        var result = await client.DeviceTask.EditMiscellaneousUsage(this.taskId, this.updateId, this.miscellaneousUsageId, Snapshot.Action, ct);

        await PersistServerResultAsync(dc, result, ct);
    }

    /// <inheritdoc />
    protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client)
    {
        // This relies on CommitUpdates having run first; before that, the ids are still 0.
        return client.DeviceTask.NewEditMiscellaneousUsageRequest(this.taskId, this.updateId, this.miscellaneousUsageId, Snapshot.Action);
    }
}
