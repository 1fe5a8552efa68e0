/*
 * Base class for server actions that send a DeviceTask change and then apply the server's reply to
 * the local database. After a response arrives, UpdateLocallySavedChanges copies the server's
 * timestamps onto the stored task, syncs device custom field values, and syncs the submitted work
 * form data. ProcessResultUpdateAsync links one locally created task update to the server's copy
 * through its SyncId. Rollback posts local update events after the base rollback. Every step reads
 * the action and its entity updates from the shared Snapshot.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

namespace LordaLin.Imms.Actions;

public abstract class DeviceTaskUpdateServerAction<TServerAction, TSnapshot>(
    IFileManager fileManager,
    IEventBus eventBus,
    IHasUserSession hasUserSession,
    INetworkStatusMonitor networkStatusMonitor
) : EntityUpdateServerAction<TSnapshot>(fileManager, eventBus, hasUserSession, networkStatusMonitor)
    where TServerAction : EntityEditAction<DeviceTask_DTO>
    where TSnapshot : DeviceTaskUpdateSnapshot<TServerAction>
{
    /// <summary>
    /// Exactly one Add (a create's), Edit or Delete update for a DeviceTask must be in the
    /// snapshot; Single throws if there are none or several.
    /// </summary>
    protected long GetDeviceTaskId() => Snapshot.Updates.Where(it => it.UpdateType
        is EntityUpdateType.Add or EntityUpdateType.Update or EntityUpdateType.Remove
        && it.EntityType == typeof(DeviceTask))
        .Select(it => it.EntityId)
        .Single();

    protected Task<DeviceTask?> LoadDeviceTaskAsync(DataContext dc, CancellationToken ct)
    {
        // GetDeviceTaskId throws unless the snapshot holds exactly one matching DeviceTask update,
        // so loading cannot silently pick a wrong id.
        var id = GetDeviceTaskId();
        // FormData and FormImage.File are loaded together with the task, so those navigations are
        // filled in on the returned entity; the result is null when no row has this id.
        return dc.Set<DeviceTask>()
            .Include(it => it.FormData)
            .Include(it => it.FormImage.File)
            .FirstOrDefaultAsync(it => it.Id == id, ct);
    }

    /// <summary>
    /// Matches only on the client-side Uuid and returns null when no row has it.
    /// </summary>
    static Task<TaskUpdate?> LoadTaskUpdateAsync(DbContext dc, string uuid, CancellationToken ct) =>
        dc.Set<TaskUpdate>().FirstOrDefaultAsync(it => it.Uuid == uuid, ct);

    protected virtual async Task UpdateLocallySavedChanges(DataContext dc,
        HttpResult<MobileListResult<DeviceTask_DTO>> result,
        CancellationToken ct)
    {
        // Prefers the DTO whose Uuid matches the action's entity; otherwise Single takes the one
        // returned item. For example, one item with another Uuid is used, but zero or two
        // unmatched items throw.
        var entityDto = result.Content.Data.FirstOrDefault(it
            =>
            it.Uuid == Snapshot.Action.Entity.Uuid)
            ?? result.Content.Data.Single();

        var entity = await LoadDeviceTaskAsync(dc, ct);

        // If the task no longer exists locally, nothing is synced: no timestamps, custom fields or
        // form data.
        if (entity is null)
        {
            return;
        }

        entity.Updated = entityDto.Updated;
        entity.LastModified = entityDto.LastModified;

        // Takes custom field values from the Device of every returned DTO, not only the matched
        // one; a DTO without a Device adds nothing.
        await SynchronizeCustomFieldsAsync(dc, result.Content.Data.SelectMany(it => it.Device?.CustomFieldValues ?? []).ToList(), ct);

        // Null when the action is not a form submission, and that null is passed on unchanged.
        var formData = await LoadWorkFormDataAsync(dc, ct);

        await SynchronizeWorkFormData(dc, formData, entityDto.FormData, ct);
    }

    protected async Task ProcessResultUpdateAsync(
        DataContext dc,
        HttpResult<MobileListResult<DeviceTask_DTO>> result,
        string uuid,
        CancellationToken ct)
    {
        var entityDto = result.Content.Data.FirstOrDefault(it =>
            it.Uuid == Snapshot.Action.Entity.Uuid)
            ?? result.Content.Data.Single();

        var taskUpdate = await LoadTaskUpdateAsync(dc, uuid, ct);

        // The null-conditionals make a missing Sr or AllUpdates give null, and then the method
        // changes nothing.
        var taskUpdateDto = entityDto.Sr?.AllUpdates?.FirstOrDefault(it => it.Uuid == uuid);

        if (taskUpdate != null && taskUpdateDto != null)
        {
            // Searches for another local EntityUpdate that already holds the server id as its
            // SyncId. Excluding this update's own Id keeps it from matching itself.
            var entityWithSyncId = await dc.Set<EntityUpdate>()
                .FirstOrDefaultAsync(it => it.SyncId == taskUpdateDto.Id && it.Id != taskUpdate.Id, ct);

            // On such a conflict the update keeps its old SyncId and status, and its activities
            // are not synced.
            if (entityWithSyncId != null)
            {
                Logger.LogError(
                    "{EntityUpdate} (Id: {Id}, SyncId: {SyncId}) conflict -- Client UUID: {ClientUuid}, Server UUID: {ServerUuid}",
                    taskUpdate.GetType().Name,
                    taskUpdate.Id,
                    taskUpdateDto.Id,
                    taskUpdate.Uuid,
                    entityWithSyncId.Uuid
                );
                return;
            }

            taskUpdate.SyncId = taskUpdateDto.Id;
            taskUpdate.SyncStatus = DataSyncStatus.Synchronized;

            // Activities are synced only for an ImmsEntityUpdate, and only when the server sent at
            // least one.
            if (taskUpdate is ImmsEntityUpdate iu
                && taskUpdateDto.Activities != null
                && taskUpdateDto.Activities.Any())
            {
                await SynchronizeActivitiesAsync(dc, taskUpdateDto, iu, ct);
            }
        }
    }

    /// <summary>
    /// Each override maps one custom field value kind to its DeviceAttribute entity type for the
    /// shared SyncId lookup.
    /// </summary>
    protected override Task<Dictionary<string, long>> GetChoiceSyncIdsAsync(DbContext dc, IEnumerable<string> uuids, CancellationToken ct) => GetCustomFieldValueSyncIdsAsync<DeviceAttributeChoice>(dc, uuids, ct);
    protected override Task<Dictionary<string, long>> GetDatetimeSyncIdsAsync(DbContext dc, IEnumerable<string> uuids, CancellationToken ct) => GetCustomFieldValueSyncIdsAsync<DeviceAttributeDatetime>(dc, uuids, ct);
    protected override Task<Dictionary<string, long>> GetDoubleSyncIdsAsync(DbContext dc, IEnumerable<string> uuids, CancellationToken ct) => GetCustomFieldValueSyncIdsAsync<DeviceAttributeDouble>(dc, uuids, ct);
    protected override Task<Dictionary<string, long>> GetLongSyncIdsAsync(DbContext dc, IEnumerable<string> uuids, CancellationToken ct) => GetCustomFieldValueSyncIdsAsync<DeviceAttributeLong>(dc, uuids, ct);
    protected override Task<Dictionary<string, long>> GetStringSyncIdsAsync(DbContext dc, IEnumerable<string> uuids, CancellationToken ct) => GetCustomFieldValueSyncIdsAsync<DeviceAttributeString>(dc, uuids, ct);

    public override async Task Rollback(DataContext dc, bool discarding = false, CancellationToken ct = default)
    {
        // The base rollback runs before any event is posted.
        await base.Rollback(dc, discarding, ct);

        // Rolling back a create reports the device as edited and the new task as deleted.
        if (Snapshot is CreateDeviceTaskSnapshot cdts)
        {
            await EventBus.Post(
                new UpdatesCreatedEvent([
                    new(cdts.DeviceId, UpdateActionType.Edit, UpdateActionObject.Device, UpdateActionKind.Local),
                    new(GetDeviceTaskId(), UpdateActionType.Delete, UpdateActionObject.DeviceTask, UpdateActionKind.Local)
                    ])
                );
        }
        else
        {
            // Any other action reports only the task as edited.
            await EventBus.Post(
                new UpdatesCreatedEvent([
                    new(GetDeviceTaskId(), UpdateActionType.Edit, UpdateActionObject.DeviceTask, UpdateActionKind.Local)
                    ])
                );
        }
    }

    async Task<WorkFormData?> LoadWorkFormDataAsync(DbContext dc, CancellationToken ct)
    {
        // Looks up the local form data by the Uuid on the action's FormData. The PDF case also
        // loads its File. Other action types yield null.
        return Snapshot.Action switch
        {
            DeviceTaskSubmitNativeForm n => await dc.Set<WorkFormNativeData>().FirstOrDefaultAsync(it => it.Uuid == n.FormData.Uuid, ct),
            DeviceTaskSubmitPDFForm p => await dc.Set<WorkFormPDFData>().Include(it => it.File).FirstOrDefaultAsync(it => it.Uuid == p.FormData.Uuid, ct),
            _ => null
        };
    }
}
