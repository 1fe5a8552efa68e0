/*
 * Finds cases whose double-valued attributes match the search text. It runs a full-text match over
 * those attribute values and joins each hit back to its attribute row. The ranked hits and
 * snippets go to BuildCaseAttributeModelsAsync. When the query is not numeric, the full-text query
 * is blank, or the lookup throws, an empty set is returned.
 */
using System.Collections.Immutable;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingCasesAction : SearchAction, IDataAction<ICollection<CaseSearchListModel>>
{
    private async Task<ISet<CaseSearchListModel>> GetDoubleFieldMatchesAsync(DbContext dc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // A query that does not parse as a double skips the database entirely; the parsed value
        // itself is discarded.
        if (double.TryParse(SearchQuery, out _) is false)
        {
            return ImmutableHashSet<CaseSearchListModel>.Empty;
        }

        if (string.IsNullOrWhiteSpace(FtsSearchQuery))
        {
            return new HashSet<CaseSearchListModel>();
        }

        try
        {
            // Hits lacking a case or attribute id are dropped. Each remaining hit gets two
            // snippets: a bold-highlighted one at HighlightSize and a plain one at SnippetSize.
            var attributeCaseMatches = await dc.Set<FTS_SrAttributeDouble>()
                .Where(fts => fts.Match == FtsSearchQuery)
                .Join(
                    dc.Set<SRAttributeDouble>(),
                    fts => fts.RowId,
                    field => field.Id,
                    (fts, field) => new { fts, field })
                .Where(joined => joined.field.SrId.HasValue && joined.field.AttributeId.HasValue)
                .Select(joined => new AttributeCaseMatch(
                    joined.field.SrId!.Value,
                    joined.field.AttributeId!.Value,
                    joined.fts.Rank,
                    DataContext.Snippet(joined.fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
                    DataContext.Snippet(joined.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
                .AsNoTracking()
                .ToListAsync(ct);

            return await BuildCaseAttributeModelsAsync(
                dc,
                attributeCaseMatches,
                static (caseRecord, text, match, query) => CreateCaseSearchListModel(caseRecord, text, match, query),
                SearchQuery,
                ct);
        }
        catch (Exception ex)
        {
            // The exception is logged and tracked, then swallowed, so callers see an empty set
            // exactly as if nothing matched.
            logger.LogError(ex, "Failed to resolve cases with matching double fields");
            CrashHelper.TrackError(ex);
            return new HashSet<CaseSearchListModel>();
        }
    }
}
