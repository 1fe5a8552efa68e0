using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;
using FtsEntityUpdate = LordaLin.Imms.Data.Entities.FTS.FTS_EntityUpdate;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data.Entities.FTS;
using SRUpdate = LordaLin.Imms.Data.Entities.SRUpdate;

namespace LordaLin.Imms.Actions.Search;

/// <summary>
/// Returns all unique cases whose SR update text matches the
/// current <see cref="SearchAction.FtsSearchQuery"/>.
/// </summary>
public partial class GetMatchingCasesAction : SearchAction, IDataAction<ICollection<CaseSearchListModel>>
{
#if CASE_UPDATE_EXECUTE_COPY // other version: nothing calls ExecuteOperationAsync, and it uses CaseSearchListModel.SrNumber/Snippet/MatchType/Rank and a parameterless CaseSearchListModel, declared nowhere
    /// <summary>Executes the search and returns matching case list items.</summary>
    /// <param name="dc">The data context to query.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>All matching <see cref="CaseSearchListModel"/> items.</returns>
    public async Task<ISet<CaseSearchListModel>> ExecuteOperationAsync(
        DbContext dc,
        CancellationToken ct = default)
    {
        // Checked before the try, so a cancellation requested before the search starts reaches the
        // caller instead of being logged.
        ct.ThrowIfCancellationRequested();

        // A blank query returns an empty set without running a MATCH against the full-text index.
        if (string.IsNullOrWhiteSpace(FtsSearchQuery))
            return new HashSet<CaseSearchListModel>();

        try
        {
            // Passed as the token count for the highlighted match excerpt; the plain snippet uses
            // -1 instead.
            const int SnippetTokens = 20;

            // ---- Step 1: FTS deep-text matches ----
            var updateRows = await dc.Set<FtsEntityUpdate>()
                .Where(it => it.Match == FtsSearchQuery)
                .OrderByDescending(fts => fts.Rank)
                .Select(fts => new
                {
                    fts.RowId,
                    fts.Rank,
                    Match = DataContext.Snippet(
                        fts.Match,
                        "0",
                        "<b>",
                        "</b>",
                        "...",
                        SnippetTokens),
                    Snippet = DataContext.Snippet(
                        fts.Match,
                        "0",
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        SnippetSize)
                })
                .Take(AppConstants.SqliteInChunkSize)
                .ToListAsync(ct);

            // Each early exit skips the next query, so no later query runs with an empty Contains
            // list.
            if (updateRows.Count == 0)
                return new HashSet<CaseSearchListModel>();

            // The FTS RowId is matched against SRUpdate.Id. The Take in step 1 caps this list at
            // AppConstants.SqliteInChunkSize for the Contains filter below.
            var updateIds = updateRows.Select(r => r.RowId).ToList();

            // ---- Step 2: SR updates belonging to those FTS updates ----
            var srUpdateRows = await dc.Set<SRUpdate>()
                .Where(srUpdate =>
                    srUpdate.SrId.HasValue
                    && updateIds.Contains(srUpdate.Id))
                .Select(srUpdate => new { UpdateId = srUpdate.Id, SrId = srUpdate.SrId!.Value })
                .ToListAsync(ct);

            // Updates without an SrId are filtered out, so FTS hits can still leave nothing here.
            if (srUpdateRows.Count == 0)
                return new HashSet<CaseSearchListModel>();

            // This list may repeat an SrId when several updates of one SR match.
            var srIds = srUpdateRows.Select(r => r.SrId).ToList();

            // ---- Step 3: SRs with their numbers ----
            var srRows = await dc.Set<SR>()
                .Where(sr => !sr.SyncStatus.HasFlag(DataSyncStatus.IsReference)
                    && srIds.Contains(sr.Id))
                .Select(sr => new { SrId = sr.Id, SrNumber = sr.Number })
                .ToListAsync(ct);

            // The in-memory joins drop any hit whose SR is reference-only, because such SRs are
            // absent from srRows. The result keeps one row per SrId, chosen by Rank, capped at
            // 100.
            return TakeTopDistinctBy(
                        from f in updateRows
                        join su in srUpdateRows on f.RowId equals su.UpdateId
                        join sr in srRows on su.SrId equals sr.SrId
                        select new { f.Rank, su.SrId, sr.SrNumber, f.Snippet, MatchType = "description" },
                        r => r.Rank, r => r.SrId, 100)
                .Select(r => new CaseSearchListModel
                {
                    SrNumber = r.SrNumber,
                    Snippet = r.Snippet,
                    MatchType = r.MatchType,
                    Rank = r.Rank
                })
                .ToHashSet();
        }
        catch (Exception ex)
        {
            // Failures are logged and tracked, and the caller gets an empty set, the same as no
            // matches.
            logger.LogError(ex,
                "Failed to resolve cases with matching update descriptions");
            CrashHelper.TrackError(ex);
            return new HashSet<CaseSearchListModel>();
        }
    }

#endif

    private interface ICaseMatch { long CaseId { get; } double? Rank { get; } }
}
