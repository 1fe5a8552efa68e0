/*
 * Runs a full-text search over asset string attributes and turns the hits into asset search list
 * entries. FTS rows are joined to their attribute rows, each hit carries its asset id, attribute
 * id, rank and two snippets, and the list goes to BuildAssetAttributeModelsAsync with a factory
 * for the result models. LoadAssetRecordsAsync fetches the id and name of non-reference assets for
 * a set of ids.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Search
{
    public partial class GetMatchingAssetsAction(ILogger<GetMatchingAssetsAction> logger) : SearchAction, IDataAction<ICollection<AssetSearchListModel>>
    {
        public async Task<ISet<AssetSearchListModel>> RunAsync(DbContext dc, CancellationToken ct)
        {
            // Cancellation is checked before any database work starts.
            ct.ThrowIfCancellationRequested();

            // A blank or whitespace-only FTS query yields an empty set without touching the
            // database.
            if (string.IsNullOrWhiteSpace(FtsSearchQuery))
            {
                return new HashSet<AssetSearchListModel>();
            }

            try
            {
                // FTS RowId is joined to the attribute's Id. Rows lacking an asset or attribute id
                // are filtered out first, so the null-forgiving Value reads below only see rows
                // that have both.
                var attributeMatches = await dc
                    .Set<FTS_AssetAttributeString>()
                    .Where(fts => fts.Match == FtsSearchQuery)
                    .Join(
                        dc.Set<AssetAttributeString>(),
                        fts => fts.RowId,
                        field => field.Id,
                        (fts, field) => new { fts, field }
                    )
                    .Where(x => 
                        x.field.AssetId.HasValue && 
                        x.field.AttributeId.HasValue
                    )
                    .Select(x => new AttributeAssetMatch(
                        x.field.AssetId!.Value,
                        x.field.AttributeId!.Value,
                        x.fts.Rank,
                        // Enrich with X-Ray style snippets for the UX (how *exactly* the row matched the query)
                        // We use the static column index 0 of the FTS table for AssetAttributeString
                        // Column indices are relative to the FTS table ---in order of their column definition/creation
                        // This is why we don't need to specify the table name in the snippet function
                        DataContext.Snippet(x.fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
                        DataContext.Snippet(x.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)
                    ))
                    .AsNoTracking()
                    .ToListAsync(ct);

                // The factory takes the asset's id and name, the attribute value and snippet it is
                // given, and the plain ComSnippet from the match. SearchQuery is passed here, not
                // FtsSearchQuery.
                return await BuildAssetAttributeModelsAsync(
                    dc,
                    attributeMatches,
                    (asset, attrValue, match, snippet) => new AssetSearchListModel(asset.Id, asset.Name, attrValue, snippet, match.ComSnippet),
                    SearchQuery,
                    ct
                );
            }
            catch (Exception ex)
            {
                // Any failure is logged and tracked, then reported as an empty set, so callers see
                // it the same as no matches.
                logger.LogError(ex, "Failed to resolve assets with matching string fields");
                CrashHelper.TrackError(ex);
                return new HashSet<AssetSearchListModel>();
            }
        }

        private static async Task<Dictionary<long, AssetRecord>> LoadAssetRecordsAsync(
            DbContext dc,
            IEnumerable<long> assetIds,
            CancellationToken ct
        )
        {
            // Ids are deduplicated, so [5, 5, 7] becomes [5, 7]. An empty list returns an empty
            // dictionary without a query.
            var ids = assetIds.Distinct().ToList();
            if (ids.Count == 0)
            {
                return [];
            }

            // Assets flagged IsReference are left out, so their ids have no entry in the returned
            // dictionary.
            return await dc
                .Set<Asset>()
                .Where(asset => ids.Contains(asset.Id) &&
                    !asset.SyncStatus.HasFlag(DataSyncStatus.IsReference))
                .Select(asset => new AssetRecord(asset.Id, asset.Name))
                .AsNoTracking()
                .ToDictionaryAsync(asset => asset.Id, ct);
        }
    }
}
