/*
 * Searches work tickets for a query and returns list models carrying highlighted matches and plain
 * snippets. Execute first runs a full-text match on the tickets' own index. When that yields fewer
 * than 100 hits, it adds tickets reached through full-text hits on devices (through device issues
 * and through PM tasks), on SR rows linked by SrId, and on update descriptions. It then fills the
 * remaining budget with LIKE substring matches. Each related search follows one path: an FTS query
 * gives ranked seeds, a second query maps seed ids to ticket ids, and the hits are cut to the top
 * 100 distinct tickets. The five search methods log and report their own failures and return an
 * empty set, so one failing source leaves the other results in place.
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
using SearchExtensions = LordaLin.Imms.Actions.Search.Extensions.SearchExtensions;
using WTUpdate = LordaLin.Imms.Data.Entities.WTUpdate;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingWorkTicketsAction(string searchQuery, char[]? delimiters = null)
    : SearchAction(searchQuery, delimiters), IDataAction<ICollection<WorkTicketSearchListModel>>
{
    /// <summary>
    /// Type name written into the start and completion log messages of Execute.
    /// </summary>
    const string TypeName = nameof(GetMatchingWorkTicketsAction);

    /// <summary>
    /// Used for the timing messages and for the errors that the search methods log and then
    /// swallow.
    /// </summary>
    private readonly ILogger logger = Logging.GetLogger<GetMatchingWorkTicketsAction>();

    /// <summary>
    /// Minimal projection of a non-reference WT row, keyed by Id in the dictionary from
    /// ResolveWorkTicketRecordsAsync; each model factory reads Number from it.
    /// </summary>
    private sealed record WorkTicketRecord(
        long Id,
        string Number);

    /// <summary>
    /// Combines the direct, related and substring searches into one set, stopping early once direct
    /// hits reach 100.
    /// </summary>
    public async Task<ICollection<WorkTicketSearchListModel>> Execute(
        DataContext dc,
        CancellationToken ct = default)
    {
        // Fails fast on a null context or an already cancelled token, before any timing or logging
        // starts.
        ArgumentNullException.ThrowIfNull(dc);

        ct.ThrowIfCancellationRequested();

        // One timestamp serves all three completion log lines, so each reports the time since this
        // point, whichever exit is taken.
        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // An empty WT table ends the search before any FTS or LIKE query is sent.
        if (!await dc.Set<WT>().AnyAsync(ct))
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
            return [];
        }

        var matchingWorkTickets = await ResolveWorkTicketsAsync(dc, ct);
        // Captured before the unions below grow the set, so the substring budget depends on direct
        // hits alone: 30 direct hits leave 100 - 30 = 70 substring rows, however many related hits
        // are added.
        var directMatchCount = matchingWorkTickets.Count;
        // The direct search takes at most 100 rows, so this exit happens exactly when that limit
        // is reached; the related and substring searches are then skipped.
        if (matchingWorkTickets.Count >= 100)
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
            return matchingWorkTickets;
        }

        // Each related search returns an empty set on failure or when FtsSearchQuery is blank, so
        // in those cases the union adds nothing.
        matchingWorkTickets.UnionWith(await ResolveWorkTicketsWithMatchingDevicesAsync(dc, ct));
        matchingWorkTickets.UnionWith(await ResolveWorkTicketsWithMatchingCasesAsync(dc, ct));
        matchingWorkTickets.UnionWith(await ResolveWorkTicketsWithMatchingPmTaskDevicesAsync(dc, ct));
        matchingWorkTickets.UnionWith(await ResolveWorkTicketsWithMatchingUpdateDescriptionAsync(dc, ct));

        // The id set is built here, after all four unions, so the LIKE scan excludes every ticket
        // already found above.
        matchingWorkTickets.UnionWith(
            await ResolveWorkTicketsBySubstringAsync(
                dc,
                matchingWorkTickets.Select(model => model.Id).ToHashSet(),
                100 - directMatchCount,
                ct));

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
        return matchingWorkTickets;
    }

    /// <summary>
    /// Direct FTS hit on a ticket: NameMatch and NumberMatch are fragments of columns 0 and 1 with
    /// &lt;b&gt; tags and ellipses, and the snippets are the same columns without markup.
    /// </summary>
    private sealed record DirectWorkTicketMatch(
        long WorkTicketId,
        double? Rank,
        string? NameMatch,
        string? NumberMatch,
        string? NameSnippet,
        string? NumberSnippet) : IWorkTicketMatch;

    private sealed record DeviceWorkTicketSeed(
        long DeviceId,
        double? Rank,
        string? NameMatch,
        string? DisplayNameMatch,
        string? NameSnippet,
        string? DisplayNameSnippet);

    private sealed record DeviceWorkTicketMatch(
        long WorkTicketId,
        double? Rank,
        string? NameMatch,
        string? DisplayNameMatch,
        string? NameSnippet,
        string? DisplayNameSnippet) : IWorkTicketMatch;

    /// <summary>
    /// Ranked FTS hit on a device row before it is tied to tickets; RelatedId holds the device row
    /// id.
    /// </summary>
    private sealed record RelatedWorkTicketSeed(
        long RelatedId,
        double? Rank,
        string? Match,
        string? Snippet);

    /// <summary>
    /// A device seed paired with one ticket linked to that device; a device linked to three tickets
    /// gives three of these with the same rank and text.
    /// </summary>
    private sealed record RelatedWorkTicketMatch(
        long WorkTicketId,
        double? Rank,
        string? Match,
        string? Snippet) : IWorkTicketMatch;

    /// <summary>
    /// Ranked FTS hit on an SR row, with highlighted and plain text for its name (column 0) and
    /// number (column 1).
    /// </summary>
    private sealed record CaseWorkTicketSeed(
        long SrId,
        double? Rank,
        string? NameMatch,
        string? NumberMatch,
        string? NameSnippet,
        string? NumberSnippet);

    /// <summary>
    /// A case seed paired with one WT row whose SrId equals the seed's SrId.
    /// </summary>
    private sealed record CaseWorkTicketMatch(
        long WorkTicketId,
        double? Rank,
        string? NameMatch,
        string? NumberMatch,
        string? NameSnippet,
        string? NumberSnippet) : IWorkTicketMatch;

    /// <summary>
    /// Link between a ticket id and the id of the device or SR row it was reached through; both
    /// fields take part in Distinct.
    /// </summary>
    private sealed record WorkTicketRelation(
        long WorkTicketId,
        long RelatedId);

    /// <summary>
    /// LIKE search on ticket Number and Name, limited to count rows and excluding tickets already
    /// in the result.
    /// </summary>
    private async Task<ISet<WorkTicketSearchListModel>> ResolveWorkTicketsBySubstringAsync(
        DbContext dc,
        ISet<long> excludedIds,
        int count,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // CanSearchSubstrings decides from the remaining budget whether the LIKE scan runs; when
        // it declines, no query is sent.
        if (!CanSearchSubstrings(count))
        {
            return new HashSet<WorkTicketSearchListModel>();
        }

        try
        {
            // The id list goes through LimitExcludedIds before it is used in SQL, and the query
            // excludes only the ids that come back.
            var boundedExclusions = LimitExcludedIds(excludedIds);
            var query = dc.Set<WT>()
                .Where(wt => wt.SyncStatus.HasFlag(DataSyncStatus.IsReference) == false)
                .Where(wt => boundedExclusions.Contains(wt.Id) == false);

            // Each pattern adds another Where, so a row must match every pattern, in either Number
            // or Name, to be returned.
            foreach (var pattern in SubstringPatterns)
            {
#pragma warning disable CA1310
                query = query.Where(wt =>
                    EF.Functions.Like(wt.Number, pattern, LikeEscapeCharacter) ||
                    EF.Functions.Like(wt.Name, pattern, LikeEscapeCharacter));
#pragma warning restore CA1310
            }

            // Ordering by Id before Take keeps the chosen rows the same between runs when more
            // than count rows match; only Id, Name and Number are read.
            var matches = await query.AsNoTracking()
                .OrderBy(wt => wt.Id)
                .Select(wt => new { wt.Id, wt.Name, wt.Number })
                .Take(count)
                .ToListAsync(ct);

            // The heading is the number with the query fragments highlighted and the summary is
            // the highlighted name, while the raw number and name pass through FilterValid as
            // snippets.
            return matches.Select(match => new WorkTicketSearchListModel(match.Id,
                HighlightSubstring(match.Number, QueryFragments)) {
                IdSnippets = SearchExtensions.FilterValid(new[] { match.Number }, SearchQuery),
                IsIdentitySubstringMatch = true,
                FieldSnippets = SearchExtensions.FilterValid(new[] { match.Name }, SearchQuery),
                Summary = HighlightSubstring(match.Name, QueryFragments)
            }).ToHashSet();
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Cancellation of this search's own token propagates to Execute; any other failure is
            // logged, reported through CrashHelper and turned into an empty set, including an
            // OperationCanceledException raised while this token is not cancelled.
            throw;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to resolve work tickets by identity substring");
            CrashHelper.TrackError(ex);
            return new HashSet<WorkTicketSearchListModel>();
        }
    }

    /// <summary>
    /// Full-text search on the tickets' own index, giving up to 100 ranked direct hits.
    /// </summary>
    private async Task<ISet<WorkTicketSearchListModel>> ResolveWorkTicketsAsync(
        DbContext dc,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // With no FTS query there is no direct search; the empty set lets Execute go on, and the
        // related searches check the same condition.
        if (string.IsNullOrWhiteSpace(FtsSearchQuery))
        {
            return new HashSet<WorkTicketSearchListModel>();
        }

        try
        {
            // Matching FTS_WT rows are ordered by rank, joined by RowId to non-reference WT rows
            // and projected with highlighted and plain snippets of columns 0 and 1, all computed
            // in SQL.
            var matches = await dc.Set<FTS_WT>()
                .Where(it => it.Match == FtsSearchQuery)
                .OrderByDescending(fts => fts.Rank)
                .Join(dc.Set<WT>()
                        .Where(wt => wt.SyncStatus.HasFlag(DataSyncStatus.IsReference) == false),
                    fts => fts.RowId,
                    wt => wt.Id,
                    (fts, wt) => new DirectWorkTicketMatch(
                        wt.Id,
                        fts.Rank,
                        DataContext.Snippet(fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
                        DataContext.Snippet(fts.Match, "1", "<b>", "</b>", "...", HighlightSize),
                        DataContext.Snippet(fts.Match, "0", "", "", "", SnippetSize),
                        DataContext.Snippet(fts.Match, "1", "", "", "", SnippetSize)))
                .Take(100)
                .AsNoTracking()
                .ToListAsync(ct);

            // The heading is the highlighted number match, not the stored number; IdSnippets and
            // FieldSnippets hold the plain number and name snippets, filtered against the raw
            // SearchQuery.
            return await BuildWorkTicketModelsAsync(
                dc,
                matches,
                (record, match, searchQuery) => new WorkTicketSearchListModel(
                    record.Id,
                    match.NumberMatch) {
                    IdSnippets = SearchExtensions.FilterValid(new[] { match.NumberSnippet }, searchQuery),
                    FieldSnippets = SearchExtensions.FilterValid(new[] { match.NameSnippet }, searchQuery),
                    Summary = match.NameMatch
                },
                SearchQuery,
                ct);
        }
        catch (Exception ex)
        {
            // This handler has no cancellation filter, so a cancelled query here also ends as an
            // empty set; the token check at the start of the next search in Execute then throws.
            logger.LogError(ex, "Failed to resolve work tickets");
            CrashHelper.TrackError(ex);
            return new HashSet<WorkTicketSearchListModel>();
        }
    }

    /// <summary>
    /// Tickets holding a device issue whose device name matches, as the PM-task device search below
    /// finds them through tasks.
    /// </summary>
    private async Task<ISet<WorkTicketSearchListModel>> ResolveWorkTicketsWithMatchingDevicesAsync(
        DbContext dc,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        if (string.IsNullOrWhiteSpace(FtsSearchQuery))
        {
            return new HashSet<WorkTicketSearchListModel>();
        }

        // Snippets are cut from column 0, and the FTS query is restricted to the name column with
        // GetSearchQueryForColumns.
        var nameColumnIndex = "0";
        var searchQuery = GetSearchQueryForColumns(["name"]);

        try
        {
            // Seeds are capped at AppConstants.SqliteInChunkSize because their ids become the
            // Contains list of the relation query below.
            var deviceMatches = await dc.Set<FTS_Device>()
                .Where(it => it.Match == searchQuery)
                .OrderByDescending(fts => fts.Rank)
                .Select(fts => new RelatedWorkTicketSeed(
                    fts.RowId,
                    fts.Rank,
                    DataContext.Snippet(fts.Match, nameColumnIndex, "<b>", "</b>", "...", HighlightSize),
                    DataContext.Snippet(fts.Match, nameColumnIndex, "", "", "", SnippetSize)))
                .Take(AppConstants.SqliteInChunkSize)
                .AsNoTracking()
                .ToListAsync(ct);
            // With no device hit no ticket can be reached, so the relation query is skipped.
            if (deviceMatches.Count == 0)
            {
                return new HashSet<WorkTicketSearchListModel>();
            }

            var deviceIds = deviceMatches.Select(it => it.RelatedId).ToList();
            // Tickets are reached through WTDeviceIssue rows joined to the DeviceIssue rows of the
            // matched devices. Distinct collapses a ticket linked to one device through several
            // issues into a single relation. Reference tickets are not removed here;
            // ResolveWorkTicketRecordsAsync drops them later.
            var relatedWorkTickets = await dc.Set<WTDeviceIssue>()
                .Join(dc.Set<DeviceIssue>()
                        .Where(it => deviceIds.Contains(it.DeviceId)),
                    wtIssue => wtIssue.DeviceIssueId,
                    issue => issue.Id,
                    (wtIssue, issue) => new WorkTicketRelation(wtIssue.WtId, issue.DeviceId))
                .Distinct()
                .AsNoTracking()
                .ToListAsync(ct);

            // The in-memory join pairs each seed with every ticket it reaches, ordered by seed
            // rank, and BuildWorkTicketModelsAsync narrows this to 100 distinct tickets. The
            // heading is the stored ticket number and DeviceName the highlighted device name.
            return await BuildWorkTicketModelsAsync(
                dc,
                deviceMatches
                    .Join(relatedWorkTickets,
                        fts => fts.RelatedId,
                        relation => relation.RelatedId,
                        (fts, relation) => new { fts, relation })
                    .OrderByDescending(it => it.fts.Rank)
                    .Select(it => new RelatedWorkTicketMatch(
                        it.relation.WorkTicketId,
                        it.fts.Rank,
                        it.fts.Match,
                        it.fts.Snippet))
                    .ToList(),
                (record, match, query) => new WorkTicketSearchListModel(
                    record.Id,
                    record.Number) {
                    FieldSnippets = SearchExtensions.FilterValid(new[] { match.Snippet }, query),
                    DeviceName = match.Match
                },
                SearchQuery,
                ct);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to resolve work tickets with matching devices");
            CrashHelper.TrackError(ex);
            return new HashSet<WorkTicketSearchListModel>();
        }
    }

    /// <summary>
    /// Finds tickets whose linked PM tasks point at a device whose name matches the query.
    /// </summary>
    private async Task<ISet<WorkTicketSearchListModel>> ResolveWorkTicketsWithMatchingPmTaskDevicesAsync(
        DbContext dc,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        if (string.IsNullOrWhiteSpace(FtsSearchQuery))
        {
            return new HashSet<WorkTicketSearchListModel>();
        }

        // The device FTS query and its cap repeat those of the device-issue search, and this
        // method runs them again on its own.
        var nameColumnIndex = "0";
        var searchQuery = GetSearchQueryForColumns(["name"]);

        try
        {
            var deviceMatches = await dc.Set<FTS_Device>()
                .Where(it => it.Match == searchQuery)
                .OrderByDescending(fts => fts.Rank)
                .Select(fts => new RelatedWorkTicketSeed(
                    fts.RowId,
                    fts.Rank,
                    DataContext.Snippet(fts.Match, nameColumnIndex, "<b>", "</b>", "...", HighlightSize),
                    DataContext.Snippet(fts.Match, nameColumnIndex, "", "", "", SnippetSize)))
                .Take(AppConstants.SqliteInChunkSize)
                .AsNoTracking()
                .ToListAsync(ct);
            if (deviceMatches.Count == 0)
            {
                return new HashSet<WorkTicketSearchListModel>();
            }

            var deviceIds = deviceMatches.Select(it => it.RelatedId).ToList();
            // Only non-reference tickets with a non-empty Number are joined. TaskWT rows need both
            // WtId and TaskId, and PMTask rows need a DeviceId in the seed list, so the
            // null-forgiving Value reads cannot meet a null.
            var relatedWorkTickets = await dc.Set<WT>()
                .Where(it =>
                    it.SyncStatus.HasFlag(DataSyncStatus.IsReference) == false &&
                    string.IsNullOrEmpty(it.Number) == false)
                .Join(dc.Set<TaskWT>()
                        .Where(it => it.WtId != null && it.TaskId != null),
                    wt => wt.Id,
                    taskWt => taskWt.WtId!.Value,
                    (wt, taskWt) => new { wt, taskWt })
                .Join(dc.Set<PMTask>()
                        .Where(it => it.DeviceId != null && deviceIds.Contains(it.DeviceId.Value)),
                    it => it.taskWt.TaskId,
                    pmTask => pmTask.Id,
                    (it, pmTask) => new WorkTicketRelation(it.wt.Id, pmTask.DeviceId!.Value))
                .Distinct()
                .AsNoTracking()
                .ToListAsync(ct);

            // Built as in the device-issue search, but the device name goes into PmTaskDeviceName,
            // so the two kinds of device hit fill different model fields.
            return await BuildWorkTicketModelsAsync(
                dc,
                deviceMatches
                    .Join(relatedWorkTickets,
                        fts => fts.RelatedId,
                        relation => relation.RelatedId,
                        (fts, relation) => new { fts, relation })
                    .OrderByDescending(it => it.fts.Rank)
                    .Select(it => new RelatedWorkTicketMatch(
                        it.relation.WorkTicketId,
                        it.fts.Rank,
                        it.fts.Match,
                        it.fts.Snippet))
                    .ToList(),
                (record, match, query) => new WorkTicketSearchListModel(
                    record.Id,
                    record.Number) {
                    FieldSnippets = SearchExtensions.FilterValid(new[] { match.Snippet }, query),
                    PmTaskDeviceName = match.Match
                },
                SearchQuery,
                ct);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to resolve work tickets with matching PM task devices");
            CrashHelper.TrackError(ex);
            return new HashSet<WorkTicketSearchListModel>();
        }
    }

    /// <summary>
    /// Finds tickets whose SR row matches the query on its name or number.
    /// </summary>
    private async Task<ISet<WorkTicketSearchListModel>> ResolveWorkTicketsWithMatchingCasesAsync(
        DbContext dc,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        if (string.IsNullOrWhiteSpace(FtsSearchQuery))
        {
            return new HashSet<WorkTicketSearchListModel>();
        }

        var nameColumnIndex = "0";
        var numberColumnIndex = "1";
        // The SR query is restricted to the name and number columns, which are columns 0 and 1 for
        // the snippets below.
        var searchQuery = GetSearchQueryForColumns(["name", "number"]);

        try
        {
            var caseMatches = await dc.Set<FTS_SR>()
                .Where(fts => fts.Match == searchQuery)
                .OrderByDescending(fts => fts.Rank)
                .Select(fts => new CaseWorkTicketSeed(
                    fts.RowId,
                    fts.Rank,
                    DataContext.Snippet(fts.Match, nameColumnIndex, "<b>", "</b>", "...", HighlightSize),
                    DataContext.Snippet(fts.Match, numberColumnIndex, "<b>", "</b>", "...", HighlightSize),
                    DataContext.Snippet(fts.Match, nameColumnIndex, "", "", "", SnippetSize),
                    DataContext.Snippet(fts.Match, numberColumnIndex, "", "", "", SnippetSize)))
                .Take(AppConstants.SqliteInChunkSize)
                .AsNoTracking()
                .ToListAsync(ct);
            if (caseMatches.Count == 0)
            {
                return new HashSet<WorkTicketSearchListModel>();
            }

            // WT rows are tied to SR rows through SrId. One WT row carries one SrId, so no
            // Distinct is needed, and reference tickets are dropped later by
            // ResolveWorkTicketRecordsAsync.
            var caseIds = caseMatches.Select(it => it.SrId).ToList();
            var relatedWorkTickets = await dc.Set<WT>()
                .Where(it =>
                    it.SrId.HasValue &&
                    caseIds.Contains(it.SrId.Value))
                .Select(it => new WorkTicketRelation(it.Id, it.SrId!.Value))
                .AsNoTracking()
                .ToListAsync(ct);

            // FieldSnippets combines the plain name and number snippets through FilterValid, while
            // CaseName and CaseNumber take the highlighted fragments; the heading is the stored
            // ticket number.
            return await BuildWorkTicketModelsAsync(
                dc,
                caseMatches
                    .Join(relatedWorkTickets,
                        fts => fts.SrId,
                        relation => relation.RelatedId,
                        (fts, relation) => new { fts, relation })
                    .OrderByDescending(it => it.fts.Rank)
                    .Select(it => new CaseWorkTicketMatch(
                        it.relation.WorkTicketId,
                        it.fts.Rank,
                        it.fts.NameMatch,
                        it.fts.NumberMatch,
                        it.fts.NameSnippet,
                        it.fts.NumberSnippet))
                    .ToList(),
                (record, match, query) => new WorkTicketSearchListModel(
                    record.Id,
                    record.Number) {
                    FieldSnippets = SearchExtensions.FilterValid(new[] { match.NameSnippet, match.NumberSnippet }, query),
                    CaseName = match.NameMatch,
                    CaseNumber = match.NumberMatch
                },
                SearchQuery,
                ct);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to resolve work tickets with matching cases");
            CrashHelper.TrackError(ex);
            return new HashSet<WorkTicketSearchListModel>();
        }
    }

    /// <summary>
    /// Finds tickets through update rows whose text matches, keeping one model per ticket.
    /// </summary>
    private async Task<ISet<WorkTicketSearchListModel>> ResolveWorkTicketsWithMatchingUpdateDescriptionAsync(
        DbContext dc,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        if (string.IsNullOrWhiteSpace(FtsSearchQuery))
        {
            return new HashSet<WorkTicketSearchListModel>();
        }

        try
        {
            // Uses the full FtsSearchQuery with no column restriction; EF Core does not track
            // projections into anonymous types, so no AsNoTracking is needed.
            var ftsMatches = await dc.Set<FTS_EntityUpdate>()
                .Where(it => it.Match == FtsSearchQuery)
                .OrderByDescending(fts => fts.Rank)
                .Select(fts => new
                {
                    fts.RowId,
                    fts.Rank,
                    Match = DataContext.Snippet(fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
                    Snippet = DataContext.Snippet(fts.Match, "0", "", "", "", SnippetSize)
                })
                .Take(AppConstants.SqliteInChunkSize)
                .ToListAsync(ct);
            if (ftsMatches.Count == 0)
            {
                return new HashSet<WorkTicketSearchListModel>();
            }

            // FTS row ids are looked up as WTUpdate ids, and updates without a WtId are left out.
            var entityUpdateIds = ftsMatches.Select(m => m.RowId).ToList();
            var entityUpdates = await dc.Set<WTUpdate>()
                .Where(wtUpdate =>
                    wtUpdate.WtId.HasValue &&
                    entityUpdateIds.Contains(wtUpdate.Id))
                .Select(wtUpdate => new { UpdateId = wtUpdate.Id, WtId = wtUpdate.WtId!.Value })
                .ToListAsync(ct);
            if (entityUpdates.Count == 0)
            {
                return new HashSet<WorkTicketSearchListModel>();
            }

            var wtIds = entityUpdates.Select(u => u.WtId).ToList();
            // Reference tickets are removed here directly, because this path builds its models
            // without BuildWorkTicketModelsAsync and its record lookup.
            var workTickets = await dc.Set<WT>()
                .Where(wt => wt.SyncStatus.HasFlag(DataSyncStatus.IsReference) == false && wtIds.Contains(wt.Id))
                .Select(wt => new { WtId = wt.Id, WtNumber = wt.Number })
                .ToListAsync(ct);

            // The same work ticket can have multiple update matches, so each work ticket is kept
            // once with its best ranked match.
            var matches = ftsMatches
                .Join(entityUpdates,
                    fts => fts.RowId,
                    update => update.UpdateId,
                    (fts, update) => new { fts, update })
                .Join(workTickets,
                    it => it.update.WtId,
                    wt => wt.WtId,
                    (it, wt) => new
                    {
                        it.fts.Rank,
                        wt.WtId,
                        wt.WtNumber,
                        it.fts.Match,
                        it.fts.Snippet
                    });

            // Keeps at most 100 distinct tickets by rank; the heading is the stored ticket Number
            // and UpdateDescription the highlighted update text.
            return TakeTopDistinctBy(matches, result => result.Rank, result => result.WtId, 100)
                .Select(it => new WorkTicketSearchListModel(it.WtId, it.WtNumber) {
                    FieldSnippets = SearchExtensions.FilterValid(new[] { it.Snippet }, SearchQuery),
                    UpdateDescription = it.Match
                })
                .ToHashSet();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to resolve work tickets with matching update description");
            CrashHelper.TrackError(ex);
            return new HashSet<WorkTicketSearchListModel>();
        }
    }

    /// <summary>
    /// Shared final step of the direct, device and case searches: trims matches by rank to distinct
    /// tickets, loads their records, and lets the caller's factory build each model.
    /// </summary>
    private async Task<ISet<WorkTicketSearchListModel>> BuildWorkTicketModelsAsync<TMatch>(
        DbContext dc,
        IReadOnlyCollection<TMatch> matches,
        Func<WorkTicketRecord, TMatch, string, WorkTicketSearchListModel> createModel,
        string searchQuery,
        CancellationToken ct)
        where TMatch : IWorkTicketMatch
    {
        // An empty match list skips the record query.
        if (matches.Count == 0)
        {
            return new HashSet<WorkTicketSearchListModel>();
        }

        // Cutting to 100 distinct ticket ids before loading keeps the record query's Contains list
        // at most 100 long.
        var topMatches = TakeTopDistinctBy(matches, it => it.Rank, it => it.WorkTicketId, 100);
        var records = await ResolveWorkTicketRecordsAsync(
            dc,
            topMatches.Select(it => it.WorkTicketId),
            ct);
        if (records.Count == 0)
        {
            return new HashSet<WorkTicketSearchListModel>();
        }

        // A match whose ticket has no record, such as a reference ticket, yields null and is
        // removed by OfType.
        return topMatches
            .Select(match => records.TryGetValue(match.WorkTicketId, out var @record)
                ? createModel(@record, match, searchQuery)
                : null)
            .OfType<WorkTicketSearchListModel>()
            .ToHashSet();
    }

    /// <summary>
    /// Loads Id and Number of the requested non-reference tickets in one query, keyed by Id.
    /// </summary>
    private async Task<Dictionary<long, WorkTicketRecord>> ResolveWorkTicketRecordsAsync(
        DbContext dc,
        IEnumerable<long> workTicketIds,
        CancellationToken ct)
    {
        // Duplicate ids are removed before the query, and an empty list skips the query.
        var ids = workTicketIds.Distinct().ToList();
        if (ids.Count == 0)
        {
            return new Dictionary<long, WorkTicketRecord>();
        }

        // Excluding reference rows here is the only point where the device-issue and case searches
        // drop them.
        return await dc.Set<WT>()
            .Where(wt =>
                ids.Contains(wt.Id) &&
                wt.SyncStatus.HasFlag(DataSyncStatus.IsReference) == false)
            .Select(wt => new WorkTicketRecord(wt.Id, wt.Number))
            .AsNoTracking()
            .ToDictionaryAsync(wt => wt.Id, ct);
    }

    /// <summary>
    /// Common shape of every match passed to BuildWorkTicketModelsAsync: the ticket id used for
    /// de-duplication and record lookup, and the rank used for ordering.
    /// </summary>
    private interface IWorkTicketMatch
    {
        long WorkTicketId { get; }
        double? Rank { get; }
    }
}
