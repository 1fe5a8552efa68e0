/*
 * Sends a device-task create action to the server, then records the reply on the locally saved
 * task inside one database transaction. CommitUpdates makes the call and passes the result to
 * UpdateLocallySavedChanges, which copies the server id, creation time and status onto the task
 * and reconciles its task set.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Actions;

public sealed class CreateDeviceTaskServerAction : DeviceTaskUpdateServerAction<DeviceTaskCreate, CreateDeviceTaskSnapshot>
{
    public CreateDeviceTaskServerAction(IFileManager fileManager, IEventBus eventBus, IHasUserSession hasUserSession, INetworkStatusMonitor networkStatusMonitor)
        : base(fileManager, eventBus, hasUserSession, networkStatusMonitor) { }

    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        var result = await client.DeviceTask.Create(Snapshot.Action, ct);

        // The server call finishes before this transaction opens, so the transaction covers only
        // the local writes.
        await using var tx = await dc.BeginTransactionAsync(ct);
        await UpdateLocallySavedChanges(dc, result, ct);
        await dc.SaveChangesAsync(ct);
        await tx.CommitAsync(ct);
    }


    protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client)
    {
        return client.DeviceTask.NewCreateRequest(Snapshot.Action);
    }

    protected override async Task UpdateLocallySavedChanges(DataContext dc, HttpResult<MobileListResult<DeviceTask_DTO>> result, CancellationToken ct)
    {
        // Single throws unless exactly one returned entry has the snapshot entity's Uuid.
        var entityDto = result.Content.Data.Single(it => it.Uuid == Snapshot.Action.Entity.Uuid);
        var task = await LoadDeviceTaskAsync(dc, ct);
        // With no local task nothing changes here, but CommitUpdates still saves and commits.
        if (task is null)
            return;

        task.SyncId = entityDto.Id;
        task.SyncStatus = DataSyncStatus.Synchronized;
        task.Created = entityDto.Created;
        task.Status = entityDto.Status;

        var taskSetId = entityDto.TaskSet.Id;
        var taskSet = await dc.Set<TaskSet>().FirstOrDefaultAsync(it => it.SyncId == taskSetId, ct);
        var oldTaskSet = await LoadTaskSetAsync(dc, ct);

        // If the server's task set id already matches a local task set, the task moves onto it and
        // the one LoadTaskSetAsync returned is removed; otherwise the task's current task set
        // takes that id.
        if (taskSet is not null)
        {
            if (oldTaskSet is not null)
                dc.Remove(oldTaskSet);
            task.TaskSet = taskSet;
        }
        else
        {
            task.TaskSet.SyncId = taskSetId;
            task.TaskSet.SyncStatus = DataSyncStatus.Synchronized;
        }
    }

}
