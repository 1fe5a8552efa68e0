/*
 * Finds cases whose location name matches the full-text search query and returns them as search
 * list models. The location full-text table is queried for rank-ordered row ids and snippets,
 * capped at one chunk. Those ids are matched against the SR set to get case ids, skipping
 * reference-flagged rows. The pairs are joined in memory and passed to BuildCaseModelsAsync to
 * build the models. Any failure is logged and yields an empty set.
 */
using Microsoft.EntityFrameworkCore;

using Microsoft.Extensions.Logging;

using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Models.Search;
using LordaLin.Imms.Actions.Search.Extensions;

using LordaLin.Imms.Diagnostics;

namespace LordaLin.Imms.Actions.Search;

/// <summary>
/// Resolves cases whose Location name matches the search query.
/// Pipeline: FTS on Location.Name → SR join → Case set.
/// </summary>
public partial class GetMatchingCasesAction : SearchAction, IDataAction<ICollection<CaseSearchListModel>>
{
    /// <summary>
    /// Returns an empty set for a blank query, no location hits or a caught error, and never
    /// returns null.
    /// </summary>
    public async Task<ISet<CaseSearchListModel>> InvokeAsync(DbContext dc, CancellationToken ct)
    {
        // Cancellation here, before the try, reaches the caller as an exception.
        ct.ThrowIfCancellationRequested();

        if (string.IsNullOrWhiteSpace(FtsSearchQuery))
            return new HashSet<CaseSearchListModel>();

        // Column index passed to both Snippet calls, matching "name", the only column the query
        // targets.
        var nameColumnIndex = "0";
        var searchQuery     = GetSearchQueryForColumns(["name"]);

        try
        {
            // Step 1 — FTS Location.Name → matching Location RowIds + snippets, ordered by rank
            var relatedCaseSeeds = await dc.Set<FTS_Location>()
                .Where(fts => fts.Match == searchQuery)
                .OrderByDescending(fts => fts.Rank)
                .Select(fts => new RelatedCaseSeed(
                    fts.RowId,
                    fts.Rank,
                    DataContext.Snippet(fts.Match, nameColumnIndex, "<b>", "</b>", "...", HighlightSize),
                    DataContext.Snippet(fts.Match, nameColumnIndex, string.Empty, string.Empty, string.Empty, SnippetSize)))
                .Take(AppConstants.SqliteInChunkSize)
                .AsNoTracking()
                .ToListAsync(ct);

            // Stops before step 2 so it never runs with an empty id list.
            if (relatedCaseSeeds.Count == 0)
                return new HashSet<CaseSearchListModel>();

            // The seeds' RowIds are compared with LocationId below, so the Take above also caps
            // this Contains list at AppConstants.SqliteInChunkSize.
            var locationIds = relatedCaseSeeds.Select(it => it.RelatedId).ToList();

            // Step 2 — Location IDs → Case IDs via SR non-reference records
            var relatedCases =
                await dc.Set<SR>()
                    .Where(sr => sr.LocationId.HasValue
                        && !sr.SyncStatus.HasFlag(DataSyncStatus.IsReference)
                        && locationIds.Contains(sr.LocationId!.Value))
                    .Select(sr => new CaseRelation(sr.Id, sr.LocationId!.Value))
                    .AsNoTracking()
                    .ToListAsync(ct);

            // A location linked to several records yields one match per record, each with that
            // location's rank and snippets; e.g. location 7 with records 11 and 12 gives two
            // matches.
            var relatedCaseMatches = relatedCaseSeeds
                .Join(
                    relatedCases,
                    fts => fts.RelatedId,
                    relation => relation.RelatedId,
                    (fts, relation) => new
                    {
                        fts,
                        relation
                    })
                .OrderByDescending(a => a.fts.Rank)
                .Select(a => new RelatedCaseMatch(a.relation.CaseId, a.fts.Rank, a.fts.Match, a.fts.Snippet));

            // Step 3 — hydrate case models
            return await BuildCaseModelsAsync(dc, relatedCaseMatches.ToList(), (record, match, query) =>
            {
                // The case id comes from the matched record's Id, and FilterValid checks the
                // single snippet against the query.
                return new CaseSearchListModel(record.Id, record.Number)
                {
                    FieldSnippets = new[] { match.Snippet }.FilterValid(query),
                    LocationName  = match.Match
                };
            },
            SearchQuery, ct);
        }
        catch (Exception ex)
        {
            // Cancellation during the queries is also caught here and returns an empty set.
            logger.LogError(ex, "Failed to resolve cases with matching locations");
            CrashHelper.TrackError(ex);

            return new HashSet<CaseSearchListModel>();
        }
    }
}
