/*
 * Finds cases whose file-type attribute values match the full-text query. Hits from the
 * FTS_EavFile table are joined to SRAttributeFile rows by row id, rows without a case or attribute
 * id are dropped, and each hit gets a highlighted and a plain snippet.
 * BuildCaseAttributeModelsAsync then turns these matches into list models.
 */
using System.Text.RegularExpressions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Extensions;
using LordaLin.Imms.Models.Search;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Sentry;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingCasesAction(SearchAction? searchAction = null) : SearchAction(searchAction), IDataAction<ICollection<CaseSearchListModel>>
{   
    public new async Task<ISet<CaseSearchListModel>> ExecuteAsync(DbContext dc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // A blank or whitespace query returns an empty set without querying the database.
        if (string.IsNullOrWhiteSpace(FtsSearchQuery))
        {
            return new HashSet<CaseSearchListModel>();
        }

        try
        {
            var ftsEavFileRows = dc.Set<FTS_EavFile>();

            // Two snippets are built per hit: one wrapped in <b> markers and sized by
            // HighlightSize, and one with no markers and sized by SnippetSize.
            var itemFtsCaseMatches = await ftsEavFileRows
            .Where(fts => fts.Match == FtsSearchQuery)
            .Join(
                dc.Set<LordaLin.Imms.Data.Entities.SRAttributeFile>(),
                fts => fts.RowId,
                field => field.Id,
                (fts, field) => new { fts, field }
            )
            .Where(x => x.field.SrId != null && x.field.AttributeId != null)
            .Select(x => new AttributeCaseMatch(
                x.field.SrId!.Value,
                x.field.AttributeId!.Value,
                x.fts.Rank,
                DataContext.Snippet(x.fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
                DataContext.Snippet(x.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)
            ))
            .AsNoTracking()
            .ToListAsync(ct);

            // TitleHtml falls back to the highlighted snippet when the result has none, and <mark>
            // tags are stripped case-insensitively so Snippet stays plain text.
            return await BuildCaseAttributeModelsAsync(dc, itemFtsCaseMatches, (r, html, attrMatch, text) =>
                new CaseSearchListModel
                {
                    SrNumber = r.SrNumber,
                    CaseId = r.CaseId,
                    Title = r.Title,
                    TitleHtml = r.TitleHtml ?? html,
                    Snippet = Regex.Replace(r.Snippet, @"(<mark>|</mark>)", "", RegexOptions.IgnoreCase),
                    Attribute = attrMatch.AttributeId
                }, SearchQuery, ct);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to resolve cases with matching file fields");
            CrashHelper.TrackError(ex);
            // Failures are logged and reported, then return an empty set, so callers cannot tell
            // an error from a search with no matches.
            return new HashSet<CaseSearchListModel>();
        } 
    }
}
