using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;
using AssetUpdate = LordaLin.Imms.Data.Entities.AssetUpdate;

namespace LordaLin.Imms.Actions.Search;

/// <summary>
/// Fetches <see cref="AssetSearchListModel"/> list items matching the update <see cref="SearchAction.FtsSearchQuery"/>.
/// </summary>
public partial class GetMatchingAssetsAction
    : SearchAction, IDataAction<ICollection<AssetSearchListModel>>
{
#if ASSET_UPDATE_EXECUTE_COPY // other version of ExecuteAsync: nothing calls it (GetMatchingAssetsAction.cs's Execute is the entry), and it uses PersonRowId, AssetRecord.ReceivedAt/Size/SenderId and a 9-argument AssetSearchListModel, declared nowhere
    /// <summary>
    /// Executes the action against the provided <see cref="DbContext"/>.
    /// </summary>
    /// <param name="dc">The data context to query.</param>
    /// <param name="ct">A cancellation token.</param>
    /// <returns>A collection of <see cref="AssetSearchListModel"/> instances representing the assets that match the current entity search query.</returns>
    public async Task<ISet<AssetSearchListModel>> ExecuteAsync(DbContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        // A blank query would be an invalid FTS MATCH expression, so it returns an empty set
        // without touching the database.
        if (string.IsNullOrWhiteSpace(FtsSearchQuery))
        {
            return new HashSet<AssetSearchListModel>();
        }

        try
        {
            // The FTS query is capped at AppConstants.SqliteInChunkSize rows so the later Contains
            // over these ids stays within one SQLite IN list. Two snippets are taken from column
            // "0": one with bold markers for display and one with no markers.
            List<RelatedAssetResult> matchingEntityUpdateIds = await dc
                .Set<FTS_EntityUpdate>()
                .Where(it => it.Match == FtsSearchQuery)
                .OrderByDescending(it => it.Rank)
                .Select(fts => new RelatedAssetResult(
                    fts.RowId,
                    fts.Rank,
                    DataContext.Snippet(
                        fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
                    DataContext.Snippet(
                        fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
                .Take(AppConstants.SqliteInChunkSize)
                .AsNoTracking()
                .ToListAsync(ct);
            // With no FTS hits, the second query and the build step are skipped.
            if (matchingEntityUpdateIds.Count == 0)
            {
                return new HashSet<AssetSearchListModel>();
            }

            List<long> updateIds = matchingEntityUpdateIds
                .Select(it => it.UpdateId)
                .ToList();

            // Only updates linked to an asset are kept; the null check lets AssetId!.Value be read
            // without throwing.
            List<AssetRelation> relations = await dc
                .Set<AssetUpdate>()
                .Where(update => update.AssetId.HasValue && updateIds.Contains(update.Id))
                .Select(update => new AssetRelation(
                    update.AssetId!.Value,
                    update.Id))
                .AsNoTracking()
                .ToListAsync(ct);
            // Joins in memory, so an update with no asset row (null AssetId) drops out. Ranks are
            // re-sorted because the join keeps the order of the outer list, but stating it keeps
            // the ranking explicit.
            IEnumerable<RelatedAssetMatch> relatedAssetsWithUpdateDetails = matchingEntityUpdateIds
                .Join(
                    relations,
                    asset => asset.UpdateId,
                    relation => relation.UpdateId,
                    (asset, relation) => new { asset, relation })
                .OrderByDescending(it => it.asset.Rank)
                .Select(it => new RelatedAssetMatch(
                    it.relation.AssetId,
                    it.asset.Rank,
                    it.asset.Snippet,
                    it.asset.CaseInsensitiveSnippet));

            return await BuildAssetModelsAsync(
                dc,
                relatedAssetsWithUpdateDetails.ToList(),
                (asset, match, snippet) => new AssetSearchListModel(
                    $" ... {snippet} ... ",
                    asset.Id,
                    asset.ReceivedAt,
                    asset.Size,
                    new PersonRowId(asset.AssetTypeId),
                    new PersonRowId(asset.SenderId),
                    new PersonRowId(asset.ReceiverId),
                    new PersonRowId(asset.SubscriberId),
                    false),
                SearchQuery,
                ct);
        }
        catch (Exception ex)
        {
            // Any failure, including cancellation after this point, is logged, reported and turned
            // into an empty set, so callers never see an exception from the search.
            logger.LogError(ex, "Failed to resolve assets with matching update description");
            CrashHelper.TrackError(ex);
            return new HashSet<AssetSearchListModel>();
        }
    }

#endif

    /// <summary>
    /// Display-level projection of an asset or parent update.
    /// </summary>
    private interface IAssetMatch
    {
        /// <summary>
        /// Id of the related asset.
        /// </summary>
        public long AssetId { get; }

        /// <summary>
        /// Rank of the FTS update.
        /// </summary>
        public double? Rank { get; }
    }
}
