/*
 * Handles the client-side part of a device update. It loads the device with its state, last
 * update, last state update, updating user and custom field values. It reconciles the edited
 * custom fields with the saved values and copies them into the outgoing server action. It stamps
 * the device with the updating user and time. It creates a new DeviceUpdate record, tracks it as
 * an addition, and maps it to a DTO whose related objects are reduced to sync-id references,
 * attaching any files from the model.
 */
using Microsoft.EntityFrameworkCore;

using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Utilities;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

using LordaLin.Imms.Actions.Queue;
using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

namespace LordaLin.Imms.Actions;

public abstract class DeviceUpdateLocalAction<TServerAction, TSnapshot> : EntityUpdateLocalAction<TSnapshot>
  where TServerAction : EntityUpdateAction<Device_MDTO, DeviceAttributeString_DTO, DeviceAttributeLong_DTO, DeviceAttributeDouble_DTO, DeviceAttributeChoice_DTO, DeviceAttributeDatetime_DTO, DeviceAttributeFile_DTO, DeviceUpdate_DTO>
  where TSnapshot : DeviceUpdateSnapshot<TServerAction> {
  public string Description { get; init; }
  public Device Device       { get; init; }
  protected DeviceUpdateLocalAction(IHasUserSession hasUserSession, IFileManager fileManager) : base(hasUserSession, fileManager) { }
  protected virtual Task<Device> LoadDeviceAsync(DataContext dc, CancellationToken ct) {
    return dc.Set<Device>()
      .Include(it => it.State)
      .Include(it => it.LastUpdate)
      .Include(it => it.LastStateUpdate)
      .Include(it => it.UpdatedBy)
      .GetCustomFieldValues()
      .FirstAsync(it => it.Id == EntityId, ct);
  }
  protected virtual async Task ProcessCustomFieldsAsync(DataContext dc, Device device, TServerAction action, CancellationToken ct) {
    // When CustomFields is null this is an empty array, so the whole block is skipped and the
    // action is left unchanged.
    var    presentEntities    = CustomFields?.GroupTypeMap.Values.SelectMany(it => it).ToArray() ?? Array.Empty<CustomField>();
    if (presentEntities.Any()) {
      await PreProcessCustomFieldFileDigestsAsync(dc, presentEntities, ct: ct);
      // Saved values are indexed by Uuid; values with a blank Uuid are ignored, and if two values
      // share Uuid "a" only the first one is kept.
      var
        savedValues = device.GetCustomFieldValues()
          .Where(it => !string.IsNullOrWhiteSpace(it.Uuid))
          .GroupBy(it => it.Uuid)
          .Where(it => it.Any())
          .ToDictionary(it => it.Key, it => it.First());

      await UpdateCustomFieldsAsync(dc, savedValues, presentEntities, it => it.ToDeviceAttributeValue(device), ct);

      new DeviceUpdateActionBuilder<TServerAction>(action)
        .AddRange(presentEntities)
        .Build();

      // The action's file values are replaced with what GetNewFileValues derives from the current
      // list and the fields present in this edit.
      action.FileValues = GetNewFileValues<DeviceAttributeFile_DTO>(action.FileValues, presentEntities);
    }
  }

  // ReSharper disable once ParameterHidesMember
  protected static Device_MDTO UpdateLocalEntity(DeviceBase device, DeviceUpdate deviceUpdate, User user, IMapper mapper, DateTime date) {
    // Updated and LastModified get the same timestamp, so both show the moment of this edit.
    device.Updated      = date;
    device.UpdatedBy    = user;
    device.LastModified = date;
    device.LastUpdate   = deviceUpdate;
    mapper.Reset();

    return mapper.Map<Device_MDTO>(device);
  }

  /// <summary>
  /// Perform the steps necessary to complete the update on the client for a <see cref="Device"/>,
  /// including setting up the update, tracking the change, and adding its files.
  /// </summary>
  // ReSharper disable once ParameterHidesMember
  protected async Task<DeviceUpdate_DTO> UpdateLocalEntityUpdateAsync(DataContext dc, Device device, DeviceUpdate deviceUpdate,
    User user, IMapper mapper, DateTime date, DeviceUpdateModel? model, string description = null, CancellationToken ct = default) {
    deviceUpdate.Device        = device;
    // The effective time falls back to the edit time when there is no model or the model has no
    // EffectiveTime.
    deviceUpdate.EffectiveTime = model?.EffectiveTime ?? date;
    deviceUpdate.Uuid          = Guid.NewGuid().ToString();
    deviceUpdate.Created       = date;
    deviceUpdate.CreatedBy     = user;
    deviceUpdate.Description   = description;
    TrackChanges(EntityUpdateType.Add, deviceUpdate);

    mapper.Reset();
    var deviceUpdateDto = mapper.Map<DeviceUpdate_DTO>(deviceUpdate);
    mapper.Reset();
    // The mapped device is replaced by a reference that carries only the sync id; a device that
    // has never been synced is sent with id 0.
    deviceUpdateDto.Device = new Device_DTO { Id = device.SyncId.GetValueOrDefault(), ReferenceOnly = true };
    // The service request reference is replaced only when mapping produced one, and it takes its
    // id from the entity's Sr, or 0 if that has no sync id.
    if (deviceUpdateDto.Sr != null) {
      deviceUpdateDto.Sr = new SR_DTO { Id = deviceUpdate.Sr.SyncId.GetValueOrDefault(), ReferenceOnly = true };
    }

    // Files are attached only when the model supplies a file list.
    if (model?.Files != null) {
      await AddUpdateFilesAsync(dc, mapper, deviceUpdate, deviceUpdateDto, model.Files, ct);
    }

    return deviceUpdateDto;
  }
}
