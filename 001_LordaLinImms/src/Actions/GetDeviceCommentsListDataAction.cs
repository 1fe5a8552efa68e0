/*
 * Builds the comment list for one device by loading the current user and the device, then picking
 * the device's updates that carry attachments or a description and mapping them to comment rows
 * plus a flat, sorted attachment list. Execute drives the work, and FilteredDeviceUpdates supplies
 * the base filter that Execute narrows into an id set before a second query loads related data. If
 * the user, the device or its SyncId is missing, an empty model is returned, and elapsed time is
 * logged on every exit.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Linq.Expressions;
using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;
using EntityUpdateType = LordaLin.Imms.Client.EntityUpdateType;

namespace LordaLin.Imms.Actions;

public class GetDeviceCommentsListDataAction : DeviceAction, IDataAction<DeviceCommentsListModel>
{
    #region Constants

    private const string TypeName = nameof(GetDeviceCommentsListDataAction);
    /// <summary>
    /// Updates whose description is exactly this text are dropped by FilteredDeviceUpdates, so they
    /// never show up as comments.
    /// </summary>
    private const string FormFieldsExportedComment = "Form Fields Exported";

    #endregion

    #region Fields

    private readonly ILogger logger = Logging.GetLogger<GetDeviceCommentsListDataAction>();

    #endregion

    #region Properties

    /// <inheritdoc cref="IFileManager" />
    public IFileManager FileManager { get; init; } = null!;

    #endregion

    #region Methods

    /// <inheritdoc />
    public async Task<DeviceCommentsListModel> Execute(DataContext dc,
                                                       CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        // ToUpdateModel needs FileManager when attachments are mapped, so a missing value fails
        // here instead of partway through the mapping.
        if (FileManager == null)
            throw new InvalidOperationException("FileManager == null");

        ct.ThrowIfCancellationRequested();

        var timestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);
        var user = await GetUserAsync(dc, ct);

        if (user == null)
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}",
                TypeName,
                StopwatchUtils.GetElapsedTime(timestamp));
            return new DeviceCommentsListModel();
        }

        var device = await GetDeviceAsync(dc, DeviceId, ct);

        // The SyncId check is needed because the model later reads device.SyncId!.Value.
        if (device == null || device.SyncId == null)
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}",
                TypeName,
                StopwatchUtils.GetElapsedTime(timestamp));
            return new DeviceCommentsListModel();
        }

        var baseQuery = FilteredDeviceUpdates(dc, DeviceId);

        // The union of ids with files and ids with a non-empty description stays a server-side
        // subquery for the Contains below, and it removes duplicates, so an update with both is
        // listed once.
        var matchingIds = baseQuery
           .Where(it => it.Files.Any())
           .Select(it => it.Id)
           .Union(baseQuery
               .Where(it => it.Description != null && it.Description != string.Empty)
               .Select(it => it.Id));

        // This second query loads the creator, the files and the file metadata only for the
        // matching ids, ordered newest first.
        var query = dc.Set<DeviceUpdate>()
                      .Include(it => it.CreatedBy)
                      .Include(it => it.Files)
                     .ThenInclude(it => it.MetaData)
                      .AsNoTracking()
                      .Where(it => matchingIds.Contains(it.Id))
                      .OrderByDescending(it => it.Created);

        var records = await query.ToListAsync(ct);
        // The database filter only rejects null or empty descriptions, so this step also drops
        // updates with no files whose description is whitespace only, such as "  ".
        records.RemoveAll(it => it.Files.Count == 0 && string.IsNullOrWhiteSpace(it.Description));

        foreach (var record in records)
        {
            // The query does not include Device, so each record is given the device that was
            // already loaded.
            record.Device = device;
        }

        var model = new DeviceCommentsListModel
        {
            DeviceSyncId = device.SyncId!.Value,
            CanCreateUpdate = user.CanUpdateDevice(device.GetActiveContractIds()),
        };

        // AttachmentName is the file name when there is exactly one file; with three files it
        // becomes "3 " followed by the Attachments resource text. A missing Created value falls
        // back to the current local time.
        model.CommentsSource
            .Set(records.Select(it => new DeviceCommentsListModel.CommentModel
            {
                CommentId = it.Id,
                CreatedByName = it.CreatedBy?.FullName ?? AppResources.NotAvailable,
                CreationDate = it.Created ?? DateTime.Now,
                CommentText = it.Description,
                AttachmentCount = it.Files.Count,
                AttachmentName = it.Files.Count == 1
                    ? it.Files.First().FileName!
                    : $"{it.Files.Count} {AppResources.Attachments}",
            }));

        // Attachments from all records are flattened into one list, sorted by metadata
        // LastModified with the newest first, and then by file name.
        model.Attachments.AddRange(records
            .Where(it => it.Files.Any())
            .Select(it => it.ToUpdateModel(FileManager))
           .SelectMany(it => it.AttachmentModels)
           .OrderByDescending(it => it.FileMetaData.LastModified)
           .ThenBy(it => it.FileName));

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}",
            TypeName,
            StopwatchUtils.GetElapsedTime(timestamp));

        return model;
    }

    /// <summary>
    /// This keeps the device's non-deleted updates that are not Bulk and not the export comment. A
    /// state update is kept only when its transition has a missing end or leaves the state
    /// unchanged, so a transition from 5 to 5 is kept and one from 5 to 7 is excluded.
    /// </summary>
    private static IQueryable<DeviceUpdate> FilteredDeviceUpdates(DataContext dc,
                                                                  long deviceId)
        => dc.Set<DeviceUpdate>()
             .AsNoTracking()
             .Where(it => it.DeviceId == deviceId
                 && !it.Deleted
                 && (it.Type == null || it.Type != EntityUpdateType.Bulk)
                 && (it.Description == null || it.Description != FormFieldsExportedComment)
                 && (it.StateUpdate == null
                     || (it.StateUpdate.Transition == null
                         || it.StateUpdate.Transition.SourceId == null
                         || it.StateUpdate.Transition.TargetId == null
                         || it.StateUpdate.Transition.TargetId == it.StateUpdate.Transition.SourceId)));
    #endregion
}
