/*
 * Reads a device's visible update history and turns each entry into a list-row model. GetUpdates
 * eager-loads the navigation data that ToUpdateModel later dereferences, applies the
 * GetUpdatesWhere filter and sorts the result. ToUpdateModel then reads the device, the transition
 * target, the creator and the file metadata from those loaded entities.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;

namespace LordaLin.Imms.Data.Extensions;

using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;

public static class DeviceUpdateExtensions
{
    /// <summary>
    /// Sorting by Created descending puts the newest update first; the includes cover every
    /// navigation ToUpdateModel touches.
    /// </summary>
    public static IQueryable<DeviceUpdate> GetUpdates(this IQueryable<DeviceUpdate> query, long deviceId)
    {
        return query
            .Include(it => it.Device)
            .Include(it => it.CreatedBy)
            .Include(it => it.StateUpdate).ThenInclude(it => it.Transition).ThenInclude(it => it.Target)
            .Include(it => it.StateUpdate).ThenInclude(it => it.Reason)
            .Include(it => it.Files).ThenInclude(it => it.MetaData)
            .GetUpdatesWhere(deviceId)
            .OrderByDescending(it => it.Created);
    }

    /// <summary>
    /// An update stays only when it belongs to the device, its state change was not undone, any
    /// transition it carries has a target state, and it has at least one file or a non-empty
    /// description. For example, a plain note with no files and an empty description is dropped.
    /// </summary>
    public static IQueryable<DeviceUpdate> GetUpdatesWhere(this IQueryable<DeviceUpdate> query, long deviceId)
    {
        return query
            .Where(it => it.DeviceId == deviceId
                && (it.StateUpdate == null || it.StateUpdate.UndoneRecordId == null)
                && ((it.StateUpdate == null || it.StateUpdate!.TransitionId == null)
                    || (it.StateUpdate.Transition!.TargetId != null))
                && (it.Files != null && it.Files.Any() || (it.Description != null && it.Description != string.Empty))
            );
    }

    /// <summary>
    /// Device must be loaded and non-null, because its Id, name and SyncId are read directly. A
    /// missing Created falls back to the current local time, and a missing target gives StatusColor
    /// 0. Files without metadata are skipped.
    /// </summary>
    public static BaseUpdateListModel.UpdateModel ToUpdateModel(this DeviceUpdate update, IFileManager fileManager)
    {
        if (fileManager == null)
        {
            throw new ArgumentNullException(nameof(fileManager));
        }

        return new BaseUpdateListModel.UpdateModel
        {
            UpdateEntityType = UpdateEntityType.Device,
            UpdateEntityId = update.Device.Id,
            UpdateId = update.Id,
            UpdateSyncId = update.SyncId,
            UpdateEntityName = update.Device.ResolveName,
            Status = update.StateUpdate?.Transition?.Target?.Name,
            StatusColor = update.StateUpdate?.Transition?.Target?.Color ?? 0,
            Description = update.Description,
            Created = update.Created ?? DateTime.Now,
            CreatedBy = update.CreatedBy?.FullName ?? AppResources.Unknown,
            AttachmentModels = update.Files
                .Where(updateFile => updateFile.MetaData != null)
                .Select(updateFile => updateFile.ToAttachmentModel(fileManager, UpdateEntityType.Device, update.Device.SyncId, update.SyncId))
                .ToList(),
        };
    }
}
