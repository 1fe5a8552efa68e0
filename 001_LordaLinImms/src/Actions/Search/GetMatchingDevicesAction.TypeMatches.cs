/*
 * Finds devices whose device type matches the full-text query. The type index is searched first
 * and the top-ranked type rows are kept. The devices of those types are then loaded, joined to the
 * ranked rows in memory, and passed to BuildDeviceModelsAsync. A transform there tags each model
 * with this action and the snippet notes. A blank query, no hits or any exception all give an
 * empty set.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingDevicesAction : SearchAction, IDataAction<ICollection<DeviceSearchListModel>>
{
    /// <summary>
    /// Full-text searches the device types and resolves the enabled, non-reference devices of the matched types.
    /// Devices inherit the FTS rank of their matching type and are ordered by that relevancy.
    /// </summary>
    private async Task<ISet<DeviceSearchListModel>> GetDevicesOfMatchingTypesAsync(DbContext dc,
        CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        // A blank query returns before any database access.
        if (string.IsNullOrWhiteSpace(FtsSearchQuery))
            return new HashSet<DeviceSearchListModel>();

        try
        {
            // Each type row yields two snippets: a highlighted one with bold markers at
            // HighlightSize, and a plain one at SnippetSize. Take caps the rows at
            // AppConstants.SqliteInChunkSize, which also caps the id list later passed to
            // Contains.
            var ftsResults = await dc
                .Set<FTS_DeviceType>()
                .Where(it => it.Match == FtsSearchQuery)
                .OrderByDescending(fts => fts.Rank)
                .Select(fts => new
                {
                    fts.RowId,
                    fts.Rank,
                    Match = DataContext.Snippet(fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
                    Snippet = DataContext.Snippet(fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize),
                })
                .Take(AppConstants.SqliteInChunkSize)
                .AsNoTracking()
                .ToListAsync(ct);

            if (ftsResults.Count == 0)
                return new HashSet<DeviceSearchListModel>();

            List<long> typeIds = ftsResults.Select(r => r.RowId).ToList();
            // Disabled devices, devices flagged IsReference and devices with no type are excluded.
            List<RelatedDeviceMatch> relatedMatches = await dc
                .Set<Device>()
                .Where(device => !device.Disabled && !device.SyncStatus.HasFlag(DataSyncStatus.IsReference) && device.TypeId.HasValue && typeIds.Contains(device.TypeId.Value))
                .Select(device => new RelatedDeviceMatch(device.Id, device.TypeId!.Value, null, null))
                .AsNoTracking()
                .ToListAsync(ct);

            // This join runs in memory on the two lists. A type with three devices yields three
            // results that share its rank, and a null rank becomes 0.
            var devicesQuery = ftsResults
                .Join(
                    relatedMatches,
                    fts => fts.RowId,
                    rm => rm.TypeId,
                    (fts, rm) => new { fts, rm })
                .OrderByDescending(x => x.fts.Rank)
                .Select(x => new RelatedDeviceResult
                (
                    DeviceId: x.rm.DeviceId,
                    MatchingTypeId: x.rm.TypeId,
                    SearchRank: x.fts.Rank ?? 0,
                    SearchMatch: x.fts.Match,
                    SearchSnippet: x.fts.Snippet
                ));

            // MatchingNotes stays null when the plain snippet equals the highlighted match, so
            // notes appear only when the two texts differ.
            return await BuildDeviceModelsAsync(dc, devicesQuery.ToList(),
                (record, a, _) => record with
                {
                    MatchingAction = nameof(GetMatchingDevicesAction),
                    MatchingNotes = a.SearchMatch == a.SearchSnippet
                        ? default
                        : a.SearchSnippet
                },
                SearchQuery, ct);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to resolve devices with matching types");
            CrashHelper.TrackError(ex);
            // A failure gives the same empty set as no match, so callers cannot tell the two
            // apart.
            return new HashSet<DeviceSearchListModel>();
        }
    }
}
