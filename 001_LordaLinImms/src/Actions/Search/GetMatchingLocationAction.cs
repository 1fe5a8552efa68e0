/*
 * Searches locations for a query in three passes and merges the results into one collection of
 * list models. Execute first runs a full-text match over location rows, then a full-text match
 * over location types mapped back to the locations that carry those types, then a LIKE pass over
 * names that skips IDs the earlier passes already found. Every pass drops rows whose sync status
 * has the IsReference flag, and on an error it logs, reports and returns an empty result, so the
 * other passes can still contribute. ID lookups go through ResolveLocationRecordsAsync, which
 * splits long ID lists into chunks of AppConstants.SqliteInChunkSize.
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
/// The query text and delimiters go to SearchAction, which supplies the FtsSearchQuery,
/// SubstringPatterns and QueryFragments values used by the passes below.
/// </summary>
public class GetMatchingLocationAction
    (string searchQuery, char[]? delimiters = null)
    : SearchAction(searchQuery, delimiters), IDataAction<ICollection<LocationSearchListModel>>
{
    private readonly ILogger logger = Diagnostics.Logging.GetLogger<GetMatchingLocationAction>();

    private const string TypeName = nameof(GetMatchingLocationAction);

    /// <summary>
    /// Throws on a null context and on a token that is already cancelled; the elapsed time since
    /// the first timestamp is logged at each of the three exits.
    /// </summary>
    public async Task<ICollection<LocationSearchListModel>> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // An empty Location table ends the search before any full-text or LIKE query runs.
        if (!await dc.Set<Location>().AnyAsync(ct))
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
                StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

            return [];
        }

        var matchingLocations = await ResolveLocationsAsync(dc, ct);
        var directMatchCount = matchingLocations.Count;

        // The direct pass is capped at 100 twice, by Take(100) in the SQL and again in
        // BuildLocationModelsAsync, so a count of exactly 100 means the cap was reached and the
        // type and substring passes are skipped.
        if (matchingLocations.Count is 100)
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
                StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

            return matchingLocations;
        }

        // UnionWith keeps only one of any two models that LocationSearchListModel's equality
        // treats as equal.
        matchingLocations.UnionWith(await ResolveLocationsWithMatchingTypeAsync(dc, ct));

        // The substring budget counts only the direct matches, not the type matches added just
        // before it. With 40 direct and 30 type matches it asks for 60 more, so the total can
        // exceed 100. The IDs found so far are passed as exclusions, so those locations are not
        // matched again.
        matchingLocations.UnionWith(await ResolveLocationsBySubstringAsync(dc,
            matchingLocations.Select(model => model.Id).ToHashSet(),
            100 - directMatchCount, ct));

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
            StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        return matchingLocations;
    }

    private async Task<ISet<LocationSearchListModel>> ResolveLocationsBySubstringAsync(
        DbContext dc,
        ISet<long> excludedIds,
        int count,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // A count that CanSearchSubstrings rejects returns an empty set without touching the
        // database.
        if (!CanSearchSubstrings(count))
            return new HashSet<LocationSearchListModel>();

        try
        {
            // The exclusion list goes through LimitExcludedIds before it is sent to SQL as an IN
            // list.
            var boundedExclusions = LimitExcludedIds(excludedIds);

            var query = dc.Set<Location>()
                .Where(location =>
                    !location.SyncStatus.HasFlag(DataSyncStatus.IsReference) &&
                    !boundedExclusions.Contains(location.Id));

            // Each pattern adds another Where, so a name must match every pattern, not just one of
            // them.
            foreach (var pattern in SubstringPatterns)
                query = query.Where(location => EF.Functions.Like(location.Name, pattern, LikeEscapeCharacter));

            // Only Id and Name are loaded. Ordering by Id before Take makes the same data and
            // query give the same subset each time.
            var matches = await query
                .Select(location => new
                {
                    location.Id,
                    location.Name
                })
                .OrderBy(match => match.Id)
                .Take(count)
                .AsNoTracking()
                .ToListAsync(ct);

            return matches.Select(match =>
            {
                // The shown name comes from HighlightSubstring over the query fragments, and
                // IsIdentitySubstringMatch marks these models as coming from this pass.
                return new LocationSearchListModel(match.Id, HighlightSubstring(match.Name, QueryFragments))
                {
                    IdSnippets = new[] { match.Name }.FilterValid(SearchQuery),
                    IsIdentitySubstringMatch = true
                };
            }).ToHashSet();
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // A cancellation that the caller asked for propagates; the general catch below turns
            // any other exception into an empty set.
            throw;
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "Failed to resolve locations by identity substring");
            CrashHelper.TrackError(exception);

            return new HashSet<LocationSearchListModel>();
        }
    }

    /// <summary>
    /// Direct full-text pass: ranked FTS rows are joined to their non-reference Location rows and
    /// turned into models with highlighted and plain snippets for each column.
    /// </summary>
    private async Task<ISet<LocationSearchListModel>> ResolveLocationsAsync(
        DbContext dc,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // A blank FTS query yields no matches without running SQL.
        if (string.IsNullOrWhiteSpace(FtsSearchQuery))
            return new HashSet<LocationSearchListModel>();

        try
        {
            // FTS RowId is joined to Location.Id. Columns "0" to "4" feed name, description,
            // address 1, address 2 and zip code in that order. For each column a highlighted
            // variant wraps the matched text in <b></b> with "..." as the ellipsis, and a plain
            // variant uses empty markers.
            var matches = await dc.Set<FTS_Location>()
                .Where(it => it.Match == FtsSearchQuery)
                .OrderBy(fts => fts.Rank)
                .Join(dc.Set<Location>()
                        .Where(location => !location.SyncStatus.HasFlag(DataSyncStatus.IsReference)),
                    fts => fts.RowId,
                    location => location.Id,
                    (fts, location) => new DirectLocationMatch(
                        location.Id,
                        fts.Rank,
                        DataContext.Snippet(fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
                        DataContext.Snippet(fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize),
                        DataContext.Snippet(fts.Match, "1", "<b>", "</b>", "...", HighlightSize),
                        DataContext.Snippet(fts.Match, "1", string.Empty, string.Empty, string.Empty, SnippetSize),
                        DataContext.Snippet(fts.Match, "2", "<b>", "</b>", "...", HighlightSize),
                        DataContext.Snippet(fts.Match, "2", string.Empty, string.Empty, string.Empty, SnippetSize),
                        DataContext.Snippet(fts.Match, "3", "<b>", "</b>", "...", HighlightSize),
                        DataContext.Snippet(fts.Match, "3", string.Empty, string.Empty, string.Empty, SnippetSize),
                        DataContext.Snippet(fts.Match, "4", "<b>", "</b>", "...", HighlightSize),
                        DataContext.Snippet(fts.Match, "4", string.Empty, string.Empty, string.Empty, SnippetSize)))
                .Take(100)
                .AsNoTracking()
                .ToListAsync(ct);

            // Names are looked up again through ResolveLocationRecordsAsync. The model takes its
            // Id from that record and its Name from the highlighted name snippet, and every
            // snippet is passed through FilterValid against the raw query.
            return await BuildLocationModelsAsync(
                dc,
                matches,
                static (record, match, query) => new LocationSearchListModel(record.Id, match.NameMatch)
                {
                    IdSnippets = new[] { match.NameSnippet }.FilterValid(query),
                    FieldSnippets = new[]
                        {
                            match.DescriptionSnippet,
                            match.Address1Snippet,
                            match.Address2Snippet,
                            match.ZipCodeSnippet
                        }
                        .FilterValid(query),
                    Description = match.DescriptionMatch,
                    Address1 = match.Address1Match,
                    Address2 = match.Address2Match,
                    ZipCode = match.ZipCodeMatch
                },
                SearchQuery,
                ct);
        }
        catch (Exception exception)
        {
            // This catch also takes OperationCanceledException, so a cancel during this pass gives
            // an empty set instead of propagating.
            logger.LogError(exception, "Failed to resolve locations");
            CrashHelper.TrackError(exception);

            return new HashSet<LocationSearchListModel>();
        }
    }

    /// <summary>
    /// Type pass: finds location types whose FTS row matches, then returns up to 100 non-reference
    /// locations of those types, labelled with the matched type text.
    /// </summary>
    private async Task<List<LocationSearchListModel>> ResolveLocationsWithMatchingTypeAsync(
        DbContext dc,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        if (string.IsNullOrWhiteSpace(FtsSearchQuery))
            return [];

        try
        {
            // Taking at most AppConstants.SqliteInChunkSize type rows keeps the typeIds list small
            // enough for the single IN query that follows.
            var typeMatches = await dc.Set<FTS_LocationType>()
                .Where(it => it.Match == FtsSearchQuery)
                .OrderBy(fts => fts.Rank)
                .Select(fts => new LocationTypeSeed(
                    fts.RowId,
                    fts.Rank,
                    DataContext.Snippet(fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
                    DataContext.Snippet(fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
                .Take(AppConstants.SqliteInChunkSize)
                .AsNoTracking()
                .ToListAsync(ct);

            if (typeMatches.Count is 0)
                return [];

            var typeIds = typeMatches.Select(fts => fts.TypeId).ToList();

            // This query has no row limit, so it loads every non-reference location whose TypeId
            // is in the matched set.
            var relationMatches = await dc.Set<Location>()
                .Where(location =>
                    location.TypeId.HasValue &&
                    !location.SyncStatus.HasFlag(DataSyncStatus.IsReference) &&
                    typeIds.Contains(location.TypeId!.Value))
                .Select(location => new LocationTypeRelation(
                    location.Id,
                    location.TypeId!.Value))
                .AsNoTracking()
                .ToListAsync(ct);

            // The join runs in memory and fans out. A type matched with rank r and held by three
            // locations yields three entries, each carrying rank r and that type's snippet,
            // ordered by ascending rank.
            var joinedMatches = typeMatches
                .Join(relationMatches,
                    fts => fts.TypeId,
                    relation => relation.TypeId,
                    (fts, relation) => new { fts, relation })
                .OrderBy(a => a.fts.Rank)
                .Select(a => new LocationTypeMatch(
                    a.relation.LocationId,
                    a.fts.Rank,
                    a.fts.Match,
                    a.fts.Snippet))
                .ToList();

            // Re-reading the records supplies the names, and it drops any location that is not
            // returned by this query.
            var records = await ResolveLocationRecordsAsync(
                dc,
                joinedMatches.Select(it => it.LocationId),
                ct);

            return joinedMatches
                .Select(match =>
                {
                    // An entry whose location was not returned becomes null, and OfType then
                    // filters it out before the cap of 100.
                    if (!records.TryGetValue(match.LocationId, out var location))
                        return null;

                    return new LocationSearchListModel(location.Id, location.Name)
                    {
                        FieldSnippets = new[] { match.Snippet }.FilterValid(SearchQuery),
                        TypeName = match.Match
                    };
                })
                .OfType<LocationSearchListModel>()
                .Take(100)
                .ToList();
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "Failed to resolve locations with matching type");
            CrashHelper.TrackError(exception);

            return [];
        }
    }

    /// <summary>
    /// Shared by any match type through ILocationMatch. It loads records for the distinct IDs,
    /// sorts matches by descending rank, builds models only for IDs with a record, and keeps at
    /// most 100.
    /// </summary>
    private async Task<ISet<LocationSearchListModel>> BuildLocationModelsAsync<TMatch>(
        DbContext dc,
        IReadOnlyCollection<TMatch> matches,
        Func<LocationRecord, TMatch, string, LocationSearchListModel> createModel,
        string? searchQuery,
        CancellationToken ct)
        where TMatch : ILocationMatch
    {
        if (matches.Count is 0)
            return new HashSet<LocationSearchListModel>();

        var records = await ResolveLocationRecordsAsync(
            dc,
            matches.Select(it => it.LocationId).Distinct(),
            ct);

        if (records.Count is 0)
            return new HashSet<LocationSearchListModel>();

        // The null-forgiving operator passes searchQuery on as it is, even if it is null.
        return matches
            .OrderByDescending(it => it.Rank)
            .Select(match => records.TryGetValue(match.LocationId, out var location)
                ? createModel(location, match, searchQuery!)
                : null)
            .OfType<LocationSearchListModel>()
            .Take(100)
            .ToHashSet();
    }

    /// <summary>
    /// Returns a map from Id to record for the distinct, non-reference locations found. An empty
    /// input returns an empty map without a query.
    /// </summary>
    private async Task<Dictionary<long, LocationRecord>> ResolveLocationRecordsAsync(
        DbContext dc,
        IEnumerable<long> locationIds,
        CancellationToken ct)
    {
        var ids = locationIds.Distinct().ToList();

        if (ids.Count is 0)
            return [];

        // Up to one chunk size is handled by a single IN query that goes straight into a
        // dictionary.
        if (ids.Count <= AppConstants.SqliteInChunkSize)
            return await dc.Set<Location>()
                .Where(location =>
                    ids.Contains(location.Id) &&
                    !location.SyncStatus.HasFlag(DataSyncStatus.IsReference))
                .Select(location => new LocationRecord(location.Id, location.Name))
                .AsNoTracking()
                .ToDictionaryAsync(location => location.Id, ct);

        var records = new Dictionary<long, LocationRecord>();

        // Longer lists are split into chunks, one query each, and cancellation is checked between
        // chunks. A list 2.5 chunk sizes long makes three queries, the last one half full.
        foreach (var chunk in ids.Chunk(AppConstants.SqliteInChunkSize))
        {
            ct.ThrowIfCancellationRequested();

            var chunkIds = chunk.ToList();

            var chunkRecords =
                await dc.Set<Location>()
                    .Where(location =>
                        chunkIds.Contains(location.Id) &&
                        !location.SyncStatus.HasFlag(DataSyncStatus.IsReference))
                    .Select(location => new LocationRecord(location.Id, location.Name))
                    .AsNoTracking()
                    .ToListAsync(ct);

            // TryAdd keeps the first record for an Id instead of throwing on a duplicate key.
            foreach (var location in chunkRecords)
                records.TryAdd(location.Id, location);
        }

        return records;
    }

    /// <summary>
    /// Id and name only, the minimum the passes need to build list models.
    /// </summary>
    private sealed record LocationRecord(long Id, string Name);

    /// <summary>
    /// Lets BuildLocationModelsAsync sort and look up matches of any shape by LocationId and
    /// nullable Rank.
    /// </summary>
    private interface ILocationMatch
    {
        long LocationId { get; }
        double? Rank { get; }
    }

    /// <summary>
    /// One direct FTS hit, with a highlighted and a plain snippet for each of the five columns
    /// selected in ResolveLocationsAsync.
    /// </summary>
    private sealed record DirectLocationMatch(
        long LocationId,
        double? Rank,
        string NameMatch,
        string NameSnippet,
        string DescriptionMatch,
        string DescriptionSnippet,
        string Address1Match,
        string Address1Snippet,
        string Address2Match,
        string Address2Snippet,
        string ZipCodeMatch,
        string ZipCodeSnippet) : ILocationMatch;

    /// <summary>
    /// A matched location type: its FTS RowId used as TypeId, its rank, and the highlighted and
    /// plain snippets of column "0".
    /// </summary>
    private sealed record LocationTypeSeed(
        long TypeId,
        double? Rank,
        string? Match,
        string Snippet);

    /// <summary>
    /// One location-to-type pairing, used to fan type matches out to locations.
    /// </summary>
    private sealed record LocationTypeRelation(
        long LocationId,
        long TypeId);

    /// <summary>
    /// A type match tied to one location, carrying that type's rank, highlighted text and plain
    /// snippet.
    /// </summary>
    private sealed record LocationTypeMatch(
        long LocationId,
        double? Rank,
        string? Match,
        string Snippet) : ILocationMatch;
}
