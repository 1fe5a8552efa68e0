/*
 * Finds devices whose string attribute values match the full-text query by joining full-text hits
 * to attribute rows on row id, then hands the matches to BuildDeviceAttributeModelsAsync to build
 * the returned set. Failures inside the query are logged and give an empty set.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Models.Search;
using LordaLin.Imms.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingDevicesAction : SearchAction, IDataAction<ICollection<DeviceSearchListModel>>
{
    private async Task<ISet<DeviceSearchListModel>> GetAttributeMatchesAsync(DbContext dc, CancellationToken ct)
    {
        // This check sits outside the try, so early cancellation propagates; cancellation during
        // the query is caught below and returns an empty set.
        ct.ThrowIfCancellationRequested();

        // A blank query returns an empty set without touching the database.
        if (string.IsNullOrWhiteSpace(FtsSearchQuery))
        {
            return new HashSet<DeviceSearchListModel>();
        }

        // Rows lacking a device or attribute id are filtered out, so the later Value reads cannot
        // fail; each match carries rank, a bold-marked snippet and a plain one.
        try
        {
            // join the FTS table with the non-FTS table
            var results = await dc.Set<FTS_DeviceAttributeString>().Where(fts => fts.Match == FtsSearchQuery)
                .Join(dc.Set<DeviceAttributeString>(),
                    fts => fts.RowId,
                    field => field.Id,
                    (fts, field) => new { fts, field })
                .Where(t => t.field.DeviceId.HasValue && t.field.AttributeId.HasValue)
                .Select(t => new AttributeDeviceMatch(
                    t.field.DeviceId!.Value,
                    t.field.AttributeId!.Value,
                    t.fts.Rank,
                    DataContext.Snippet(t.fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
                    DataContext.Snippet(t.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
                .AsNoTracking()
                .ToListAsync(ct);

            // The raw SearchQuery, not the full-text form, is passed on for building models.
            return await BuildDeviceAttributeModelsAsync(dc, results, CreateAttributeModel, SearchQuery, ct);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to resolve devices with matching string fields");
            CrashHelper.TrackError(ex);
            return new HashSet<DeviceSearchListModel>();
        }
    }
}
