/*
 * Sends a queued form-task create to the server and reconciles the local database with the reply.
 * CommitUpdates first re-reads the task and requires its work ticket to exist and to carry a
 * SyncId; otherwise it throws ServerUpdateRollbackRequiredException. It then patches the request's
 * ticket reference and calls the server. Inside a transaction it applies the result through
 * UpdateLocallySavedChanges, then saves and commits. GetHttpRequestForLogging builds its request
 * from the workTicketSyncId value that CommitUpdates last stored.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Net.Http;

namespace LordaLin.Imms.Actions;

public sealed class CreateWorkTicketFormTaskServerAction(
    IFileManager fileManager,
    IEventBus eventBus,
    LordaLin.Imms.Models.IHasUserSession hasUserSession,
    INetworkStatusMonitor networkStatusMonitor
) : WorkTicketFormTaskUpdateServerAction<WTFormTaskCreate, CreateWorkTicketFormTaskSnapshot>(
    fileManager,
    eventBus,
    hasUserSession,
    networkStatusMonitor
)
{
    /// <summary>
    /// Stays 0 until CommitUpdates reaches the server call.
    /// </summary>
    private long workTicketSyncId;

    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        var task = await LoadWorkTicketFormTaskAsync(dc, ct);
        if (task is null)
        {
            Logger.LogInformation(
                "Skipping work ticket form task commit because task [ID: {TaskId}, UUID: {Uuid}] is not found locally",
                GetWorkTicketFormTaskId(),
                Snapshot.Action.Entity.Uuid
            );

            throw new ServerUpdateRollbackRequiredException("Work ticket form task no longer exists locally.");
        }

        if (task.Wt is null)
        {
            Logger.LogInformation(
                "Skipping work ticket form task commit because work ticket [ID: {WorkTicketId}] is not found locally for task [ID: {TaskId}, UUID: {Uuid}]",
                Snapshot.WorkTicketId,
                task.Id,
                task.Uuid
            );

            throw new ServerUpdateRollbackRequiredException("Work ticket form task parent work ticket no longer exists locally.");
        }

        if (task.Wt.SyncId is null)
        {
            Logger.LogInformation(
                "Skipping work ticket form task commit because work ticket [ID: {WorkTicketId}, UUID: {WorkTicketUuid}] has no SyncId for task [ID: {TaskId}, UUID: {TaskUuid}]",
                task.Wt.Id,
                task.Wt.Uuid,
                task.Id,
                task.Uuid
            );

            throw new ServerUpdateRollbackRequiredException("Work ticket form task parent work ticket was not created on the server.");
        }

        workTicketSyncId = task.Wt.SyncId.Value;
        // The local action stores 0 here if the ticket had no SyncId when the task was queued, so
        // the id is filled in now.
        Snapshot.Action.Entity.Wt.Id = workTicketSyncId;
        var result = await client.WT.CreateFormTask(workTicketSyncId, Snapshot.Action, ct);

        await using var tx = await dc.BeginTransactionAsync(ct);

        // Clearing drops the entities tracked from the earlier load, so the task is read again
        // inside the transaction.
        dc.ChangeTracker.Clear();

        await UpdateLocallySavedChanges(dc, result, ct);
        await dc.SaveChangesAsync(ct);

        await tx.CommitAsync(ct);
    }

    protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client)
    {
        return client.WT.NewCreateFormTaskRequest(workTicketSyncId, Snapshot.Action);
    }

    protected override async Task UpdateLocallySavedChanges(
        DataContext dc,
        HttpResult<MobileListResult<WTFormTask_DTO>> result,
        CancellationToken ct
    )
    {
        // Single throws unless exactly one returned task carries the Uuid generated for this
        // action.
        var entityDto = result.Content.Data.Single(it => it.Uuid == Snapshot.Action.Entity.Uuid);

        var task = await LoadWorkTicketFormTaskAsync(dc, ct);
        if (task is null)
        {
            // The task was removed locally in the meantime; CommitUpdates still saves and commits,
            // but this method changes nothing.
            return;
        }

        task.SyncId = entityDto.Id;
        task.SyncStatus = DataSyncStatus.Synchronized;
        task.Created = entityDto.Created;
        task.Status = entityDto.Status;

        var taskSetId = entityDto.TaskSet.Id;

        var remoteEntity = await dc.Set<TaskSet>().FirstOrDefaultAsync(it => it.SyncId == taskSetId, ct);

        var localEntity = await LoadTaskSetAsync(dc, ct);

        // If a task set with the server's id already exists locally, the set returned by
        // LoadTaskSetAsync is removed and the task is pointed at the existing one. Otherwise the
        // task's own set takes the server id and is marked synchronized.
        if (remoteEntity is not null)
        {
            if (localEntity is not null)
            {
                dc.Remove(localEntity);
            }

            task.TaskSet = remoteEntity;
        }
        else
        {
            task.TaskSet.SyncId = taskSetId;
            task.TaskSet.SyncStatus = DataSyncStatus.Synchronized;
        }
    }
}
