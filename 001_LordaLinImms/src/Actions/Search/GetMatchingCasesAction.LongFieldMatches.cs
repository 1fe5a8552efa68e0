/*
 * Finds cases whose numeric attribute values match the search query through a full-text index, and
 * loads case numbers for a set of case ids. The search gates on the query first, then joins index
 * rows to attribute rows and passes rank and snippet data to BuildCaseAttributeModelsAsync. Any
 * failure after the gate is logged and tracked, and gives an empty set.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models.Search;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Diagnostics;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;
using System;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingCasesAction : SearchAction, IDataAction<ICollection<CaseSearchListModel>>
{
    private async Task<ISet<CaseSearchListModel>> GetMatchingLongAttributeCasesAsync(DbContext dc, CancellationToken ct = default)
    {
        // This check sits outside the try block, so cancellation before the query throws to the
        // caller instead of returning empty.
        ct.ThrowIfCancellationRequested();
        // Only queries that parse as a long can match a numeric attribute value, so any other
        // query skips the database.
        if (!long.TryParse(SearchQuery, out var _))
            return ImmutableHashSet<CaseSearchListModel>.Empty;
        if (string.IsNullOrWhiteSpace(FtsSearchQuery))
            return new HashSet<CaseSearchListModel>();

        try
        {
            // Index rows join attribute rows by row id, and only rows with both a case id and an
            // attribute id are kept; the first snippet bolds hits within HighlightSize, the second
            // is plain text within SnippetSize.
            var q = dc.Set<FTS_SrAttributeLong>().Where(fts => fts.Match == FtsSearchQuery)
                .Join(dc.Set<SRAttributeLong>(), fts => fts.RowId, field => field.Id, (fts, field) => new { fts, field })
                .Where(@t => @t.field.SrId.HasValue && @t.field.AttributeId.HasValue)
                .Select(@t => new AttributeCaseMatch(
                    @t.field.SrId.Value,
                    @t.field.AttributeId.Value,
                    @t.fts.Rank,
                    DataContext.Snippet(@t.fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
                    DataContext.Snippet(@t.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)
                ))
                .AsNoTracking()
                .ToListAsync(ct);

            return await BuildCaseAttributeModelsAsync(dc, await q, (sr, _, _, _) => SrViewModel.CreateSearchResult(sr), SearchQuery, ct);
        }
        catch (Exception ex)
        {
            // Cancellation during the query also lands here and returns an empty set.
            logger.LogError(ex, "Failed to resolve cases with matching long fields");
            CrashHelper.TrackError(ex);
            return new HashSet<CaseSearchListModel>();
        }
    }

    private static async Task<Dictionary<long, CaseRecord>> LoadCaseRecordsAsync(DbContext dc, IEnumerable<long> caseIds, CancellationToken ct)
    {
        // Duplicate ids are dropped, and an empty list returns early without touching the
        // database.
        var ids = caseIds.Distinct().ToList();
        if (ids.Count is 0)
            return new Dictionary<long, CaseRecord>();

        // Cases flagged as reference are excluded, so their ids have no entry in the returned
        // dictionary.
        return await dc.Set<Data.Entities.SR>()
            .Where(sr => ids.Contains(sr.Id) && !sr.SyncStatus.HasFlag(DataSyncStatus.IsReference))
            .Select(sr => new CaseRecord(sr.Id, sr.Number))
            .AsNoTracking()
            .ToDictionaryAsync(sr => sr.Id, ct);
    }
}
