using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using static LordaLin.Imms.Models.BaseUpdateListModel;
using WTUpdate = LordaLin.Imms.Data.Entities.WTUpdate;
using UpdateModel = LordaLin.Imms.Models.BaseUpdateListModel.UpdateModel;

namespace LordaLin.Imms.Data.Extensions;

using UpdateModel = LordaLin.Imms.Models.BaseUpdateListModel.UpdateModel;

/// <summary>
/// Provides extension methods for querying and updating WorkTicketUpdate entities within the application.
/// </summary>
public static class WTUpdateExtensions
{
    /// <summary>
    /// Includes all update data blocks related to the selected update.
    /// </summary>
    /// <param name="query">The query to filter with.</param>
    /// <param name="workTicketId">The id of the work ticket to filter by</param>
    /// <returns>An <see cref="IQueryable{WTUpdate}"/> that includes related updates.</returns>
    public static IQueryable<WTUpdate> GetUpdates(this IQueryable<WTUpdate> query, long workTicketId)
    {
        // A single id is wrapped in a set so both overloads share one filter and include path.
        return query.GetUpdates(new HashSet<long> { workTicketId });
    }

    /// <summary>
    /// Includes all update blocks related to the selected updates.
    /// </summary>
    /// <param name="query">The query to filter with.</param>
    /// <param name="workTicketIds">The ids of work tickets to filter by</param>
    /// <returns>An <see cref="IQueryable{WTUpdate}"/> that includes the filter options and related updates.</returns>
    public static IQueryable<WTUpdate> GetUpdates(this IQueryable<WTUpdate> query, ISet<long> workTicketIds)
    {
        // Filtering runs after the includes, and newest updates come first by Created.
        return query.Include(it => it.Wt)
            .Include(it => it.CreatedBy)
            .Include(it => it.StateUpdate)
            .ThenInclude(it => it.Transition)
            .ThenInclude(it => it.Target)
            .Include(it => it.Files)
            .ThenInclude(it => it.MetaData)
            .GetUpdatesWhere(workTicketIds)
            .OrderByDescending(it => it.Created);
    }

    /// <summary>
    /// Filters the work ticket updates by the given work ticket identifier.
    /// </summary>
    /// <param name="query">The query to filter.</param>
    /// <param name="workTicketId">The task identifier to filter by.</param>
    /// <returns>An <see cref="IQueryable{WTUpdate}"/> that includes the filter options.</returns>
    public static IQueryable<WTUpdate> GetUpdatesWhere(this IQueryable<WTUpdate> query, long workTicketId)
    {
        return query.GetUpdatesWhere(new HashSet<long> { workTicketId });
    }

    /// <summary>
    /// Filters the updates by the given work ticket identifiers.
    /// </summary>
    /// <param name="query">The query to filter.</param>
    /// <param name="workTicketIds">The work ticket identifiers to filter by.</param>
    /// <returns>An <see cref="IQueryable{WTUpdate}"/> that includes the filter options.</returns>
    public static IQueryable<WTUpdate> GetUpdatesWhere(this IQueryable<WTUpdate> query, ISet<long> workTicketIds)
    {
        // Updates whose state change was undone are excluded, and an update is kept only if it
        // carries a target state, at least one file or non-empty text. Whitespace-only text still
        // counts as text.
        return query.Where(it => workTicketIds.Contains(it.Wt.Id) &&
            (it.StateUpdate == null || it.StateUpdate.UndoneRecord == null) &&
            (it.StateUpdate.Transition.Target != null ||
            it.Files.Any() ||
            (it.Description != null && it.Description != string.Empty)));
    }

    /// <summary>
    /// Filters the updates by the given task ids and creates a list from files to display.
    /// </summary>
    /// <param name="query">The query to filter.</param>
    /// <param name="workTicketIds">The tasks id to filter by.</param>
    /// <returns>An <see cref="IQueryable{WTUpdate}"/> that includes the filter options.</returns>
    public static IQueryable<WTUpdate> GetUpdatesWithAttachmentsWhere(this IQueryable<WTUpdate> query, ISet<long> workTicketIds)
    {
        // This builds on the shared filter, so attachment lists hide the same undone updates as
        // the full update list.
        return query.GetUpdatesWhere(workTicketIds)
        .Where(it => it.Files.Any());
    }

    /// <summary>
    /// Converts a WTUpdate entity to an UpdateModel using the specified file manager.
    /// </summary>
    /// <param name="update">The update entity.</param>
    /// <param name="fileManager">The file manager.</param>
    /// <returns>An UpdateModel.</returns>
    public static UpdateModel ToUpdateModel(this WTUpdate update, IFileManager fileManager)
    {
        return update.ToUpdateModel(fileManager, null);
    }

    /// <summary>
    /// Converts a WTUpdate entity to an UpdateModel using the specified file manager.
    /// </summary>
    /// <param name="update">The update entity.</param>
    /// <param name="fileManager">The file manager.</param>
    /// <param name="creationType">The type used to create the update in the first place or null if it is unknown.</param>
    /// <returns>An UpdateModel.</returns>
    public static UpdateModel ToUpdateModel(this WTUpdate update, IFileManager fileManager, Type? creationType)
    {
        // Only fileManager is checked; update and its Wt navigation must already be loaded, or
        // reading Wt.Id throws.
        ArgumentNullException.ThrowIfNull(fileManager);

        // Status and colour fall back to null and 0 when there is no state change; a missing
        // Created time becomes the current local time, and a missing creator shows the Unknown
        // resource text.
        return new UpdateModel()
        {
            CreationType = creationType,
            UpdateEntityType = UpdateEntityType.WorkTicket,
            UpdateEntityId = update.Wt.Id,
            UpdateId = update.Id,
            UpdateSyncId = update.SyncId,
            UpdateEntityName = update.Wt.Number,
            Status = update.StateUpdate?.Transition?.Target?.Name,
            StatusColor = update.StateUpdate?.Transition?.Target?.Color ?? 0,
            Description = update.Description,
            Created = update.Created ?? DateTime.Now,
            CreatedBy = update.CreatedBy?.FullName ?? AppResources.Unknown,
            AttachmentModels = [.. update.Files
                .Where(updateFile => updateFile.MetaData != null)
                .Select(updateFile => updateFile.ToAttachmentModel(fileManager, UpdateEntityType.WorkTicket, update.Wt.SyncId, update.SyncId))]
        };
    }
}
