/*
 * Finishes a device update after the server responds. It finds the device id from the snapshot's
 * single Update entry for a Device. It matches the local update record to the server's copy by
 * Uuid, refuses to sync if another update already holds that sync id, and otherwise copies the
 * server values and marks the record synchronized. It then syncs custom field values for the
 * device and its asset, update files and the state update. It also maps custom field sync-id
 * lookups to the device attribute tables and announces a rollback on the event bus.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Utilities;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

using LordaLin.Imms.Actions.Queue;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

namespace LordaLin.Imms.Actions;

public abstract class DeviceUpdateServerAction<TServerAction, TSnapshot> : EntityUpdateServerAction<TSnapshot> where TServerAction : EntityUpdateAction<Device_MDTO, DeviceAttributeString_DTO, DeviceAttributeLong_DTO, DeviceAttributeDouble_DTO, DeviceAttributeChoice_DTO, DeviceAttributeDatetime_DTO, DeviceAttributeFile_DTO, DeviceUpdate_DTO>
                                                                                                      where TSnapshot : DeviceUpdateSnapshot<TServerAction> {
  protected DeviceUpdateServerAction(IFileManager fileManager, IEventBus eventBus, IHasUserSession hasUserSession,
    INetworkStatusMonitor networkStatusMonitor) : base(fileManager, eventBus, hasUserSession, networkStatusMonitor) { }

  /// <summary>
  /// Single throws unless the snapshot has exactly one Update entry for a Device.
  /// </summary>
  private long GetDeviceId() => Snapshot.Updates
    .Where(it => it.UpdateType == EntityUpdateType.Update && it.EntityType == typeof(Device))
    .Select(it => it.EntityId).Single();

  /// <summary>
  /// Looks the device up by primary key; the result is null when no row has that id.
  /// </summary>
  protected virtual ValueTask<Device?> LoadEntityAsync(DataContext dc, CancellationToken ct) => 
    dc.Set<Device>().FindAsync(new object[] { GetDeviceId() }, ct);

  protected virtual async Task ProcessResultUpdateAsync(DataContext dc, HttpResult<MobileListResult<Device_MDTO>> result, CancellationToken ct) {
    // Nothing is synchronized when the local update record cannot be loaded.
    if (await LoadEntityUpdateAsync(dc, ct) is not { } update) {
      return;
    }

    // Update lists from every returned device are flattened, with null lists skipped, and the
    // first one whose Uuid matches the local update is taken.
    if (result.Content.Data.Where(it => it.AllUpdates != null).SelectMany(it => it.AllUpdates!)
      .FirstOrDefault(it => it.Uuid == update.Uuid) is not { } updateDto) {
      return;
    }

    // Another EntityUpdate row with the same sync id but a different local Id is a conflict; both
    // Uuids are logged and the local update is left unsynced.
    if (await dc.Set<EntityUpdate>().FirstOrDefaultAsync(it => it.SyncId == updateDto.Id && it.Id != update.Id, ct) is { }
      conflict) {
      Logger.LogError("{EntityUpdate} (Id: {Id}, SyncId: {SyncId}) conflict -- Client UUID: {ClientUuid}, Server UUID: {ServerUuid}", update.GetType().Name, update.Id, updateDto.Id, update.Uuid, conflict.Uuid);
      return;
    }

    // Server values overwrite the local Created, EffectiveTime, Description and Changes, so the
    // client ends up with the server's version.
    update.SyncId        = updateDto.Id;
    update.SyncStatus    = DataSyncStatus.Synchronized;
    update.Created       = updateDto.Created;
    update.EffectiveTime = updateDto.EffectiveTime;
    update.Description   = updateDto.Description;
    update.Changes       = updateDto.Changes;

    await SynchronizeCustomFieldsAsync(dc,
      result.Content.Data
        .SelectMany(it => it.CustomFieldValues ?? ArraySegment<EavValue_DTO>.Empty)
        .ToList(), ct);

    // Custom fields of the device's asset are synced in a second pass; a missing asset or a null
    // list adds nothing.
    await SynchronizeCustomFieldsAsync(dc,
      result.Content.Data
        .SelectMany(it => it.Asset?.CustomFieldValues ?? ArraySegment<EavValue_DTO>.Empty)
        .ToList(), ct);

    // A null file list is treated as empty.
    await SynchronizeUpdateFilesAsync(dc, updateDto.Files ?? Enumerable.Empty<UpdateFile_DTO>(), ct);

    await SynchronizeStateUpdateAsync(dc, updateDto.StateUpdate, ct);
  }

  // ReSharper disable once ParameterHidesMember
  protected void ProcessResultEntity(Device device, Device_MDTO deviceMdto) {
    // Nothing is copied if either side is missing; only the Disabled flag is taken from the
    // server.
    if (device == null || deviceMdto == null) {
      return;
    }

    // Don't RoundTripTo because Device is Device_MDTO

    device.Disabled = deviceMdto.Disabled;
  }

  // @formatter:off

  protected override Task<Dictionary<string, long>> GetChoiceSyncIdsAsync (DbContext dc, IEnumerable<string> uuids, CancellationToken ct) => GetCustomFieldValueSyncIdsAsync<DeviceAttributeChoice> (dc, uuids, ct);
  /// <summary>
  /// Each value type uses the shared sync-id lookup with its matching device attribute entity.
  /// </summary>
  protected override Task<Dictionary<string, long>> GetDatetimeSyncIdsAsync(DbContext dc, IEnumerable<string> uuids, CancellationToken ct) => GetCustomFieldValueSyncIdsAsync<DeviceAttributeDatetime>(dc, uuids, ct);
  protected override Task<Dictionary<string, long>> GetDoubleSyncIdsAsync  (DbContext dc, IEnumerable<string> uuids, CancellationToken ct) => GetCustomFieldValueSyncIdsAsync<DeviceAttributeDouble>  (dc, uuids, ct);
  protected override Task<Dictionary<string, long>> GetLongSyncIdsAsync    (DbContext dc, IEnumerable<string> uuids, CancellationToken ct) => GetCustomFieldValueSyncIdsAsync<DeviceAttributeLong>    (dc, uuids, ct);
  protected override Task<Dictionary<string, long>> GetStringSyncIdsAsync  (DbContext dc, IEnumerable<string> uuids, CancellationToken ct) => GetCustomFieldValueSyncIdsAsync<DeviceAttributeString>  (dc, uuids, ct);

  // @formatter:on

  public override async Task Rollback(DataContext dc, bool discarding = false, CancellationToken ct = default(CancellationToken)) {
    await base.Rollback(dc, discarding, ct);
    // After the base rollback, a local edit event for the device is posted; GetDeviceId throws
    // here too if the snapshot does not have exactly one device Update entry.
    await EventBus.Post(new UpdatesCreatedEvent([new UpdateActionData(GetDeviceId(), UpdateActionType.Edit, UpdateActionObject.Device, UpdateActionKind.Local)]));
  }
}
