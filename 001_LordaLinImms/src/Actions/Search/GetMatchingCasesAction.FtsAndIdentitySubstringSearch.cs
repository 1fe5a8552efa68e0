using LordaLin.Imms.Actions.Search.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Linq.Expressions;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingCasesAction : SearchAction, IDataAction<ICollection<CaseSearchListModel>>
{
    /// <summary>
    /// Returns an empty set for a blank query or on any failure other than cancellation raised
    /// before the try block, so callers never get null.
    /// </summary>
#if CASE_FTS_COPY // other version: nothing calls it (GetMatchingCasesAction.cs's ResolveCasesAsync does this search), and it uses ExternalNumberSearch, NameSearch, NumberSearch, declared nowhere
    private async Task<ISet<CaseSearchListModel>> TryGetMatchingCaseFTSAsync(DbContext dc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        if (string.IsNullOrWhiteSpace(FtsSearchQuery))
        {
            return new HashSet<CaseSearchListModel>();
        }

        try
        {
            // Ranking and the 100-row cap are applied in the database before the case models are
            // built, so only the best-ranked non-reference matches are ever turned into results.
            var matches = await dc.Set<FTS_SR>()
              .Where(it => it.Match == FtsSearchQuery)
              .OrderByDescending(fts => fts.Rank)
              .Join(dc.Set<SR>().Where(sr => !sr.SyncStatus.HasFlag(DataSyncStatus.IsReference)),
                fts => fts.RowId,
                sr => sr.Id,
                (fts, sr) => new DirectCaseMatch(
                    sr.Id,
                    fts.Rank,
                    DataContext.Snippet(fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
                    DataContext.Snippet(fts.Match, "1", "<b>", "</b>", "...", HighlightSize),
                    DataContext.Snippet(fts.Match, "2", "<b>", "</b>", "...", HighlightSize),
                    DataContext.Snippet(fts.Match, "0", String.Empty, String.Empty, String.Empty, SnippetSize),
                    DataContext.Snippet(fts.Match, "1", String.Empty, String.Empty, String.Empty, SnippetSize),
                    DataContext.Snippet(fts.Match, "2", String.Empty, String.Empty, String.Empty, SnippetSize)
                ))
              .Take(100)
              .AsNoTracking()
              .ToListAsync(ct);

            return await BuildCaseModelsAsync(dc, matches, (CaseRecord record, DirectCaseMatch match, string matchSearch) => new CaseSearchListModel(
                match.Id,
                match.ExternalNumberSearch ?? matchSearch,
                match.NameSearch,
                match.NumberSearch,
                match.ExternalNumberSearch
              ), SearchQuery, ct);
        }
        catch (System.Exception ex)
        {
            logger.LogError(ex, "Failed to resolve cases");
            CrashHelper.TrackError(ex);
            return new HashSet<CaseSearchListModel>();
        }
    }

#endif

    private async Task<ISet<CaseSearchListModel>> SearchByIdentitySubstringsAsync(DbContext dc, int count, ISet<long> excludedIds, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        if (!CanSearchSubstrings(count))
        {
            return new HashSet<CaseSearchListModel>();
        }

        try
        {
            // Exclusions are bounded before they go into the SQL IN list, so a large set of
            // already-found ids cannot make the query too big.
            var boundedExclusions = LimitExcludedIds(excludedIds);
            var substringMatches = dc.Set<SR>()
              .Where(sr => !sr.SyncStatus.HasFlag(DataSyncStatus.IsReference) && !boundedExclusions.Contains(sr.Id));

            // Each pattern adds its own Where, so a case must match every fragment in at least one
            // of number, name or external number; the fragments are ANDed, the fields ORed.
            // Backslash is the escape character, so the patterns are expected to escape literal %
            // and _ with it.
            foreach (var pattern in SubstringPatterns)
            {
                substringMatches = substringMatches
                  .Where(sr =>
                    EF.Functions.Like(sr.Number, pattern, LikeEscapeCharacter) ||
                    EF.Functions.Like(sr.Name, pattern, LikeEscapeCharacter) ||
                    EF.Functions.Like(sr.ExternalNumber, pattern, LikeEscapeCharacter));
            }

            var matches = await substringMatches
              .Select(sr => new { sr.Id, sr.Name, sr.Number, sr.ExternalNumber })
              .OrderBy(match => match.Id)
              .Take(count)
              .AsNoTracking()
              .ToListAsync(ct);

            return matches
              .Select(match =>
              {
                  var model = new CaseSearchListModel(
                    match.Id,
                    HighlightSubstring(match.Number, QueryFragments)
                  );

                  model.IdSnippets = new[] { match.Number }.FilterValid(SearchQuery);
                  // Marks the entry as found by substring rather than full-text rank.
                  model.IsIdentitySubstringMatch = true;
                  model.FieldSnippets = new[] { match.Name, match.ExternalNumber }.FilterValid(SearchQuery);
                  model.Summary = HighlightSubstring(match.Name, QueryFragments);
                  model.ExternalNumber = HighlightSubstring(match.ExternalNumber, QueryFragments);

                  return model;
              })
              .ToHashSet();
        }
        catch (System.Exception ex)
        {
            logger.LogError(ex, "Failed to resolve cases by identity substring");
            CrashHelper.TrackError(ex);
            return new HashSet<CaseSearchListModel>();
        }
    }
}
