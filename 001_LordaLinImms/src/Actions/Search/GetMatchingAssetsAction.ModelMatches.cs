/*
 * Finds assets whose linked model matches the full-text search query. It runs a ranked full-text
 * query over asset models, loads the non-reference assets that use those models, pairs them in
 * memory by model id, and passes the ranked pairs to BuildAssetModelsAsync to build the list
 * models. Any failure is logged and tracked, and the method then returns an empty set.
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
    public partial class GetMatchingAssetsAction(
	    DataContext dataContext,
	    ILogger<GetMatchingAssetsAction> logger
    ) : SearchAction(dataContext, logger), IDataAction<ICollection<AssetSearchListModel>>
    {
        private async Task<ISet<AssetSearchListModel>> GetAssetsWithMatchingModelAsync(
            DbContext dc,
            CancellationToken ct
        )
        {
            // This check sits outside the try block, so a cancellation seen here propagates to the
            // caller instead of being turned into an empty result.
            ct.ThrowIfCancellationRequested();

            // A blank query skips the database entirely and yields an empty set.
            if (string.IsNullOrWhiteSpace(FtsSearchQuery))
            {
                return new HashSet<AssetSearchListModel>();
            }

            try
            {
                // Rows are sorted by Rank before Take, so the SqliteInChunkSize cap keeps the
                // best-ranked models and also limits how many ids the Contains filter below
                // receives. Columns "0" and "1" are each snippeted twice: once with bold markers
                // and ellipses at HighlightSize, and once bare at SnippetSize.
                var matchingModelIds = await dc.Set<FTS_AssetModel>()
                    .Where(it => it.Match == FtsSearchQuery)
                    .OrderByDescending(it => it.Rank)
                    .Select(fts => new ModelAssetMatch(
                        fts.RowId,
                        fts.Rank,
                        DataContext.Snippet(fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
                        DataContext.Snippet(fts.Match, "1", "<b>", "</b>", "...", HighlightSize),
                        DataContext.Snippet(fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize),
                        DataContext.Snippet(fts.Match, "1", string.Empty, string.Empty, string.Empty, SnippetSize)
                    ))
                    .Take(AppConstants.SqliteInChunkSize)
                    .AsNoTracking()
                    .ToListAsync(ct);

                if (matchingModelIds.Count == 0)
                {
                    return new HashSet<AssetSearchListModel>();
                }

                var modelIds = matchingModelIds.Select(it => it.ModelId).ToList();

                // Assets without a model, or flagged IsReference, are left out.
                var assetRelations = await dc.Set<Asset>()
                    .Where(asset =>
                        asset.ModelId.HasValue &&
                        !asset.SyncStatus.HasFlag(DataSyncStatus.IsReference) &&
                        modelIds.Contains(asset.ModelId.Value)
                    )
                    .Select(asset => new AssetRelation(
                        asset.Id,
                        asset.ModelId.Value
                    ))
                    .AsNoTracking()
                    .ToListAsync(ct);

                // Each match is paired with every asset of its model, so one model can produce
                // several results that share its rank. Models with no qualifying asset drop out.
                var relatedAssets = matchingModelIds.Join(
                    assetRelations,
                    model => model.ModelId,
                    rel => rel.ModelId,
                    (model, rel) => new
                    {
                        model,
                        rel
                    })
                    .OrderByDescending(it => it.model.Rank)
                    .Select(it => new ModelAssetResult(
                        it.rel.AssetId,
                        it.model.Rank,
                        it.model.FileName,
                        it.model.FilePath,
                        it.model.TagName,
                        it.model.TagDesc
                    ))
                    .ToList();

                return await BuildAssetModelsAsync(
                    dc,
                    relatedAssets,
                    (it, context, searchQuery) => new AssetSearchListModel(it.Asset, it.Library)
                    {
                        Context = context,
                        RelatedAssetCount = it.Count
                    },
                    SearchQuery,
                    ct);
            }
            catch (Exception e)
            {
                {
                    // Cancellation raised inside the queries is also caught here, so it returns an
                    // empty set rather than throwing.
                    logger.LogError(e, "Failed to resolve assets with matching model");
                    CrashHelper.TrackError(e);
                    return new HashSet<AssetSearchListModel>();
                }
            }
        }
    }
}
