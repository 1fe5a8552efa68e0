/*
 * Runs a full-text asset search: FTS rows matching FtsSearchQuery are ordered by rank, joined by
 * row id to assets not flagged as references, and capped at 100. Each hit carries highlighted and
 * plain snippets for five column indexes. The hits then go with SearchQuery to
 * BuildAssetModelsAsync, and a blank query or any failure yields an empty set.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Models.Search;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingAssetsAction : SearchAction, IDataAction<ICollection<AssetSearchListModel>>
{
    public async Task<ISet<AssetSearchListModel>> GetDataAsync(DbContext dc, CancellationToken ct = default)
    {
        // Because this check is outside the try, it propagates; a cancellation during the query is
        // caught below and returns an empty set.
        ct.ThrowIfCancellationRequested();

        // A blank query returns before any database call.
        if (String.IsNullOrWhiteSpace(FtsSearchQuery))
        {
            return new HashSet<AssetSearchListModel>();
        }

        try
        {
            // Ordering and Take(100) run before materializing, so at most 100 best-ranked matches
            // are read. Snippets with "<b>" markers use HighlightSize, and unmarked snippets use
            // SnippetSize.
            var directMatches = await dc.Set<FTS_Asset>()
                .Where(it => it.Match == FtsSearchQuery)
                .OrderBy(fts => fts.Rank)
                .Join(dc.Set<Asset>()
                    .Where(asset => !asset.SyncStatus.HasFlag(DataSyncStatus.IsReference)), fts => fts.RowId, asset => asset.Id, (fts, asset) => new DirectAssetMatch(
                    asset.Id,
                    fts.Rank,
                    DataContext.Snippet(fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
                    DataContext.Snippet(fts.Match, "1", "<b>", "</b>", "...", HighlightSize),
                    DataContext.Snippet(fts.Match, "2", "<b>", "</b>", "...", HighlightSize),
                    DataContext.Snippet(fts.Match, "3", "<b>", "</b>", "...", HighlightSize),
                    DataContext.Snippet(fts.Match, "4", "<b>", "</b>", "...", HighlightSize),
                    DataContext.Snippet(fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize),
                    DataContext.Snippet(fts.Match, "1", string.Empty, string.Empty, string.Empty, SnippetSize),
                    DataContext.Snippet(fts.Match, "2", string.Empty, string.Empty, string.Empty, SnippetSize),
                    DataContext.Snippet(fts.Match, "3", string.Empty, string.Empty, string.Empty, SnippetSize),
                    DataContext.Snippet(fts.Match, "4", string.Empty, string.Empty, string.Empty, SnippetSize)))
                .Take(100)
                .AsNoTracking()
                .ToListAsync(ct);

            // The factory builds each model from the asset alone and ignores match and snippet.
            return await BuildAssetModelsAsync(dc, directMatches, (asset, match, snippet) => new AssetSearchListModel(asset), SearchQuery, ct);
        }
        catch (Exception ex)
        {
            // Errors are logged and reported, then swallowed.
            logger.LogError(ex, "Failed to resolve assets");
            Diagnostics.CrashHelper.TrackError(ex);
            return new HashSet<AssetSearchListModel>();
        }
    }
}
