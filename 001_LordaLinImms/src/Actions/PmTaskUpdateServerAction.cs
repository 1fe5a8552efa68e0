/*
 * Sends a PM task edit to the server and reconciles the server's reply into the local database.
 * The snapshot's update list must hold exactly one Add or Update of a PMTask, and that entry's id
 * is used both to load the task and to post a local edit event on rollback.
 * ProcessResultEntityAsync finds the returned DTO by the action entity's Uuid, copies the server
 * id onto the task unless another task already holds it, and syncs form data chosen by the action
 * type. ProcessResultUpdateAsync does the same for one task update found by uuid, then syncs its
 * activities.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;
using PMTaskUpdate = LordaLin.Imms.Data.Entities.PMTaskUpdate;

namespace LordaLin.Imms.Actions;

public abstract class PmTaskUpdateServerAction<TServerAction, TSnapshot> : EntityUpdateServerAction<TSnapshot>
    where TServerAction : EntityEditAction<PMTask_DTO>
    where TSnapshot : PmTaskUpdateSnapshot<TServerAction>
{
    protected PmTaskUpdateServerAction(IFileManager fileManager, IEventBus eventBus,
        IHasUserSession hasUserSession, INetworkStatusMonitor networkStatusMonitor) : base(fileManager, eventBus,
        hasUserSession, networkStatusMonitor)
    {
    }

    private long GetPmTaskId()
    {
        // Single throws when there is no matching entry or more than one. For example, one PMTask
        // Update plus an Add of another entity type yields that PMTask's EntityId.
        return Snapshot.Updates.Where(it => it.UpdateType is EntityUpdateType.Add or EntityUpdateType.Update
            && it.EntityType == typeof(PMTask)).Select(it => it.EntityId).Single();
    }

    protected virtual Task<PMTask?> LoadPmTaskAsync(DataContext dc, CancellationToken ct)
    {
        var id = GetPmTaskId();

        // Sr, Form.Current and FollowupSr are loaded with the task. The result is null if no row
        // has the id, and callers then skip all processing.
        return dc.Set<PMTask>()
            .Include(it => it.Sr)
            .Include(it => it.Form.Current)
            .Include(it => it.FollowupSr)
            .FirstOrDefaultAsync(it => it.Id == id, ct);
    }

    protected Task<Device?> LoadDeviceAsync(DataContext dc, long? deviceId, CancellationToken ct)
    {
        // Yields null when no device matches the given id.
        return dc.Set<Device>().FirstOrDefaultAsync(it => it.Id == deviceId, ct);
    }

    private static Task<PMTaskUpdate?> LoadTaskUpdateAsync(DbContext dc, string uuid, CancellationToken ct)
    {
        return dc.Set<PMTaskUpdate>().FirstOrDefaultAsync(it => it.Uuid == uuid, ct);
    }

    private async Task<WorkFormData?> LoadWorkFormDataAsync(DbContext dc, CancellationToken ct)
    {
        // Only the native and PDF form submit actions carry form data. Any other action yields
        // null, which is still passed on to SynchronizeWorkFormData. PDF data also loads its File.
        return Snapshot.Action switch
        {
            PMTaskSubmitNativeForm pmTaskSubmitNativeForm => await dc.Set<WorkFormNativeData>()
                .FirstOrDefaultAsync(it => it.Uuid == pmTaskSubmitNativeForm.FormData.Uuid, ct),
            PMTaskSubmitPDFForm pmTaskSubmitPdfForm => await dc.Set<WorkFormPDFData>()
                .Include(it => it.File)
                .FirstOrDefaultAsync(it => it.Uuid == pmTaskSubmitPdfForm.FormData.Uuid, ct),
            _ => null
        };
    }

    protected async Task ProcessResultEntityAsync(DataContext dc, HttpResult<MobileListResult<PMTask_DTO>> result,
        CancellationToken ct)
    {
        // Content is taken as non-null here. The match is by the client-side Uuid, not the server
        // id.
        var entityDto =
            result.Content!.Data.FirstOrDefault(it => it.Uuid == Snapshot.Action.Entity.Uuid);

        if (entityDto == null)
        {
            Logger.LogInformation("Action Id: {ActionId}", Snapshot.Action.ActionId);
            Logger.LogInformation("Action Entity Uuid: {Uuid}", Snapshot.Action.Entity.Uuid);

            if (result.Content?.Data is not null && result.Content.Data.Any())
            {
                Logger.LogInformation("Result Count: {Count}, Uuid(s): {Uuids}", result.Content.Data.Count,
                    string.Join(",", result.Content.Data.Select(it => it.Uuid)));
            }

            // A missing match is only logged and tracked, and nothing local is changed.
            CrashHelper.TrackError(new InvalidOperationException(nameof(entityDto)));
            return;
        }

        var pmTask = await LoadPmTaskAsync(dc, ct);
        if (pmTask == null)
        {
            return;
        }

        // Guards against two local tasks sharing one server id. For example, if the server returns
        // Id 500 for local task 7 while task 9 already has SyncId 500, an error is logged and task
        // 7 keeps its old SyncId and status.
        var startTask = await dc.Set<Data.Entities.Task>().FirstOrDefaultAsync(it => it.SyncId == entityDto.Id && it.Id != pmTask.Id, ct);
        if (startTask is not null)
        {
            Logger.LogError(
                "{Task} (Id: {Id}, SyncId: {SyncId}) conflict -- Client UUID: {ClientUuid}, Server UUID: {ServerUuid}",
                pmTask.GetType().Name, pmTask.Id, entityDto.Id, pmTask.Uuid, startTask.Uuid);
            return;
        }

        pmTask.SyncId = entityDto.Id;
        pmTask.SyncStatus = DataSyncStatus.Synchronized;

        const Client.TaskStatus pendingApproval = Client.TaskStatus.PendingApproval;
        if (entityDto.Status == pendingApproval)
        {
            pmTask.Status = entityDto.Status;
            // only update status from server if PM task is `PendingApproval`
        }

        // This runs only after the task is marked synchronized. No SaveChanges is called here, so
        // all changes stay tracked in dc.
        var workFormData = await LoadWorkFormDataAsync(dc, ct);
        await SynchronizeWorkFormData(dc, workFormData, entityDto.FormData, ct);
    }

    protected async Task ProcessResultUpdateAsync(DataContext dc, HttpResult<MobileListResult<PMTask_DTO>> result,
        string uuid,
        CancellationToken ct)
    {
        var dto = result.Content!.Data.FirstOrDefault(it => it.Uuid == Snapshot.Action.Entity.Uuid);
        if (dto == null)
        {
            Logger.LogInformation("Action Id: {ActionId}", Snapshot.Action.ActionId);
            Logger.LogInformation("Action Entity Uuid: {Uuid}", Snapshot.Action.Entity.Uuid);

            if (result.Content?.Data is not null && result.Content.Data.Any())
            {
                Logger.LogInformation("Result Count: {Count}, Uuid(s): {Uuids}", result.Content.Data.Count,
                    string.Join(",", result.Content.Data.Select(it => it.Uuid)));
            }

            CrashHelper.TrackError(new InvalidOperationException("entityDto"));
            return;
        }

        var taskUpdate = await LoadTaskUpdateAsync(dc, uuid, ct);
        // Both the local row and the server's matching entry under Sr.AllUpdates must exist. If
        // either is missing, the method returns without logging.
        var taskUpdateDto = dto.Sr?.AllUpdates?.FirstOrDefault(it => it.Uuid == uuid);
        if (taskUpdate is not null && taskUpdateDto is not null)
        {
            // The conflict check searches the whole EntityUpdate set, excluding this row by Id.
            var existing = await dc.Set<EntityUpdate>()
                .FirstOrDefaultAsync(it => it.SyncId == taskUpdateDto.Id && it.Id != taskUpdate.Id, ct);

            if (existing is not null)
            {
                Logger.LogError(
                    "{EntityUpdate} (Id: {Id}, SyncId: {SyncId}) conflict -- Client UUID: {ClientUuid}, Server UUID: {ServerUuid}",
                    taskUpdate.GetType().Name, taskUpdate.Id, taskUpdateDto.Id, taskUpdate.Uuid, existing.Uuid);
                return;
            }

            taskUpdate.SyncId = taskUpdateDto.Id;
            taskUpdate.SyncStatus = DataSyncStatus.Synchronized;

            // Activities are synced only for ImmsEntityUpdate rows whose server entry lists at
            // least one activity.
            if (taskUpdate is ImmsEntityUpdate immsEntityUpdate && taskUpdateDto.Activities is not null &&
                taskUpdateDto.Activities.Any())
            {
                await SynchronizeActivitiesAsync(dc, taskUpdateDto, immsEntityUpdate, ct);
            }
        }
    }
    
    public override async Task Rollback(DataContext dc, bool discarding = false, CancellationToken ct = default)
    {   
        // The base rollback runs first. If GetPmTaskId then throws, the rollback has already
        // happened but no event is posted.
        await base.Rollback(dc, discarding, ct);
        await EventBus.Post(new UpdatesCreatedEvent(
            new UpdateActionData(GetPmTaskId(), UpdateActionType.Edit, UpdateActionObject.PmTask, UpdateActionKind.Local)));
    }
}
