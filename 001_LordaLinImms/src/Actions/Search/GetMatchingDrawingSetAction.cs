/*
 * Finds drawing sets that match a search query and returns them as search list models. Execute
 * first runs a full-text query over the drawing sets themselves, and stops if that yields exactly
 * 100 models. Otherwise it adds drawing sets whose location name or root device name matches in
 * those tables' full-text indexes, then drawing sets whose name contains the query fragments
 * through LIKE. Every lookup keeps only drawing sets that are not flagged as reference data and
 * that have a root device. Each resolver logs and reports its own failures and returns an empty
 * result, except that requested cancellation propagates from the substring lookup.
 */
using System.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Actions.Search.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;
using LordaLin.Imms.Utilities;
using Sentry;

namespace LordaLin.Imms.Actions.Search;

public class GetMatchingDrawingSetAction(string searchQuery, char[]? delimiters = null)
    : SearchAction(searchQuery, delimiters), IDataAction<ICollection<DrawingSetSearchListModel>>
{
    /// <summary>
    /// Name written into the start and completion log lines.
    /// </summary>
    private const string TypeName = nameof(GetMatchingDrawingSetAction);
    private readonly ILogger logger = Logging.GetLogger<GetMatchingDrawingSetAction>();

    /// <summary>
    /// One full-text hit. RelatedId is the drawing set id for direct hits but the location or
    /// device row id in the other two lookups. Match holds the snippet wrapped in &lt;b&gt; tags
    /// with "..." ellipses, and Snippet holds the same column without markup.
    /// </summary>
    private sealed record DrawingSetSeed(long RelatedId, double? Rank, string Match, string Snippet);

    /// <summary>
    /// Pairs a drawing set with the location or root device id that linked it, so that seeds can be
    /// joined back to drawing sets in memory.
    /// </summary>
    private sealed record DrawingSetRelation(long DrawingSetId, long RelatedId);

    /// <summary>
    /// A seed re-keyed to the drawing set it reached, keeping the rank and both snippets for
    /// ordering and display.
    /// </summary>
    private sealed record RelatedDrawingSetMatch(long DrawingSetId, double? Rank, string Match, string Snippet);

    /// <summary>
    /// Minimal projection of a drawing set, used to confirm it still passes the filters and to
    /// supply its name.
    /// </summary>
    private sealed record DrawingSetRecord(long Id, string Name);

    public async Task<ICollection<DrawingSetSearchListModel>> Execute(DataContext dc,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);
        // When the table is empty, no lookup runs and an empty list is returned after the elapsed
        // time is logged.
        if (!await dc.Set<DrawingSet>().AnyAsync(ct))
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
                StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
            return [];
        }

        // Converting to a set lets the later lookups merge in with UnionWith; the direct query
        // takes at most 100 rows, so this count is at most 100.
        var matchingDrawingSets = (await ResolveDrawingSetsAsync(dc, ct)).ToHashSet();
        // The substring budget is 100 minus this direct count, taken before the location and root
        // device results are added. With 37 direct hits, the substring lookup may add up to 63,
        // and the final set can exceed 100 once all lookups contribute.
        var directMatchCount = matchingDrawingSets.Count;

        // A full 100 from the direct lookup ends the search, so the secondary lookups only run to
        // fill a shorter result.
        if (matchingDrawingSets.Count == 100)
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
                StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
            return matchingDrawingSets;
        }

        //Match by location name
        matchingDrawingSets.UnionWith(await ResolveDrawingSetsWithMatchingLocationAsync(dc, ct));

        //Match by name of the root element
        matchingDrawingSets.UnionWith(await ResolveDrawingSetsWithMatchingSystemElementRootAsync(dc, ct));

        //Match by identity substring (Name LIKE %term%)
        matchingDrawingSets.UnionWith(await ResolveDrawingSetsBySubstringAsync(dc,
            matchingDrawingSets
                .Select(model => model.Id)
                .ToHashSet(),
            100 - directMatchCount, ct));

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
            StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
        return matchingDrawingSets;
    }

    /// <summary>
    /// Finds drawing sets whose Name matches every pattern in SubstringPatterns through LIKE with
    /// LikeEscapeCharacter, skips the given ids, and returns at most count models flagged as
    /// identity substring matches.
    /// </summary>
    private async Task<ISet<DrawingSetSearchListModel>> ResolveDrawingSetsBySubstringAsync(
        DbContext dc,
        ISet<long> excludedIds, int count, CancellationToken ct)
    {
        try
        {
            ct.ThrowIfCancellationRequested();
            // CanSearchSubstrings decides from the remaining budget whether the lookup runs; when
            // it does not, an empty set is returned without touching the database.
            if (!CanSearchSubstrings(count))
            {
                return new HashSet<DrawingSetSearchListModel>();
            }

            // The exclusion ids go through LimitExcludedIds before being translated into the
            // query's Contains filter.
            var boundedExclusions = LimitExcludedIds(excludedIds);

            var rows = dc.Set<DrawingSet>()
                .Where(drawingSet =>
                    drawingSet.SyncStatus.HasFlag(DataSyncStatus.IsReference) == false &&
                    drawingSet.RootDeviceId.HasValue &&
                    !boundedExclusions.Contains(drawingSet.Id));

            //Use EF.Functions.Like(Name, pattern, @"\")
            foreach (var pattern in SubstringPatterns)
            {
                // Each pattern adds another Where, so the filters combine with AND: a name must
                // match all patterns, not just one.
                rows = rows.Where(drawingSet =>
                    EF.Functions.Like(drawingSet.Name, pattern, LikeEscapeCharacter));
            }

            // Ordering by Id before Take gives a stable choice of which rows are kept when more
            // than count names match.
            var matchedDrawingSets = await rows
                .Select(drawingSet => new
                {
                    drawingSet.Id,
                    drawingSet.Name
                })
                .AsNoTracking() // Fast: no change tracking for read-only queries
                .OrderBy(match => match.Id)
                .Take(count)
                .ToListAsync(ct);

            return matchedDrawingSets
                .Select(match =>
                {
                    // The display text is HighlightSubstring's version of the name for
                    // QueryFragments, while IdSnippets holds the raw name filtered by FilterValid
                    // against the query.
                    return new DrawingSetSearchListModel(match.Id,
                        HighlightSubstring(match.Name, QueryFragments))
                    {
                        IdSnippets = new[] { match.Name }.FilterValid(SearchQuery),
                        IsIdentitySubstringMatch = true
                    };
                })
                .ToHashSet();
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Cancellation requested through ct propagates to the caller; any other
            // OperationCanceledException falls through to the general handler below.
            throw;
        }
        catch (Exception ex)
        {
            // Other failures are logged and reported through CrashHelper, and the search continues
            // with no substring matches.
            logger.LogError(ex, "Failed to resolve drawing sets by identity substring");
            CrashHelper.TrackError(ex);
            return new HashSet<DrawingSetSearchListModel>();
        }
    }

    /// <summary>
    /// Runs the full-text query against FTS_DrawingSet, joins the hits to drawing sets that pass
    /// the filters, and maps up to 100 of them to models in rank order.
    /// </summary>
    private async Task<List<DrawingSetSearchListModel>> ResolveDrawingSetsAsync(
        DbContext dc, CancellationToken ct)
    {
        try
        {
            ct.ThrowIfCancellationRequested();
            // An empty or whitespace full-text query has nothing to match, so the database is not
            // queried.
            if (string.IsNullOrWhiteSpace(FtsSearchQuery))
            {
                return [];
            }

            // Rank is ordered ascending, so a smaller Rank value (a better match) comes first in this ordering.
            var matches = await dc.Set<FTS_DrawingSet>()
                .Where(fts => fts.Match == FtsSearchQuery)
                .OrderBy(fts => fts.Rank)
                .Join(dc.Set<DrawingSet>()
                        .Where(drawingSet =>
                            drawingSet.SyncStatus.HasFlag(DataSyncStatus.IsReference) == false &&
                            drawingSet.RootDeviceId.HasValue),
                    fts => fts.RowId,
                    drawingSet => drawingSet.Id,
                    (fts, drawingSet) => new DrawingSetSeed(
                        drawingSet.Id,
                        fts.Rank,
                        DataContext.Snippet(fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
                        DataContext.Snippet(fts.Match, "0", string.Empty, string.Empty,
                            string.Empty, SnippetSize)))
                .AsNoTracking() // Fast: no change tracking for read-only queries
                .Take(100)
                .ToListAsync(ct);

            // The matched ids are looked up again through ResolveDrawingSetRecordsAsync, and any
            // hit without a record there is dropped below.
            var records = await ResolveDrawingSetRecordsAsync(dc,
                matches.Select(it => it.RelatedId), ct);
            // The in-memory sort puts the results in rank order whatever row order the database
            // returned; with LINQ's OrderBy, a null Rank sorts before any number.
            return matches
                .OrderBy(match => match.Rank)
                .Select(match =>
                {
                    if (!records.TryGetValue(match.RelatedId, out var record))
                    {
                        return null;
                    }

                    // The highlighted snippet becomes the model's display text, and the plain
                    // snippet, filtered by FilterValid against SearchQuery, becomes its
                    // IdSnippets.
                    return new DrawingSetSearchListModel(record.Id, match.Match)
                    {
                        IdSnippets = new[] { match.Snippet }.FilterValid(SearchQuery)
                    };
                })
                .OfType<DrawingSetSearchListModel>()
                .ToList();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to resolve drawing sets");
            CrashHelper.TrackError(ex);
            return [];
        }
    }

    /// <summary>
    /// Matches the query against location names only, then maps each matching location to the
    /// drawing sets placed at it.
    /// </summary>
    private async Task<List<DrawingSetSearchListModel>> ResolveDrawingSetsWithMatchingLocationAsync(
        DbContext dc, CancellationToken ct)
    {
        try
        {
            ct.ThrowIfCancellationRequested();
            if (string.IsNullOrWhiteSpace(FtsSearchQuery))
            {
                return [];
            }

            // Snippet column index "0" selects the name column, the single column the query is
            // limited to.
            const string nameColumnIndex = "0"; // Only the name is allowed
            // GetSearchQueryForColumns restricts the full-text query to the name column.
            var searchQuery = GetSearchQueryForColumns(["name"]);

            // Take caps the hits at SqliteInChunkSize, so the id list used in the next query's
            // Contains filter stays within one chunk.
            var queryResults = await dc.Set<FTS_Location>()
                .Where(fts => fts.Match == searchQuery)
                .OrderByDescending(fts => fts.Rank)
                .Select(fts => new DrawingSetSeed(
                        fts.RowId,
                        fts.Rank,
                        DataContext.Snippet(fts.Match, nameColumnIndex, "<b>",
                            "</b>", "...", HighlightSize),
                        DataContext.Snippet(fts.Match, nameColumnIndex, string.Empty,
                            string.Empty, string.Empty, SnippetSize)))
                .AsNoTracking()
                .Take(AppConstants.SqliteInChunkSize)
                .ToListAsync(ct);

            // No location matched, so the drawing set query is skipped.
            if (queryResults.Count == 0)
            {
                return [];
            }

            var locationIds = queryResults.Select(it => it.RelatedId)
                .ToList();
            // Drawing sets need both a location and a root device here; the projection records
            // which location linked each one.
            var relationQuery = await dc.Set<DrawingSet>()
                .Where(drawingSet =>
                    drawingSet.SyncStatus.HasFlag(DataSyncStatus.IsReference) == false &&
                    drawingSet.LocationId.HasValue &&
                    drawingSet.RootDeviceId.HasValue &&
                    locationIds.Contains(drawingSet.LocationId.Value))
                .Select(drawingSet => new DrawingSetRelation(drawingSet.Id,
                    drawingSet.LocationId.Value))
                .AsNoTracking()
                .ToListAsync(ct);
            // The in-memory join yields one entry per drawing set and location pair, so a location
            // used by three drawing sets produces three matches carrying the same rank and
            // snippets.
            var matches = queryResults
                .Join(relationQuery,
                    fts => fts.RelatedId,
                    relation => relation.RelatedId,
                    (fts, relation) => new
                    {
                        fts,
                        relation
                    })
                .OrderByDescending(it => it.fts.Rank)
                .Select(it => new RelatedDrawingSetMatch(it.relation.DrawingSetId,
                    it.fts.Rank, it.fts.Match, it.fts.Snippet))
                .ToList();

            // The model keeps the drawing set's own name as its display text, puts the highlighted
            // location name into LocationName and the plain one into FieldSnippets.
            return await BuildDrawingSetModelsAsync(dc, matches, (record, match, query) =>
            {
                return new DrawingSetSearchListModel(record.Id, record.Name)
                {
                    FieldSnippets = new[] { match.Snippet }.FilterValid(query),
                    LocationName = match.Match
                };
            }, SearchQuery, ct);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to resolve drawing sets with matching location");
            CrashHelper.TrackError(ex);
            return [];
        }
    }

    /// <summary>
    /// Same steps as the location lookup, but against device names, linking each matching device to
    /// the drawing sets that use it as their root device.
    /// </summary>
    private async Task<List<DrawingSetSearchListModel>> ResolveDrawingSetsWithMatchingSystemElementRootAsync(
        DbContext dc, CancellationToken ct)
    {
        try
        {
            ct.ThrowIfCancellationRequested();
            if (string.IsNullOrWhiteSpace(FtsSearchQuery))
            {
                return [];
            }

            const string nameColumnIndex = "0"; // Only the name is allowed
            var searchQuery = GetSearchQueryForColumns(["name"]);

            var queryResults = await dc.Set<FTS_Device>()
                .Where(fts => fts.Match == searchQuery)
                .OrderByDescending(fts => fts.Rank)
                .Select(fts => new DrawingSetSeed(
                        fts.RowId,
                        fts.Rank,
                        DataContext.Snippet(fts.Match, nameColumnIndex, "<b>",
                            "</b>", "...", HighlightSize),
                        DataContext.Snippet(fts.Match, nameColumnIndex, string.Empty,
                            string.Empty, string.Empty, SnippetSize)))
                .AsNoTracking()
                .Take(AppConstants.SqliteInChunkSize)
                .ToListAsync(ct);

            if (queryResults.Count == 0)
            {
                return [];
            }

            var deviceIds = queryResults.Select(it => it.RelatedId)
                .ToList();
            // Only RootDeviceId links a drawing set here, so unlike the location lookup no
            // LocationId is required.
            var relationQuery = await dc.Set<DrawingSet>()
                .Where(drawingSet =>
                    drawingSet.SyncStatus.HasFlag(DataSyncStatus.IsReference) == false &&
                    drawingSet.RootDeviceId.HasValue &&
                    deviceIds.Contains(drawingSet.RootDeviceId.Value))
                .Select(drawingSet => new DrawingSetRelation(drawingSet.Id,
                    drawingSet.RootDeviceId!.Value))
                .AsNoTracking()
                .ToListAsync(ct);
            var matches = queryResults
                .Join(relationQuery,
                    fts => fts.RelatedId,
                    relation => relation.RelatedId,
                    (fts, relation) => new
                    {
                        fts,
                        relation
                    })
                .OrderByDescending(it => it.fts.Rank)
                .Select(it => new RelatedDrawingSetMatch(it.relation.DrawingSetId,
                    it.fts.Rank, it.fts.Match, it.fts.Snippet))
                .ToList();

            // RootDeviceName receives the highlighted device name, while the display text stays
            // the drawing set's name.
            return await BuildDrawingSetModelsAsync(dc, matches, (record, match, query) =>
            {
                return new DrawingSetSearchListModel(record.Id, record.Name)
                {
                    FieldSnippets = new[] { match.Snippet }.FilterValid(query),
                    RootDeviceName = match.Match
                };
            }, SearchQuery, ct);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to resolve drawing sets with matching system element root");
            CrashHelper.TrackError(ex);
            return [];
        }
    }

    /// <summary>
    /// Shared final step for the location and root device lookups: it fetches the drawing set
    /// records, orders the matches by rank, builds each model with createModel and keeps the first
    /// 100.
    /// </summary>
    private async Task<List<DrawingSetSearchListModel>> BuildDrawingSetModelsAsync(
        DbContext dc, IReadOnlyCollection<RelatedDrawingSetMatch> matches,
        Func<DrawingSetRecord, RelatedDrawingSetMatch, string, DrawingSetSearchListModel
        > createModel, string searchQuery, CancellationToken ct)
    {
        // Empty input returns without a records query.
        if (matches.Count == 0)
        {
            return [];
        }

        var drawingSets = await ResolveDrawingSetRecordsAsync(dc,
            matches.Select(it => it.DrawingSetId), ct);
        // Matches are sorted by ascending Rank, and those whose drawing set has no record turn
        // into null and are removed before Take(100), so the limit counts only real models.
        return matches
            .OrderBy(it => it.Rank)
            .Select(match =>
            {
                if (!drawingSets.TryGetValue(match.DrawingSetId, out var record))
                {
                    return null;
                }

                return createModel(record, match, searchQuery);
            })
            .Where(model => model != null)
            .Cast<DrawingSetSearchListModel>()
            .Take(100)
            .ToList();
    }

    /// <summary>
    /// Loads Id and Name for the given drawing set ids, keyed by Id, keeping only sets that are not
    /// reference data and have a root device.
    /// </summary>
    private async Task<Dictionary<long, DrawingSetRecord>> ResolveDrawingSetRecordsAsync(
        DbContext dc, IEnumerable<long> drawingSetIds, CancellationToken ct)
    {
        // Duplicates are removed first, so each id is queried only once.
        var ids = drawingSetIds.Distinct()
            .ToList();
        if (ids.Count == 0)
        {
            return [];
        }

        // Up to SqliteInChunkSize ids go into one query; larger lists are split so that no single
        // Contains filter exceeds that size.
        if (ids.Count <= AppConstants.SqliteInChunkSize)
        {
            return await dc.Set<DrawingSet>()
                .Where(it =>
                    it.SyncStatus.HasFlag(DataSyncStatus.IsReference) == false &&
                    it.RootDeviceId.HasValue &&
                    ids.Contains(it.Id))
                .Select(it => new DrawingSetRecord(it.Id, it.Name))
                .AsNoTracking()
                .ToDictionaryAsync(it => it.Id, ct);
        }

        var records = new Dictionary<long, DrawingSetRecord>();
        // When the ids number two and a half chunk sizes, Chunk yields three lists, the last
        // holding the remaining half chunk, and each list runs its own query.
        foreach (var chunk in ids.Chunk(AppConstants.SqliteInChunkSize))
        {
            // Cancellation is checked before each chunk query.
            ct.ThrowIfCancellationRequested();
            var chunkIds = chunk.ToList();
            var chunkRecords = await dc.Set<DrawingSet>()
                .Where(it =>
                    it.SyncStatus.HasFlag(DataSyncStatus.IsReference) == false &&
                    it.RootDeviceId.HasValue &&
                    chunkIds.Contains(it.Id))
                .Select(it => new DrawingSetRecord(it.Id, it.Name))
                .AsNoTracking()
                .ToListAsync(ct);
            foreach (var record in chunkRecords)
            {
                // TryAdd keeps the first record for an id instead of throwing if the same id comes
                // back twice.
                records.TryAdd(record.Id, record);
            }
        }

        return records;
    }
}
