/*
 * Searches service-request string attribute values through a full-text index and turns the hits
 * into case search results. The FTS table is matched against FtsSearchQuery and joined back to
 * attribute rows by row id, and each hit carries its rank and two snippets, one wrapped in bold
 * tags and one plain. The matches are loaded, then handed to BuildCaseAttributeModelsAsync with a
 * factory that builds one case model per match.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingCasesAction(ILogger logger) : SearchAction(logger), IDataAction<ICollection<CaseSearchListModel>>
{
    private async Task<ISet<CaseSearchListModel>> FindSrStringFieldMatchesAsync(DbContext dc, CancellationToken ct)
    {
        // Cancellation before the try propagates; inside the try it is caught and returns an empty
        // set.
        ct.ThrowIfCancellationRequested();

        // A blank FTS query returns an empty set without touching the database.
        if (string.IsNullOrWhiteSpace(FtsSearchQuery))
        {
            return new HashSet<CaseSearchListModel>();
        }

        try
        {
            // -------------------------------------------------------------------
            // Probe 1: SR-level string field FTS
            // Joins FTS_SrAttributeString → SrAttributeString on RowId/Id to find
            // SRs whose string field value matches.
            // -------------------------------------------------------------------
            var srMatchesQuery =
                from fts in dc.Set<LordaLin.Imms.Data.Entities.FTS.FTS_SrAttributeString>()
                where fts.Match == FtsSearchQuery
                join field in dc.Set<SRAttributeString>()
                    on fts.RowId equals field.Id
                where field.SrId.HasValue && field.AttributeId.HasValue
                select new AttributeCaseMatch(
                    field.SrId!.Value,
                    field.AttributeId!.Value,
                    fts.Rank,
                    DataContext.Snippet(fts.Match!, "0", "<b>", "</b>", "...", HighlightSize),
                    DataContext.Snippet(fts.Match!, "0", string.Empty, string.Empty, string.Empty, SnippetSize)
                );

            // The matches are loaded into a list before any case models are built.
            var resolvedSrMatches = await srMatchesQuery
                .AsNoTracking()
                .ToListAsync(ct);

            // The factory ignores its first two arguments, leaves SourceModel null and sets
            // RecordCount to 1, because each result stands for a single service request.
            return await BuildCaseAttributeModelsAsync(dc, resolvedSrMatches, static (_, _, match, key) => new CaseSearchListModel
                {
                    SourceModel = null,
                    SourceModelKey = key,
                    SourceModelId = match.Record.Id,
                    SourceModelType = nameof(SYS_ServiceRequest),
                    Title = match.Label,
                    Snippet = AttributeCaseMatch.CreateSnippet(match),
                    SearchRank = match.Rank,
                    IsRecord = true,
                    IsCase = true,
                    RecordCount = 1,
                }, SearchQuery, ct);
        }
        catch (Exception ex)
        {
            // Errors are logged and tracked, and the search then yields no string-field matches.
            logger.LogError(ex, "Failed to resolve cases with matching string fields");
            CrashHelper.TrackError(ex);

            return new HashSet<CaseSearchListModel>();
        }
    }
}
