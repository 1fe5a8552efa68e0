/*
 * Finds search cases through full-text matches on devices. A column-scoped query is matched
 * against the device full-text table and ordered by rank. Hits are joined through device issues to
 * cases not flagged as reference data. Each hit becomes a list model with bold-marked name and
 * display-name fragments. Errors during the query are logged and give an empty set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingCasesAction : SearchAction, IDataAction<ICollection<CaseSearchListModel>>
{
    /// <summary>
    /// Finds cases whose device's name or display name matches the FTS query.
    /// </summary>
    private async Task<ISet<CaseSearchListModel>> GetCasesViaDevices(DbContext dc, CancellationToken ct)
    {
        // This check sits outside the try block, so cancellation here throws instead of becoming
        // an empty result.
        ct.ThrowIfCancellationRequested();
        // A blank or whitespace query returns an empty set without touching the database.
        if (string.IsNullOrWhiteSpace(FtsSearchQuery))
            return new HashSet<CaseSearchListModel>();

        var nameColumn = "name";
        // Snippet picks its column by this index, so 0 and 1 must stay paired with name and
        // displayName.
        var nameColumnIndex = "0";
        var displayNameColumn = "displayName";
        var displayNameColumnIndex = "1";
        var searchQuery = GetSearchQueryForColumns([nameColumn, displayNameColumn]);

        try
        {
            // Ranking happens before the joins, and Take(100) caps the joined rows rather than the
            // devices. A device linked to several issues can yield several rows.
            var matchedDevices = await dc.Set<FTS_Device>()
                .Where(fts => fts.Match == searchQuery)
                .OrderByDescending(fts => fts.Rank)
                .Join(dc.Set<DeviceIssue>(), fts => fts.RowId, deviceIssue => deviceIssue.DeviceId, (fts, deviceIssue) => new { fts, deviceIssue })
                .Join(dc.Set<SR>().Where(sr => !sr.SyncStatus.HasFlag(DataSyncStatus.IsReference)), x => x.deviceIssue.SrId, sr => sr.Id, (x, sr) => new
                {
                    CaseId             = sr.Id,
                    CaseNumber         = sr.Number,
                    NameMatch          = DataContext.Snippet(x.fts.Match, nameColumnIndex,        "<b>", "</b>", "...", HighlightSize),
                    DisplayNameMatch   = DataContext.Snippet(x.fts.Match, displayNameColumnIndex, "<b>", "</b>", "...", HighlightSize),
                    NameSnippet        = DataContext.Snippet(x.fts.Match, nameColumnIndex,        string.Empty, string.Empty, string.Empty, SnippetSize),
                    DisplayNameSnippet = DataContext.Snippet(x.fts.Match, displayNameColumnIndex, string.Empty, string.Empty, string.Empty, SnippetSize)
                })
                .Take(100)
                .AsNoTracking()
                .ToListAsync(ct);

            // Only the id, number and the two marked-up fragments reach the model, and the set
            // merges rows only as far as the model's equality allows.
            return matchedDevices
                .Select(r => new CaseSearchListModel
                {
                    Id       = r.CaseId,
                    Number   = r.CaseNumber,
                    NameMatch        = new SearchHighlight { OriginalString = r.NameMatch },
                    DisplayNameMatch = new SearchHighlight { OriginalString = r.DisplayNameMatch },
                })
                .ToHashSet();
        }
        catch (Exception ex)
        {
            // The error is logged and sent to crash tracking, and the caller gets the same empty
            // set as for a blank query.
            logger.LogError(ex, "Failed to resolve cases with matching devices");
            CrashHelper.TrackError(ex);
            return new HashSet<CaseSearchListModel>();
        }
    }
}
