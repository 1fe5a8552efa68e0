/*
 * Sends a queued form-task creation to the server and applies the result locally. CommitUpdates
 * checks that the task, its parent case and the case's SyncId still exist locally, and throws a
 * rollback-required exception if any is missing. It then patches that SyncId into the DTO and
 * posts the create request. Inside a transaction on a cleared tracker, UpdateLocallySavedChanges
 * copies the server's id, uuid, creation time and status onto the local task and reconciles its
 * task set. caseSyncId is written by CommitUpdates and read when the logging request is built.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public sealed class CreateCaseFormTaskServerAction(IFileManager fileManager, IEventBus eventBus, IHasUserSession hasUserSession, LordaLin.Imms.Client.INetworkStatusMonitor networkStatusMonitor) :
    CaseFormTaskUpdateServerAction<SRFormTaskCreate, CreateCaseFormTaskSnapshot>(fileManager, eventBus, hasUserSession, networkStatusMonitor)
{
    /// <summary>
    /// Stays 0 until CommitUpdates has resolved the case, so a logging request built before that
    /// point uses 0 as the case id.
    /// </summary>
    private long caseSyncId;

    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        var localTask = await LoadCaseFormTaskAsync(dc, ct);

        if (localTask == null)
        {
            Logger.LogInformation("Skipping case form task commit because task [ID: {TaskId}, UUID: {Uuid}] is not found locally", GetCaseFormTaskId(), Snapshot.Action.Entity.Uuid);
            throw new ServerUpdateRollbackRequiredException("Case form task no longer exists locally.");
        }

        if (localTask.Sr == null)
        {
            Logger.LogInformation("Skipping case form task commit because case [ID: {CaseId}] is not found locally for task [ID: {TaskId}, UUID: {Uuid}]", Snapshot.CaseId, localTask.Id, localTask.Uuid);
            throw new ServerUpdateRollbackRequiredException("Case form task parent case no longer exists locally.");
        }

        // The case's server id is the route id of the create call, so the task cannot be sent
        // while the case itself has not yet been created on the server.
        if (localTask.Sr.SyncId == null)
        {
            Logger.LogInformation("Skipping case form task commit because case [ID: {CaseId}, UUID: {CaseUuid}] has no SyncId for task [ID: {TaskId}, UUID: {TaskUuid}]", localTask.Sr.Id, localTask.Sr.Uuid, localTask.Id, localTask.Uuid);
            throw new ServerUpdateRollbackRequiredException("Case form task parent case was not created on the server.");
        }

        caseSyncId = localTask.Sr.SyncId.Value;

        //// Should be executed before committing local chages to update references
        Snapshot.Action.Entity.Sr.Id = caseSyncId;

        var result = await client.SR.CreateFormTask(caseSyncId, Snapshot.Action, ct);

        var tx = await dc.BeginTransactionAsync(ct);

        try
        {
            //// Remove old tracked entities.
            dc.ChangeTracker.Clear();

            await UpdateLocallySavedChanges(dc, result, ct);

            await dc.SaveChangesAsync(ct);
            await tx.CommitAsync(ct);
        }
        finally
        {
            //// Not sure why but Rollback not needed.
            if (tx != null)
            {
                await tx.DisposeAsync();
            }
        }
    }

    protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client)
    {
        return client.SR.NewCreateFormTaskRequest(caseSyncId, Snapshot.Action);
    }

    protected override async Task UpdateLocallySavedChanges(DataContext dc, HttpResult<MobileListResult<SRFormTask_DTO>> result, CancellationToken ct)
    {
        // The reply can list several tasks, so the one created here is picked by the Uuid
        // generated locally; Single throws if none or more than one matches.
        var entityDto = result.Content.Data.Single(it => it.Uuid == Snapshot.Action.Entity.Uuid);

        var task = await LoadCaseFormTaskAsync(dc, ct);

        // If the task was deleted locally in the meantime, nothing is changed here, and the caller
        // still saves and commits the empty transaction.
        if (task == null)
        {
            return;
        }

        task.SyncId = entityDto.Id;
        task.SyncStatus = DataSyncStatus.Synchronized;
        task.Uuid = entityDto.Uuid;
        task.Created = entityDto.Created;
        task.Status = entityDto.Status;

        //// Note: It's possible that the task set already exists but not linked
        ///       to task if the task set was created after step 1.
        ///       In this case we need to:
        ///       - replace reference to the result task set.
        ///       - remove the local task set which was assigned to the task on step 1.

        var taskSetId = entityDto.TaskSet.Id;

        // Looks for a local set that already carries the server's task set id.
        var taskSetFinal = await dc.Set<TaskSet>().FirstOrDefaultAsync(it => it.SyncId == taskSetId, ct);
        var taskSetLocal = await LoadTaskSetAsync(dc, ct);

        // For example, if the server placed the task in set 17 and a local set with SyncId 17
        // exists, the task is moved to that set and the placeholder set from the local action is
        // removed. Otherwise the placeholder itself takes SyncId 17 and is marked synchronized.
        if (taskSetFinal != null)
        {
            if (taskSetLocal != null)
            {
                dc.Remove(taskSetLocal);
            }

            task.TaskSet = taskSetFinal;
        }
        else
        {
            task.TaskSet.SyncId = taskSetId;
            task.TaskSet.SyncStatus = DataSyncStatus.Synchronized;
        }
    }
}
