/*
 * Handles the server side of case (SR) update actions once the server has answered: it matches the
 * returned entity update and case data to local rows, copies server IDs and values back, and marks
 * them synchronized. ProcessCaseResultAsync drives one transaction. It clears tracked entities,
 * runs ProcessResultUpdateAsync for the update and its related data, then runs
 * ProcessResultEntityAsync for the case's devices, symptoms and assignees, and saves. Given a
 * failed request's HttpStatusCodeException, TrySplitCaseUpdateAsync hands callbacks to a split
 * helper, and the cloned parts it sends go back through the same result path.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Actions.Helpers;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using SRUpdate = LordaLin.Imms.Client.SRUpdate;

namespace LordaLin.Imms.Actions;

/// <summary>
/// TSnapshot carries the queued action and the local entity IDs that the loading and rollback steps
/// read.
/// </summary>
public abstract class CaseUpdateServerAction<TServerAction, TSnapshot>(IFileManager fileManager, IEventBus eventBus,
    IHasUserSession hasUserSession, INetworkStatusMonitor networkStatusMonitor)
    : EntityUpdateServerAction<TSnapshot>(fileManager, eventBus, hasUserSession, networkStatusMonitor)
    where TServerAction : EntityUpdateAction<SR_MDTO, SRAttributeString_DTO, SRAttributeLong_DTO, SRAttributeDouble_DTO,
        SRAttributeChoice_DTO, SRAttributeDatetime_DTO, SRAttributeFile_DTO, SRUpdate_MDTO>
    where TSnapshot : CaseUpdateSnapshot<TServerAction>
{
    protected Task<SR?> LoadEntityAsync(DataContext dc, CancellationToken ct)
    {
        // The case's local ID comes from the snapshot, so this returns null when that case no
        // longer exists locally.
        var caseId = Snapshot.GetEntityId(typeof(SR));
        return dc.Set<SR>()
            .GetDetailsForUpdate()
            .FirstOrDefaultAsync(it => it.Id == caseId, ct);
    }

    /// <summary>
    /// Picks the server's entity update for the local one in this order. With sentUpdateUuid "x",
    /// it takes the DTO whose Uuid is "x". With exactly one DTO, it takes that DTO and adopts its
    /// UUID. With three DTOs and no sent UUID, it matches the local update's own Uuid.
    /// </summary>
    protected virtual async Task ProcessResultUpdateAsync(DataContext dc, HttpResult<MobileListResult<SR_MDTO>> result,
        bool errorOnNull, CancellationToken ct, string? sentUpdateUuid = null)
    {
        // Load the EntityUpdate.
        var update = await LoadEntityUpdateAsync(dc, ct);
        // Nothing to synchronize when the snapshot's entity update is gone locally.
        if (update == null) return;

        // Load all the updates which any client has requested.
        var updateDtos = result.Content.Data.SelectMany(it => it.AllUpdates).ToImmutableList();

        // Select the correct update.
        ImmsEntityUpdate_DTO? updateDto;
        if (!string.IsNullOrWhiteSpace(sentUpdateUuid))
        {
            // Select the entity-update by its Client-provided UUID.
            updateDto = updateDtos.Single(it => it.Uuid == sentUpdateUuid);
        }
        else if (updateDtos.Count == 1)
        {
            // Select the single, unique entity-update (There can only be one if changes were submitted).
            updateDto = updateDtos.First();
            // ... and update it's local UUID (This is the only update request with single update we're sending).
            update.Uuid = updateDto.Uuid;
        }
        else
        {
            // Select the entity-update by its provided UUID.
            updateDto = errorOnNull
                ? updateDtos.Single(it => it.Uuid == update.Uuid)
                : updateDtos.SingleOrDefault(it => it.Uuid == update.Uuid);
        }

        if (!errorOnNull && updateDto == null) return;

        // Check if a conflicting update exists.
        var conflict = await dc.Set<EntityUpdate>()
            .FirstOrDefaultAsync(it => it.SyncId == updateDto!.Id
                                       && it.Id != update.Id,
                ct);
        if (conflict != null)
        {
            Logger.LogError("{EntityUpdate} (Id: {Id}, SyncId: {SyncId}) conflict -- Client UUID: {ClientUuid}, Server UUID: {ServerUuid}",
                update.GetType().Name, update.Id, updateDto!.Id, update.Uuid, conflict.Uuid);
            return;
        }

        // The server's copy wins: its ID, timestamps, description and changes overwrite the local
        // values.
        update.SyncId = updateDto!.Id;
        update.SyncStatus = DataSyncStatus.Synchronized;
        update.Created = updateDto.Created;
        update.EffectiveTime = updateDto.EffectiveTime;
        update.Description = updateDto.Description;
        update.Changes = updateDto.Changes;

        if (update is ImmsEntityUpdate immsEntityUpdate)
        {
            // Resource usage and activities are synchronized only for ImmsEntityUpdate rows, and
            // only when the server sent non-empty lists.
            if ((updateDto.MaterialUsages is { Count: not 0 } || updateDto.MiscellaneousUsages is { Count: not 0 })) await SynchronizeResourceUsageAsync(dc, updateDto, immsEntityUpdate, ct);
            if ((updateDto.Activities is { Count: not 0 })) await SynchronizeActivitiesAsync(dc, updateDto, immsEntityUpdate, ct);
        }

        // Custom field values are gathered from every returned case, and a null list counts as
        // empty.
        await SynchronizeCustomFieldsAsync(dc, result.Content.Data.SelectMany(it => it.CustomFieldValues ?? []).ToList(), ct);
        await SynchronizeUpdateFilesAsync(dc, updateDto.Files ?? [], ct);
        await SynchronizeFileMetadataAsync(dc, updateDto.Files, ct);
        await SynchronizeStateUpdateAsync(dc, updateDto.StateUpdate, ct);
    }

    /// <summary>
    /// Links local child rows to server rows by matching each row's referenced device, symptom or
    /// user SyncId against the DTO's reference ID. Unmatched rows keep their local state.
    /// </summary>
    protected async Task ProcessResultEntityAsync(DataContext dc, SR @case, SR_MDTO caseMdto, CancellationToken ct)
    {
        @case.Updated = caseMdto.Updated;
        @case.LastModified = caseMdto.LastModified;

        foreach (var deviceIssue in @case.Devices)
        {
            var deviceIssueDto = caseMdto.Devices.FirstOrDefault(dto => dto.Device.Id == deviceIssue.Device.SyncId);
            if (deviceIssueDto == null) continue;

            // A no-tracking read, used only to detect a different local device issue that already
            // holds this server ID.
            var conflict = await dc.Set<DeviceIssue>()
                .AsNoTracking()
                .FirstOrDefaultAsync(it => it.SyncId == deviceIssueDto.Id
                                           && it.Id != deviceIssue.Id,
                    ct);
            if (conflict != null)
            {
                Logger.LogError("{DeviceIssue} (Id: {Id}, SyncId: {SyncId}) conflict -- Client UUID: {ClientUuid}, Server UUID: {ServerUuid}",
                    deviceIssue.GetType().Name, deviceIssue.Id, deviceIssueDto.Id, deviceIssue.Uuid, conflict.Uuid);
                continue;
            }

            deviceIssue.SyncId = deviceIssueDto.Id;
            deviceIssue.SyncStatus = DataSyncStatus.Synchronized;

            // Symptoms nested under a device are matched only within that device's DTO.
            deviceIssue.Symptoms.ForAll(srSymptom =>
            {
                var srSymptomDto = deviceIssueDto.Symptoms.FirstOrDefault(dto =>
                    dto.Symptom.Id == srSymptom.Symptom.SyncId);
                if (srSymptomDto == null) return;

                srSymptom.SyncId = srSymptomDto.Id;
                srSymptom.SyncStatus = DataSyncStatus.Synchronized;
                srSymptom.Uuid = srSymptomDto.Uuid;
            });
        }

        // Case-level symptoms are synchronized only when the case has no devices, because
        // otherwise they are handled per device above.
        if (@case.Devices.Any() != true)
        {
            @case.Symptoms.ForAll(srSymptom =>
            {
                var srSymptomDto = caseMdto.Symptoms.FirstOrDefault(dto =>
                    dto.Symptom.Id == srSymptom.Symptom.SyncId);
                if (srSymptomDto == null) return;

                srSymptom.SyncId = srSymptomDto.Id;
                srSymptom.SyncStatus = DataSyncStatus.Synchronized;
                srSymptom.Uuid = srSymptomDto.Uuid;
            });
        }

        @case.Assigned.ForAll(srAssignee =>
        {
            var srAssigneeDto = caseMdto.Assigned.FirstOrDefault(dto =>
                dto.User.Id == srAssignee.User.SyncId);
            if (srAssigneeDto == null) return;

            srAssignee.SyncId = srAssigneeDto.Id;
            srAssignee.SyncStatus = DataSyncStatus.Synchronized;
        });
    }

    protected async Task ProcessCaseResultAsync(DataContext dc, HttpResult<MobileListResult<SR_MDTO>> result,
        CancellationToken ct, string? sentUpdateUuid = null)
    {
        // Transaction Scope
        await using var tx = await dc.BeginTransactionAsync(ct);

        // Clearing tracked entities makes the loads below read current database rows rather than
        // stale instances.
        dc.ChangeTracker.Clear();

        // errorOnNull is true here, so a result without a matching entity update throws and the
        // transaction is not committed.
        await ProcessResultUpdateAsync(dc, result, true, ct, sentUpdateUuid);

        var @case = await LoadEntityAsync(dc, ct);
        if (@case != null)
        {
            // Single requires the result to hold exactly one case.
            var mdto = result.Content.Data.Single();
            await ProcessResultEntityAsync(dc, @case, mdto, ct);
        }

        // Everything changed by both steps is saved and committed together.
        await dc.SaveChangesAsync(ct);
        await tx.CommitAsync(ct);
    }

    /// <summary>
    /// Returns the split helper's result. The context passes the case-specific clone, template,
    /// strip, reset and send callbacks.
    /// </summary>
    protected Task<bool> TrySplitCaseUpdateAsync(
        DataContext dc, ImmsClient client, HttpStatusCodeException exception, CancellationToken ct)
    {
        return EntityUpdateSplitHelper.TrySplitAsync<SRUpdate>(
            new EntityUpdateSplitContext<SRUpdate>(
                dc,
                Logger,
                "SR",
                GetTemplateAction!,
                Clone,
                action => action?.EntityUpdate,
                GetSnapshotEntityUpdate!,
                StripSnapshotAction!,
                ResetActionIdentifiers,
                (action, token) => SendPartialUpdateAsync(dc, client, action, token),
                true),
            exception,
            ct);
    }

    private async Task SendPartialUpdateAsync(DataContext dc, ImmsClient client, SRUpdate action, CancellationToken ct)
    {
        var result = await client.SR.Update(action.Entity.Id, action, ct);
        // Passing the part's own UUID makes the selection pick that part's update among the
        // returned ones.
        await ProcessCaseResultAsync(dc, result, ct, action.EntityUpdate?.Uuid);
    }

    /// <summary>
    /// Deep copy by JSON round-trip. Null properties are omitted when written, so in the copy they
    /// keep whatever value the type initializes them to.
    /// </summary>
    private static SRUpdate? Clone(SRUpdate? action)
    {
        return action is null
            ? null
            : JsonSerializer.Deserialize<SRUpdate>(
                JsonSerializer.Serialize(action, CaseCloneSerializerOptions.Value),
                CaseCloneSerializerOptions.Value);
    }

    /// <summary>
    /// A stored update template takes precedence over the queued action; null when neither is an
    /// SRUpdate.
    /// </summary>
    private SRUpdate? GetTemplateAction()
    {
        return Snapshot.UpdateTemplate ??
               Snapshot.Action as SRUpdate ??
               null;
    }

    /// <summary>
    /// Both SRUpdate and SRTransit actions carry an entity update; any other action yields null.
    /// </summary>
    private ImmsEntityUpdate_DTO? GetSnapshotEntityUpdate()
    {
        return Snapshot.Action switch
        {
            SRUpdate action => action.EntityUpdate,
            SRTransit transit => transit.EntityUpdate,
            _ => null
        };
    }

    private static void ResetActionIdentifiers(SRUpdate? action)
    {
        if (action == null) return;
        // Each split part gets a fresh ActionId, so the parts are distinct actions.
        action.ActionId = Guid.NewGuid().ToString();
    }

    private void StripSnapshotAction()
    {
        // Removes activities and resource usage from the entity update of the snapshot's own
        // action; other action types are left as they are.
        if (Snapshot.Action is SRUpdate update) 
        {
            EntityUpdateSplitHelper.StripActivities(update.EntityUpdate);
            EntityUpdateSplitHelper.StripResourceUsage(update.EntityUpdate);
        } 
        else if (Snapshot.Action is SRTransit transit)
        {
            EntityUpdateSplitHelper.StripActivities(transit.EntityUpdate);
            EntityUpdateSplitHelper.StripResourceUsage(transit.EntityUpdate);
        }
    }

    /// <summary>
    /// Each custom-field sync-ID lookup is routed to the SR attribute entity of the matching value
    /// type.
    /// </summary>
    protected override Task<Dictionary<string, long>> GetChoiceSyncIdsAsync(DbContext dc, IEnumerable<string> uuids,
        CancellationToken ct)
    => GetCustomFieldValueSyncIdsAsync<SRAttributeChoice>(dc, uuids, ct);

    protected override Task<Dictionary<string, long>> GetDatetimeSyncIdsAsync(DbContext dc, IEnumerable<string> uuids,
        CancellationToken ct)
    => GetCustomFieldValueSyncIdsAsync<SRAttributeDatetime>(dc, uuids, ct);

    protected override Task<Dictionary<string, long>> GetDoubleSyncIdsAsync(DbContext dc, IEnumerable<string> uuids,
        CancellationToken ct)
    => GetCustomFieldValueSyncIdsAsync<SRAttributeDouble>(dc, uuids, ct);

    protected override Task<Dictionary<string, long>> GetLongSyncIdsAsync(DbContext dc, IEnumerable<string> uuids,
        CancellationToken ct)
    => GetCustomFieldValueSyncIdsAsync<SRAttributeLong>(dc, uuids, ct);

    protected override Task<Dictionary<string, long>> GetStringSyncIdsAsync(DbContext dc, IEnumerable<string> uuids,
        CancellationToken ct)
    => GetCustomFieldValueSyncIdsAsync<SRAttributeString>(dc, uuids, ct);

    public override async Task Rollback(DataContext dc, bool discarding = false, CancellationToken ct = default)
    {
        await base.Rollback(dc, discarding, ct);

        // For an SRUpdate snapshot, listeners get a local edit for the case's ID; otherwise they
        // get a local delete with ID 0.
        if (Snapshot is CaseUpdateSnapshot<SRUpdate> caseUpdateSnapshot)
        {
            var autoId = caseUpdateSnapshot.GetEntityId(typeof(SR));
            var updateMessage = new UpdateActionData(autoId, UpdateActionType.Edit, UpdateActionObject.Case,
                UpdateActionKind.Local);
            await EventBus.Post(new UpdatesCreatedEvent(updateMessage));
        }
        else
        {
            var updateMessage = new UpdateActionData(0, UpdateActionType.Delete, UpdateActionObject.Case,
                UpdateActionKind.Local);
            await EventBus.Post(new UpdatesCreatedEvent(updateMessage));
        }
    }
}

/// <summary>
/// Marked as handled: ShouldTrackError is false, and the exception message is the text shown to the
/// user.
/// </summary>
internal sealed class DeviceIssueClearNotAllowedException(string userMessage)
    : InvalidOperationException(userMessage), IHandledLocalUpdateFailure
{
    public bool ShouldTrackError => false;

    public string UserMessage => Message;
}

internal static class CaseCloneSerializerOptions
{
    /// <summary>
    /// Shared by Clone for both serializing and deserializing.
    /// </summary>
    internal static readonly JsonSerializerOptions Value = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };
}
