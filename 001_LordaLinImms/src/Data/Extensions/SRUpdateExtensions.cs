using SRUpdate = LordaLin.Imms.Data.Entities.SRUpdate;
using UpdateModel = LordaLin.Imms.Models.BaseUpdateListModel.UpdateModel;
namespace LordaLin.Imms.Data.Extensions;

using UpdateModel = LordaLin.Imms.Models.BaseUpdateListModel.UpdateModel;

/// <summary>
/// Provides useful extensions to the <see cref="SRUpdate"/> entity.
/// </summary>
public static class SRUpdateExtensions
{
    /// <summary>
    /// Gets the updates for a case.
    /// </summary>
    /// <param name="query">The <see cref="SRUpdate"/> query to run against.</param>
    /// <param name="caseId">The local working task id to match <see cref="SRUpdate"/>s against.</param>
    /// <returns>A <see cref="IQueryable"/> of <see cref="SRUpdate"/>s for a working task ordered by <see cref="DataEntity.Created"/> decending.</returns>
    public static IQueryable<SRUpdate> GetUpdates(this IQueryable<SRUpdate> query, long caseId)
    {
        // Every Include must come before GetUpdatesWhere and OrderByDescending so the final query
        // loads StateUpdate (with Transition, Target and Reason), Files with MetaData, Sr, Wt and
        // CreatedBy; ToUpdateModel reads Sr, Target, CreatedBy and MetaData from these loaded
        // entities.
        return query
            .Include(it => it.Sr)
                .Include(it => it.Wt)
                .Include(it => it.CreatedBy)
                .Include(it => it.StateUpdate)
                    .ThenInclude(it => it!.Transition)
                        .ThenInclude(it => it!.Target)
                    .Include(it => it.StateUpdate)
                        .ThenInclude(it => it!.Reason)
                .Include(it => it.Files)!
                    .ThenInclude(it => it.MetaData)
                .GetUpdatesWhere(caseId)
                .OrderByDescending(it => it.Created);
    }

    /// <summary>
    /// Filters <see cref="SRUpdate"/>s to a single working task.
    /// </summary>
    /// <param name="query">The <see cref="SRUpdate"/> query to run against.</param>
    /// <param name="caseId">The local working task id to match <see cref="SRUpdate"/>s against.</param>
    /// <returns>A <see cref="IQueryable"/> of <see cref="SRUpdate"/>s for a working task.</returns>
    public static IQueryable<SRUpdate> GetUpdatesWhere(this IQueryable<SRUpdate> query, long caseId)
        => query.Where(it => it.SrId == caseId && (it.StateUpdate == null || it.StateUpdate.UndoneRecord == null) && ((it.StateUpdate != null && it.StateUpdate.Transition!.Target != null) || it.Files.Any() || (it.Description != null && it.Description != string.Empty)));

    /// <summary>
    /// Gets the updates for a working task that have attachments.
    /// </summary>
    /// <param name="query">The <see cref="SRUpdate"/> query to run against.</param>
    /// <param name="caseId">The local working task id to match <see cref="SRUpdate"/>s against.</param>
    /// <returns>A <see cref="IQueryable"/> of <see cref="SRUpdate"/>s for a working task that have attachments.</returns>
    public static IQueryable<SRUpdate> GetUpdatesWithAttachmentsWhere(this IQueryable<SRUpdate> query, long caseId)
        => query
            .GetUpdatesWhere(caseId)
            .Where(it => it.Files.Any());

    /// <summary>
    /// Filters <see cref="SRUpdate"/>s to multiple working tasks.
    /// </summary>
    /// <param name="query">The <see cref="SRUpdate"/> query to run against.</param>
    /// <param name="caseIds">The local working task ids to match <see cref="SRUpdate"/>s against.</param>
    /// <returns>A <see cref="IQueryable"/> of <see cref="SRUpdate"/>s for working tasks.</returns>
    public static IQueryable<SRUpdate> GetUpdatesWhere(this IQueryable<SRUpdate> query, ISet<long> caseIds)
            => query.Where(it => it.SrId.HasValue && caseIds.Contains(it.SrId!.Value) && (it.StateUpdate == null || it.StateUpdate.UndoneRecord == null) && ((it.StateUpdate != null && it.StateUpdate.Transition!.Target != null) || it.Files.Any() || (it.Description != null && it.Description != string.Empty)));

    /// <summary>
    /// Creates an <see cref="UpdateModel"/> from a supplied <see cref="SRUpdate"/>.
    /// </summary>
    /// <param name="update">The <see cref="SRUpdate"/> to build the <see cref="UpdateModel"/> with.</param>
    /// <param name="fileManager">The <see cref="IFileManager"/> to use when setting up attachments for the model</param>
    /// <returns>A new <see cref="UpdateModel"/> representing the supplied <see cref="SRUpdate"/>.</returns>
    public static UpdateModel ToUpdateModel(this SRUpdate update, IFileManager fileManager)
        => update.ToUpdateModel(fileManager, null);

    /// <summary>
    /// Creates an <see cref="UpdateModel"/> from a supplied <see cref="SRUpdate"/>.
    /// </summary>
    /// <param name="update">The <see cref="SRUpdate"/> to build the <see cref="UpdateModel"/> with.</param>
    /// <param name="fileManager">The <see cref="IFileManager"/> to use when setting up attachments for the model</param>
    /// <param name="creationType">An optional <see cref="Type"/> of creator.</param>
    /// <returns>A new <see cref="UpdateModel"/> representing the supplied <see cref="SRUpdate"/>.</returns>
    public static UpdateModel ToUpdateModel(this SRUpdate update, IFileManager fileManager, Type? creationType)
    {
        // Only fileManager is checked here; update.Sr and update.Files are dereferenced without a
        // null check, so the update must come from a query that loaded them, such as GetUpdates.
        ArgumentNullException.ThrowIfNull(fileManager);

        // A missing Created falls back to the local time of building the model, a missing status
        // colour to 0, and a missing creator to the Unknown resource. Files without MetaData are
        // dropped, so an update with two files where one lacks MetaData gets a single attachment
        // model.
        return new()
        {
            CreationType = creationType,
            UpdateEntityType = UpdateEntityType.Case,
            UpdateEntityId = update.Sr.Id,
            UpdateId = update.Id,
            UpdateSyncId = update.SyncId,
            UpdateEntityName = update.Sr.Number,
            Status = update.StateUpdate?.Transition?.Target?.Name,
            StatusColor = update.StateUpdate?.Transition?.Target?.Color ?? 0,
            Description = update.Description,
            Created = update.Created ?? DateTime.Now,
            CreatedBy = update.CreatedBy?.FullName ?? AppResources.Unknown,
            AttachmentModels = (from updateFile in update.Files where updateFile.MetaData != null select updateFile.ToAttachmentModel(fileManager, UpdateEntityType.Case, update.Sr.SyncId, update.SyncId)).ToList()
        };
    }
}
