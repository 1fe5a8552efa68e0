/*
 * Finds devices whose whole-number attributes match the search text through a full-text table and
 * turns each hit into a search result. The query must parse as a long before any database work
 * starts. Matching full-text rows are joined to their attribute rows, and each hit gets its rank
 * plus a highlighted snippet and a plain snippet. The hits and a factory for result models are
 * then passed to BuildDeviceAttributeModelsAsync, and any failure there yields an empty set. A
 * static helper loads compact records for enabled, non-reference devices by id.
 */
using System.Collections.Immutable;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Models.Search;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Diagnostics;

namespace LordaLin.Imms.Actions.Search;
public partial class GetMatchingDevicesAction : SearchAction, IDataAction<ICollection<DeviceSearchListModel>>
{
    private async Task<ISet<DeviceSearchListModel>> GetLongAttributeMatchesAsync(DbContext dc, CancellationToken ct)
    {
        // This check sits outside the try block, so a cancellation seen here reaches the caller
        // instead of becoming an empty result.
        ct.ThrowIfCancellationRequested();
        // Only whole-number queries can match long attributes; anything that does not parse as a
        // long returns an empty set without touching the database.
        if (!long.TryParse(SearchQuery, out _))
            return ImmutableHashSet<DeviceSearchListModel>.Empty;

        try
        {
            // The full-text RowId is joined to the attribute Id. Rows without a DeviceId or
            // AttributeId are dropped, so the null-forgiving Value reads below cannot hit null.
            // The same match gets two snippets: one wrapped in bold tags and sized by
            // HighlightSize, one without markers and sized by SnippetSize.
            List<AttributeDeviceMatch> attributeMatches = await dc.Set<FTS_DeviceAttributeLong>()
                .Where(fts => fts.Match == FtsSearchQuery)
                .Join(
                    dc.Set<DeviceAttributeLong>(),
                    fts => fts.RowId,
                    field => field.Id,
                    (fts, field) => new { fts, field })
                .Where(r => r.field.DeviceId.HasValue && r.field.AttributeId.HasValue)
                .Select(r => new AttributeDeviceMatch(
                    r.field.DeviceId!.Value,
                    r.field.AttributeId!.Value,
                    r.fts.Rank,
                    DataContext.Snippet(r.fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
                    DataContext.Snippet(r.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)
                ))
                .AsNoTracking()
                .ToListAsync(ct);

            // The factory copies identity fields from the device record and takes the rank from
            // the matched attribute, so results can be ordered by relevance.
            return await BuildDeviceAttributeModelsAsync(
                dc,
                attributeMatches,
                (device, attributeName, matchedAttribute, attributeValueSnippet) => new DeviceSearchListModel
                {
                    Id = device.Id,
                    Uuid = device.Uuid,
                    Name = device.Name,
                    DisplayName = device.DisplayName,
                    MaterializedPath = device.MaterializedPath,
                    AttributeName = attributeName,
                    AttributeValueRank = matchedAttribute.Rank,
                    AttributeValueSnippet = attributeValueSnippet
                },
                SearchQuery,
                ct);
        }
        catch (Exception ex)
        {
            // Any error is logged and tracked, then an empty set is returned, so this search
            // contributes no results.
            logger.LogError(ex, "Failed to resolve devices with matching long fields");
            CrashHelper.TrackError(ex);
            return new HashSet<DeviceSearchListModel>();
        }
    }

    /// <summary>
    /// Duplicate ids are removed, and an empty list returns without a query. Disabled or
    /// reference-flagged devices are filtered out, so their ids are missing from the dictionary.
    /// For example, ids [5, 5, 9] with device 9 disabled give only key 5.
    /// </summary>
    private static async Task<Dictionary<long, DeviceSearchListModel.DeviceRecord>> GetDeviceRecordsAsync(
        DbContext dc,
        IEnumerable<long> deviceIds,
        CancellationToken ct)
    {
        var ids = deviceIds.Distinct().ToList();
        if (ids.Count == 0)
            return new Dictionary<long, DeviceSearchListModel.DeviceRecord>();

        return await dc.Set<Device>()
            .Where(device =>
                ids.Contains(device.Id) &&
                !device.Disabled &&
                !device.SyncStatus.HasFlag(DataSyncStatus.IsReference))
            .Select(device => new DeviceSearchListModel.DeviceRecord
            {
                Id = device.Id,
                Uuid = device.Uuid,
                Name = device.Name,
                DisplayName = device.DisplayName,
                MaterializedPath = device.MaterializedPath.Path
            })
            .AsNoTracking()
            .ToDictionaryAsync(device => device.Id, ct);
    }
}
