/*
 * Finds assets whose model's type matches the full-text search query. Matching type rows are
 * ranked in the FTS table and capped at the SQLite IN chunk size. Assets are then joined to models
 * on those type ids in the database, and each asset is paired with its type's rank in memory. The
 * ranked list goes to BuildAssetModelsAsync, and any failure inside the try is logged, tracked and
 * turned into an empty set.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;

namespace LordaLin.Imms.Actions.Search
{
	public partial class GetMatchingAssetsAction : SearchAction, IDataAction<ICollection<AssetSearchListModel>>
	{
		protected async Task<ISet<AssetSearchListModel>?> GetMatches(DbContext dc, CancellationToken ct)
		{
			ct.ThrowIfCancellationRequested();
			// A blank or whitespace query returns an empty set without querying the database.
			if (string.IsNullOrWhiteSpace(FtsSearchQuery)) return new HashSet<AssetSearchListModel>();
			try
			{
				// Each type gets a bold-tagged highlight of HighlightSize and a plain snippet of
				// SnippetSize; the Take cap keeps the later Contains list within one IN chunk.
				var matchedTypeIds = await dc.Set<FTS_AssetType>()
					.Where(it => it.Match == FtsSearchQuery)
					.OrderByDescending(it => it.Rank)
					.Select(fts => new RelatedAssetResult(
						fts.RowId,
						fts.Rank,
						DataContext.Snippet(fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
						DataContext.Snippet(fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
					.Take(AppConstants.SqliteInChunkSize)
					.AsNoTracking()
					.ToListAsync(ct);
				if (matchedTypeIds.Count == 0) return new HashSet<AssetSearchListModel>();
				var typeIds = matchedTypeIds.Select(it => it.RowId).ToList();
				// Assets with no model or flagged IsReference are skipped; model.Id is cast to
				// long? so it compares with the nullable ModelId.
				var dbFoundAssets = await dc.Set<Data.Entities.Asset>()
					.Where(asset => asset.ModelId.HasValue
						&& !asset.SyncStatus.HasFlag(DataSyncStatus.IsReference))
					.Join(dc.Set<Data.Entities.AssetModel>()
						.Where(model => model.TypeId.HasValue
							&& typeIds.Contains(model.TypeId.Value)),
						asset => asset.ModelId,
						model => (long?)model.Id,
						(asset, model) => new AssetRelation(asset.Id, model.TypeId.Value))
					.AsNoTracking()
					.ToListAsync(ct);
				// The in-memory join reattaches each type's rank, so results are ordered by how
				// well their type matched.
				var foundAssets = matchedTypeIds.Join(
						dbFoundAssets,
						it => it.RowId,
						asset => asset.TypeId,
						(result, relation) => new { result, relation })
					.OrderByDescending(it => it.result.Rank)
					.Select(it => new RelatedAssetMatch
					{
						AssetId = it.relation.AssetId,
						TypeId = it.relation.TypeId,
						Rank = it.result.Rank
					});
				return await BuildAssetModelsAsync(dc,
					foundAssets.ToList(),
					static (record, matched, query) => new AssetSearchListModel(record, matched, query)
					{
						Snippet = matched.Snippet
					},
					SearchQuery,
					ct);
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "Failed to resolve assets with matching type");
				ex.TrackError();
				return new HashSet<AssetSearchListModel>();
			}
		}
	}
}
