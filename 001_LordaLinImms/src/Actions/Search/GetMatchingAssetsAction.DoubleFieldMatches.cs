/*
 * Finds assets whose double-valued attribute fields match the search query, as one source of
 * search results. A query that does not parse as a double returns an empty set. Otherwise the
 * full-text index rows for double attributes are joined back to their attribute records. Rows tied
 * to both an asset and an attribute become matches carrying a rank and two snippets.
 * BuildAssetAttributeModelsAsync then turns these into non-primary list models, and any failure is
 * logged and yields an empty set.
 */
using System.Collections.Immutable;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingAssetsAction : SearchAction, IDataAction<ICollection<AssetSearchListModel>> {

    private async Task<ISet<AssetSearchListModel>> GetDoubleMatchesAsync(DbContext dc, CancellationToken ct = default) {
        // This check sits outside the try, so cancellation before the query propagates to the
        // caller.
        ct.ThrowIfCancellationRequested();

        // Parsing only gates the search: the index is queried with FtsSearchQuery, not
        // queryDouble, so "3.5" proceeds while "abc" returns without touching the database.
        if (!double.TryParse(SearchQuery, out double queryDouble))
            return ImmutableHashSet<AssetSearchListModel>.Empty;

        try {
            // Index RowId maps to AssetAttributeDouble.Id, and rows lacking either id are dropped
            // so the .Value reads below always have values.
            var doubleFtsMatches = await
                   dc.Set<FTS_AssetAttributeDouble>()
                     .Where(fts => fts.Match == FtsSearchQuery)
                     .Join(
                         dc.Set<AssetAttributeDouble>(),
                         fts => fts.RowId,
                         field => field.Id,
                         (fts, field) => new { fts, field })
                     .Where(x =>
                         x.field.AssetId.HasValue &&
                         x.field.AttributeId.HasValue)
                     .Select(x => new AttributeAssetMatch(
                         x.field.AssetId!.Value,
                         x.field.AttributeId!.Value,
                         x.fts.Rank,
                         DataContext.Snippet(x.fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
                         DataContext.Snippet(x.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)
                     ))
                     .AsNoTracking()
                     .ToListAsync(ct);

            // The factory builds one model per match, with a reason such as "Matching Weight:
            // 3.5".
            return await BuildAssetAttributeModelsAsync(dc, doubleFtsMatches, (asset, attrName, match, displayValue) => new AssetSearchListModel {
                AssetId = asset.Id,
                AssetName = asset.Name,
                StatusName = asset.Status.Name,
                MatchReason = $"Matching {attrName}: {displayValue}",
                MatchRank = match.SearchRank,
                MatchSource = Constants.Search.MatchSourceDouble,
                MatchIsPrimary = false,
                MatchSnippet = match.Snippet,
                MatchHighlights = match.Highlights,
                Location = match.LocationPath,
                LocationItemIds = match.LocationItemIds,
                LocationIsPrimary = match.LocationIsPrimary
            }, SearchQuery, ct);
        }
        catch (Exception ex) {
            // This catch also takes cancellations raised during the query, so those return an
            // empty set instead of throwing.
            logger.LogError(ex, "Failed to resolve assets with matching double fields");
            CrashHelper.TrackError(ex);
            return new HashSet<AssetSearchListModel>();
        }
    }
}
