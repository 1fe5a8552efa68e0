/*
 * Finds assets whose file attribute values match a full-text query: it matches the FTS_EavFile
 * index, joins each hit to its AssetAttributeFile row by row id, and projects asset id, attribute
 * id, rank and two snippets. Those matches go to BuildAssetAttributeModelsAsync with a factory
 * that shapes each result into an AssetSearchListModel. A blank query and any failure both yield
 * an empty set.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Models.Search;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Search;

/// <summary>
/// Searches file-attribute field values via FTS5
/// and returns all assets whose attributes match the query.
/// </summary>
public partial class GetMatchingAssetsAction : SearchAction, IDataAction<ICollection<AssetSearchListModel>>
{
    public async Task<ISet<AssetSearchListModel>> ExecuteAsync(DbContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        // A blank query returns an empty set without touching the database.
        if (string.IsNullOrWhiteSpace(FtsSearchQuery))
            return new HashSet<AssetSearchListModel>();

        try
        {
            // Rows lacking an asset or attribute id are dropped, because the projection unwraps
            // both values. The first snippet wraps hits in bold tags and is capped at
            // HighlightSize; the second is unmarked text capped at SnippetSize.
            var ftsItems = await dc.Set<FTS_EavFile>()
                .Where(fts => fts.Match == FtsSearchQuery)
                .Join(
                    dc.Set<AssetAttributeFile>(),
                    fts => fts.RowId,
                    field => field.Id,
                    (fts, field) => new { fts, field })
                .Where(x => x.field.AssetId.HasValue && x.field.AttributeId.HasValue)
                .Select(x => new AttributeAssetMatch(
                    x.field.AssetId!.Value,
                    x.field.AttributeId!.Value,
                    x.fts.Rank,
                    DataContext.Snippet(x.fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
                    DataContext.Snippet(x.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
                .AsNoTracking()
                .ToListAsync(ct);

            return await BuildAssetAttributeModelsAsync(dc, ftsItems, static (record, matchedValue, match, snippet) => new AssetSearchListModel
            {
                DisplayName = record.DisplayName,
                DisplayReference = record.DisplayReference,
                GroupName = record.GroupName,
                GroupPath = record.GroupPath,
                MatchedFieldName = record.AttributeName,
                MatchedFieldValue = matchedValue,
                MatchData = new FtsMatchData
                {
                    SnippetText = snippet,
                    RankingScore = match.Rank,
                },
            }, SearchQuery, ct);
        }
        catch (Exception ex)
        {
            // Errors are logged and tracked rather than rethrown, so callers see a failed search
            // as no results.
            logger.LogError(ex, "Failed to resolve assets with matching file fields");
            Diagnostics.CrashHelper.TrackError(ex);
            return new HashSet<AssetSearchListModel>();
        }
    }
}
