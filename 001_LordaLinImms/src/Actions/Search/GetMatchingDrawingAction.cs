/*
 * Finds drawings that match a free-text query and returns them as search list models, capped at
 * 100 direct full-text hits. Execute first runs a full-text search on drawings. If that fills the
 * cap it stops. Otherwise it adds drawings whose drawing set, location or drawing set root device
 * matches, then drawings whose name matches the substring patterns. Each full-text path collects
 * ids and loads drawing records through ResolveDrawingRecordsAsync, which keeps only drawings
 * whose set has an enabled, non-reference root device with a materialized path. Each resolver
 * catches failures in its query block, logs and tracks them, and yields an empty result, so one
 * failing path does not discard the others.
 */
using System.Diagnostics;
using LordaLin.Imms.Actions.Search.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Search;


/// <summary>
/// One instance serves one query. The constructor passes the query text and optional delimiters to
/// SearchAction, and Execute runs the whole search against a DataContext.
/// </summary>
public class GetMatchingDrawingAction : SearchAction, IDataAction<ICollection<DrawingSearchListModel>>
{
    /// <summary>
    /// Supplies the TypeName value for each structured log message that Execute writes.
    /// </summary>
    private const string TypeName = nameof(GetMatchingDrawingAction);

    private readonly ILogger logger = Logging.GetLogger<GetMatchingDrawingAction>();

    public GetMatchingDrawingAction(string searchQuery, char[]? delimiters = null)
        : base(searchQuery, delimiters)
    {
    }

    /// <summary>
    /// Returns the union of all search paths as a set. Adding a model that is already present
    /// leaves the set unchanged.
    /// </summary>
    public async Task<ICollection<DrawingSearchListModel>> Execute(DataContext dc, CancellationToken ct = default)
    {
        // A null context throws before anything is logged or timed, and a cancelled token stops
        // the search before any query runs.
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // With no drawings at all, the search returns an empty list without running any full-text
        // or substring query.
        if (!await dc.Set<Drawing>().AnyAsync(ct))
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
            return [];
        }

        // Converting to a set means the count below is taken after models that compare equal have
        // been collapsed.
        var matchingDrawings = (await ResolveDrawingsAsync(dc, ct)).ToHashSet();
        var directMatchCount = matchingDrawings.Count;
        // 100 is the same cap as the Take(100) in ResolveDrawingsAsync. When the direct hits reach
        // it, the related and substring searches are skipped.
        if (matchingDrawings.Count == 100)
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
            return matchingDrawings;
        }

        // The three related searches each return at most 100 models. None of them is limited by
        // the slots the direct hits left.
        matchingDrawings.UnionWith(await ResolveDrawingsWithMatchingDrawingSetAsync(dc, ct));
        matchingDrawings.UnionWith(await ResolveDrawingsWithMatchingLocationAsync(dc, ct));
        matchingDrawings.UnionWith(await ResolveDrawingsWithMatchingSystemElementRootAsync(dc, ct));
        // The exclusion ids are read after the three unions, so the substring search skips
        // drawings found by any earlier path. Its budget counts only the direct hits: 37 direct
        // hits leave 100 - 37 = 63 substring results.
        matchingDrawings.UnionWith(await ResolveDrawingsBySubstringAsync(dc, matchingDrawings.Select(model => model.Id).ToHashSet(), 100 - directMatchCount, ct));
        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
        return matchingDrawings;
    }

    /// <summary>
    /// Returns up to count drawings whose name matches every substring pattern and whose id is not
    /// in excludedIds. These are marked as identity substring matches.
    /// </summary>
    private async Task<ISet<DrawingSearchListModel>> ResolveDrawingsBySubstringAsync(DbContext dc, ISet<long> excludedIds, int count, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        // When CanSearchSubstrings rejects the budget, no query is built and the result is an
        // empty set.
        if (!CanSearchSubstrings(count))
        {
            return new HashSet<DrawingSearchListModel>();
        }

        try
        {
            // The exclusion ids pass through LimitExcludedIds before the query filters on them
            // with Contains.
            var boundedExclusions = LimitExcludedIds(excludedIds);
            // These are the same validity joins as in ResolveDrawingRecordsAsync: the drawing
            // needs a set, the set needs a root device, and that device must be enabled, not a
            // reference, and have a materialized path.
            var matches = dc.Set<Drawing>()
                .Where(drawing => drawing.DrawingSetId.HasValue && !boundedExclusions.Contains(drawing.Id))
                .Join(
                    dc.Set<DrawingSet>().Where(ds => ds.RootDeviceId.HasValue),
                    drawing => drawing.DrawingSetId,
                    drawingSet => drawingSet.Id,
                    (drawing, drawingSet) => new { drawing, drawingSet })
                .Join(
                    dc.Set<Device>().Where(dev => !dev.Disabled && !dev.SyncStatus.HasFlag(DataSyncStatus.IsReference) && dev.MaterializedPath != null),
                    joined => joined.drawingSet.RootDeviceId,
                    device => (long?)device.Id,
                    (joined, device) => new { joined.drawing.Id, joined.drawing.Name });
            // Each pattern adds another Where, so a name must match all patterns. Each LIKE uses
            // LikeEscapeCharacter as its escape character.
            foreach (var pattern in SubstringPatterns)
            {
                matches = matches.Where(match => EF.Functions.Like(match.Name, pattern, LikeEscapeCharacter));
            }

            // Ordering by Id before Take makes the choice of which count rows are returned
            // repeatable between runs.
            var substringMatches = await matches
                .OrderBy(match => match.Id)
                .Take(count)
                .AsNoTracking()
                .ToListAsync(ct);

            return substringMatches
                .Select(match =>
                {
                    // The display text comes from HighlightSubstring over QueryFragments. The
                    // snippet is the plain name, kept only if FilterValid accepts it against
                    // SearchQuery.
                    return new DrawingSearchListModel(match.Id, HighlightSubstring(match.Name, QueryFragments))
                    {
                        IdSnippets = new[] { match.Name }.FilterValid(SearchQuery),
                        IsIdentitySubstringMatch = true
                    };
                })
                .ToHashSet();
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Cancellation raised through ct reaches Execute. Any other exception, including a
            // cancellation not raised by ct, is handled below.
            throw;
        }
        catch (Exception ex)
        {
            // A failure here yields an empty set, so the results already gathered by Execute are
            // still returned.
            logger.LogError(ex, "Failed to resolve drawings by identity substring");
            CrashHelper.TrackError(ex);
            return new HashSet<DrawingSearchListModel>();
        }
    }

    /// <summary>
    /// Full-text search over drawings themselves. It returns up to 100 models in ascending Rank
    /// order, each built from a highlighted match and a plain snippet.
    /// </summary>
    private async Task<List<DrawingSearchListModel>> ResolveDrawingsAsync(DbContext dc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // A blank full-text query would not be a usable MATCH expression, so this path returns
        // nothing. The three related searches apply the same check.
        if (string.IsNullOrWhiteSpace(FtsSearchQuery))
        {
            return [];
        }

        try
        {
            // This query is only composed here, not run. It becomes part of the full-text query
            // below, so invalid drawings are dropped inside the database before the 100-row cap.
            var validDrawingIds = dc.Set<Drawing>()
                .Where(drawing => drawing.DrawingSetId.HasValue)
                .Join(
                    dc.Set<DrawingSet>().Where(ds => ds.RootDeviceId.HasValue),
                    drawing => drawing.DrawingSetId,
                    drawingSet => drawingSet.Id,
                    (drawing, drawingSet) => new { drawing, drawingSet })
                .Join(
                    dc.Set<Device>().Where(dev => !dev.Disabled && !dev.SyncStatus.HasFlag(DataSyncStatus.IsReference) && dev.MaterializedPath != null),
                    joined => joined.drawingSet.RootDeviceId,
                    device => (long?)device.Id,
                    (joined, device) => joined.drawing.Id);

            // The join can drop the rank order produced before it, which is why the rows are
            // ordered by rank again after the join and in memory below. Take(100) caps the
            // full-text hits to the overall result limit.
            var drawingMatches = await dc.Set<FTS_Drawing>().Where(fts => fts.Match == FtsSearchQuery)
                .OrderBy(fts => fts.Rank)
                .Join(
                    validDrawingIds,
                    fts => fts.RowId,
                    drawingId => drawingId,
                    (fts, drawingId) => new { fts, drawingId })
                .OrderBy(joined => joined.fts.Rank)
                .Take(100)
                .Select(joined => new RelatedDrawingSeed(
                        joined.drawingId,
                        joined.fts.Rank,
                        DataContext.Snippet(joined.fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
                        DataContext.Snippet(joined.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
                .AsNoTracking()
                .ToListAsync(ct);

            // Records are reloaded by id so that only drawings passing the validity joins get a
            // model. Any match with no record becomes null and is removed by OfType.
            var drawings = await ResolveDrawingRecordsAsync(dc, drawingMatches.Select(it => it.RelatedId), ct);

            // The in-memory sort restores rank order after the record lookup. A null Rank sorts
            // before any value.
            return drawingMatches
                .OrderBy(it => it.Rank)
                .Select(match => drawings.TryGetValue(match.RelatedId, out var drawing)
                    ? new DrawingSearchListModel(drawing.Id, match.Match)
                    {
                        IdSnippets = new[] { match.Snippet }.FilterValid(SearchQuery)
                    }
                    : null)
                .OfType<DrawingSearchListModel>()
                .ToList();
        }
        catch (Exception ex)
        {
            // Any failure, including cancellation during the queries, produces an empty list here.
            logger.LogError(ex, "Failed to resolve drawings");
            CrashHelper.TrackError(ex);
            return [];
        }
    }

    /// <summary>
    /// Finds drawings that belong to a drawing set matching the full-text query. Each model carries
    /// the drawing's own name and the highlighted set text as DrawingSetName.
    /// </summary>
    private async Task<List<DrawingSearchListModel>> ResolveDrawingsWithMatchingDrawingSetAsync(DbContext dc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        if (string.IsNullOrWhiteSpace(FtsSearchQuery))
        {
            return [];
        }

        try
        {
            // Capping the matches at SqliteInChunkSize keeps the id list used in Contains below
            // within one chunk.
            var drawingSetMatches = await dc.Set<FTS_DrawingSet>().Where(it => it.Match == FtsSearchQuery)
                .OrderByDescending(fts => fts.Rank)
                .Select(fts => new RelatedDrawingSeed(
                    fts.RowId,
                    fts.Rank,
                    DataContext.Snippet(fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
                    DataContext.Snippet(fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
                .Take(AppConstants.SqliteInChunkSize)
                .AsNoTracking()
                .ToListAsync(ct);

            // With no matching set, the drawing lookup and record load are skipped.
            if (drawingSetMatches.Count == 0)
            {
                return [];
            }

            var drawingSetIds = drawingSetMatches.Select(it => it.RelatedId).ToList();
            // This lookup does not check device validity. BuildDrawingModelsAsync drops invalid
            // drawings when it loads their records.
            var drawingRelations = await dc.Set<Drawing>()
                .Where(drawing => drawing.DrawingSetId.HasValue && drawingSetIds.Contains(drawing.DrawingSetId.Value))
                .Select(drawing => new DrawingRelation(drawing.Id, drawing.DrawingSetId!.Value))
                .AsNoTracking()
                .ToListAsync(ct);

            // The in-memory join yields one match per drawing in a matched set. A set with three
            // drawings gives three matches that share the set's rank and snippets.
            var drawingMatches = drawingSetMatches
                .Join(
                    drawingRelations,
                    fts => fts.RelatedId,
                    relation => relation.RelatedId,
                    (fts, relation) => new { fts, relation })
                .OrderByDescending(a => a.fts.Rank)
                .Select(a => new RelatedDrawingMatch(a.relation.DrawingId, a.fts.Rank, a.fts.Match, a.fts.Snippet))
                .ToList();

            // The delegate fills the set-specific fields. The shared helper does the record
            // lookup, ordering and 100-item cap.
            return await BuildDrawingModelsAsync(
                dc,
                drawingMatches,
                (drawing, match, query) => new DrawingSearchListModel(drawing.Id, drawing.Name)
                {
                    FieldSnippets = new[] { match.Snippet }.FilterValid(query),
                    DrawingSetName = match.Match
                },
                SearchQuery,
                ct);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to resolve drawings with matching drawing set");
            CrashHelper.TrackError(ex);
            return [];
        }
    }

    /// <summary>
    /// Finds drawings whose location name matches. Reference drawings and drawings without a
    /// location or drawing set are excluded before the records are loaded.
    /// </summary>
    private async Task<List<DrawingSearchListModel>> ResolveDrawingsWithMatchingLocationAsync(DbContext dc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        if (string.IsNullOrWhiteSpace(FtsSearchQuery))
        {
            return [];
        }

        // This restricts the full-text query to the name column. The Snippet calls use the column
        // value given in nameColumnIndex.
        var searchQuery = GetSearchQueryForColumns(["name"]);
        var nameColumnIndex = "0";

        try
        {
            var locationMatches = (await dc.Set<FTS_Location>()
                .Where(it => it.Match == searchQuery)
                .OrderByDescending(fts => fts.Rank)
                .Select(fts => new RelatedDrawingSeed(
                    fts.RowId,
                    fts.Rank,
                    DataContext.Snippet(fts.Match, nameColumnIndex, "<b>", "</b>", "...", HighlightSize),
                    DataContext.Snippet(fts.Match, nameColumnIndex, string.Empty, string.Empty, string.Empty, SnippetSize)))
                .Take(AppConstants.SqliteInChunkSize)
                .AsNoTracking()
                .ToListAsync(ct))
                .ToList();

            if (locationMatches.Count == 0)
            {
                return [];
            }

            var locationIds = locationMatches.Select(it => it.RelatedId).ToList();
            // Each drawing has at most one LocationId, so a drawing is related to at most one
            // matched location here.
            var drawingRelations = await dc.Set<Drawing>()
                .Where(drawing =>
                    !drawing.SyncStatus.HasFlag(DataSyncStatus.IsReference) &&
                    drawing.LocationId.HasValue &&
                    drawing.DrawingSetId.HasValue &&
                    locationIds.Contains(drawing.LocationId.Value))
                .Select(drawing => new DrawingRelation(drawing.Id, drawing.LocationId!.Value))
                .AsNoTracking()
                .ToListAsync(ct);

            // Only location hits that have at least one drawing survive the join. Their
            // highlighted text becomes LocationName.
            var drawingMatches = locationMatches
                .Join(drawingRelations,
                    fts => fts.RelatedId,
                    relation => relation.RelatedId,
                    (fts, relation) => new { fts, relation })
                .OrderByDescending(a => a.fts.Rank)
                .Select(a => new RelatedDrawingMatch(a.relation.DrawingId, a.fts.Rank, a.fts.Match, a.fts.Snippet))
                .ToList();

            return await BuildDrawingModelsAsync(
                dc,
                drawingMatches,
                (drawing, match, query) => new DrawingSearchListModel(drawing.Id, drawing.Name)
                {
                    FieldSnippets = new[] { match.Snippet }.FilterValid(query),
                    LocationName = match.Match
                },
                SearchQuery,
                ct);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to resolve drawings with matching location");
            CrashHelper.TrackError(ex);
            return [];
        }
    }

    /// <summary>
    /// Finds drawings whose drawing set's root device has a name matching the query. The
    /// highlighted device name becomes RootDeviceName.
    /// </summary>
    private async Task<List<DrawingSearchListModel>> ResolveDrawingsWithMatchingSystemElementRootAsync(DbContext dc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        if (string.IsNullOrWhiteSpace(FtsSearchQuery))
        {
            return [];
        }

        var searchQuery = GetSearchQueryForColumns(["name"]);
        var nameColumnIndex = "0";

        try
        {
            // Device hits are capped at SqliteInChunkSize because their ids feed the Contains
            // filter on the drawing sets.
            var deviceMatches = (await dc.Set<FTS_Device>()
                .Where(it => it.Match == searchQuery)
                .OrderByDescending(fts => fts.Rank)
                .Select(fts => new RelatedDrawingSeed(
                    fts.RowId,
                    fts.Rank,
                    DataContext.Snippet(fts.Match, nameColumnIndex, "<b>", "</b>", "...", HighlightSize),
                    DataContext.Snippet(fts.Match, nameColumnIndex, string.Empty, string.Empty, string.Empty, SnippetSize)))
                .Take(AppConstants.SqliteInChunkSize)
                .AsNoTracking()
                .ToListAsync(ct))
                .ToList();

            if (deviceMatches.Count == 0)
            {
                return [];
            }

            var deviceIds = deviceMatches.Select(it => it.RelatedId).ToList();
            // The relation links each drawing to its set's root device id, so it can be joined
            // back to the device hit that caused it.
            var drawingRelations = await dc.Set<Drawing>()
                .Where(drawing => drawing.DrawingSetId.HasValue)
                .Join(
                    dc.Set<DrawingSet>()
                        .Where(drawingSet => drawingSet.RootDeviceId.HasValue && deviceIds.Contains(drawingSet.RootDeviceId.Value)),
                    drawing => drawing.DrawingSetId,
                    drawingSet => drawingSet.Id,
                    (drawing, drawingSet) => new DrawingRelation(drawing.Id, drawingSet.RootDeviceId!.Value))
                .AsNoTracking()
                .ToListAsync(ct);

            var drawingMatches = deviceMatches
                .Join(drawingRelations,
                    fts => fts.RelatedId,
                    relation => relation.RelatedId,
                    (fts, relation) => new { fts, relation })
                .OrderByDescending(a => a.fts.Rank)
                .Select(a => new RelatedDrawingMatch(a.relation.DrawingId, a.fts.Rank, a.fts.Match, a.fts.Snippet))
                .ToList();

            return await BuildDrawingModelsAsync(
                dc,
                drawingMatches,
                (drawing, match, query) => new DrawingSearchListModel(drawing.Id, drawing.Name)
                {
                    FieldSnippets = new[] { match.Snippet }.FilterValid(query),
                    RootDeviceName = match.Match
                },
                SearchQuery,
                ct);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to resolve drawings with matching system element root");
            CrashHelper.TrackError(ex);
            return [];
        }
    }

    /// <summary>
    /// Turns related matches into models. It loads their valid drawing records, orders them by
    /// ascending Rank, lets createModel fill the path-specific fields, and keeps at most 100.
    /// </summary>
    private async Task<List<DrawingSearchListModel>> BuildDrawingModelsAsync(
        DbContext dc,
        IReadOnlyCollection<RelatedDrawingMatch> matches,
        Func<DrawingRecord, RelatedDrawingMatch, string, DrawingSearchListModel> createModel,
        string searchQuery,
        CancellationToken ct)
    {
        // With no matches, no record query is issued.
        if (matches.Count == 0)
        {
            return [];
        }

        // Distinct drawing ids are loaded once, even when several matches point to the same
        // drawing.
        var drawings = await ResolveDrawingRecordsAsync(dc, matches.Select(it => it.DrawingId), ct);

        // The cap of 100 is applied after invalid drawings are dropped, so it counts only models
        // that were actually built.
        return matches
            .OrderBy(it => it.Rank)
            .Select(match =>
            {
                // A match whose drawing failed the validity joins becomes null and is filtered out
                // by OfType.
                return drawings.TryGetValue(match.DrawingId, out var drawing)
                    ? createModel(drawing, match, searchQuery)
                    : null;
            })
            .OfType<DrawingSearchListModel>()
            .Take(100)
            .ToList();
    }

    /// <summary>
    /// Loads the id and name of each requested drawing that passes the validity joins, keyed by id.
    /// Ids that fail the joins are simply absent from the dictionary.
    /// </summary>
    private async Task<Dictionary<long, DrawingRecord>> ResolveDrawingRecordsAsync(DbContext dc, IEnumerable<long> drawingIds, CancellationToken ct)
    {
        // Duplicates are removed first, so the single-query path cannot produce the same key twice
        // from repeated input ids.
        var ids = drawingIds.Distinct().ToList();
        if (ids.Count == 0)
        {
            return [];
        }

        // Up to SqliteInChunkSize ids fit in one Contains query. Larger lists fall through to the
        // chunked loop.
        if (ids.Count <= AppConstants.SqliteInChunkSize)
        {
            return await dc.Set<Drawing>()
                .Where(drawing => ids.Contains(drawing.Id) && drawing.DrawingSetId.HasValue)
                .Join(
                    dc.Set<DrawingSet>().Where(ds => ds.RootDeviceId.HasValue),
                    drawing => drawing.DrawingSetId,
                    drawingSet => drawingSet.Id,
                    (drawing, drawingSet) => new { drawing, drawingSet })
                .Join(
                    dc.Set<Device>().Where(dev => !dev.Disabled && !dev.SyncStatus.HasFlag(DataSyncStatus.IsReference) && dev.MaterializedPath != null),
                    joined => joined.drawingSet.RootDeviceId,
                    device => (long?)device.Id,
                    (joined, device) => new DrawingRecord(joined.drawing.Id, joined.drawing.Name))
                .AsNoTracking()
                .ToDictionaryAsync(drawing => drawing.Id, ct);
        }

        var drawings = new Dictionary<long, DrawingRecord>();
        // Each chunk holds at most SqliteInChunkSize ids. If the chunk size were 500, 1,200 ids
        // would be loaded in queries of 500, 500 and 200.
        foreach (var chunk in ids.Chunk(AppConstants.SqliteInChunkSize))
        {
            // Cancellation is checked between chunks, in addition to the token passed to each
            // query.
            ct.ThrowIfCancellationRequested();
            var chunkIds = chunk.ToList();

            var loaded = await dc.Set<Drawing>()
                .Where(drawing => chunkIds.Contains(drawing.Id) && drawing.DrawingSetId.HasValue)
                .Join(
                    dc.Set<DrawingSet>().Where(ds => ds.RootDeviceId.HasValue),
                    drawing => drawing.DrawingSetId,
                    drawingSet => drawingSet.Id,
                    (drawing, drawingSet) => new { drawing, drawingSet })
                .Join(
                    dc.Set<Device>().Where(dev => !dev.Disabled && !dev.SyncStatus.HasFlag(DataSyncStatus.IsReference) && dev.MaterializedPath != null),
                    joined => joined.drawingSet.RootDeviceId,
                    device => (long?)device.Id,
                    (joined, device) => new DrawingRecord(joined.drawing.Id, joined.drawing.Name))
                .AsNoTracking()
                .ToListAsync(ct);

            foreach (var drawing in loaded)
            {
                // TryAdd keeps the first record for an id and ignores any later duplicate instead
                // of throwing.
                drawings.TryAdd(drawing.Id, drawing);
            }
        }

        return drawings;
    }

    /// <summary>
    /// Holds the minimal drawing data that the models need: its id and name.
    /// </summary>
    private sealed record DrawingRecord(long Id, string Name);

    /// <summary>
    /// Holds one full-text hit on a drawing, drawing set, location or device: the row id, its rank,
    /// the highlighted text and the plain snippet.
    /// </summary>
    private sealed record RelatedDrawingSeed(long RelatedId, double? Rank, string Match, string Snippet);

    /// <summary>
    /// Holds a related hit that has been mapped to a concrete drawing id, keeping the rank and both
    /// snippets of the hit.
    /// </summary>
    private sealed record RelatedDrawingMatch(long DrawingId, double? Rank, string Match, string Snippet);

    /// <summary>
    /// Pairs a drawing id with the id of the set, location or root device that links it to a
    /// full-text hit.
    /// </summary>
    private sealed record DrawingRelation(long DrawingId, long RelatedId);
}
