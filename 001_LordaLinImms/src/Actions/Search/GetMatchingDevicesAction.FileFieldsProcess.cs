
/*
 * Finds devices whose file-type attribute values match the full-text query. The database matches
 * the query against the file-value FTS index, joins each hit to its device attribute row by row
 * id, and reads the rank plus a highlighted and a plain snippet. BuildDeviceAttributeModelsAsync
 * from the shared search action then turns the matches into device search models. Any failure
 * inside the query or model building is logged and yields an empty set.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using System.Collections.Immutable;
using System.Data.Common;

namespace LordaLin.Imms.Actions.Search;

/// <summary>
/// Searches device file fields (EAV) for matches against the parsed query by joining
/// the file-property FTS index through the device-attribute value table.
/// </summary>
/// <param name="searchSettings">The query component to search for</param>
public partial class GetMatchingDevicesAction(SearchSettings? searchSettings) : SearchAction(searchSettings), IDataAction<ICollection<DeviceSearchListModel>>
{
    /// <summary>
    /// Processes a query against the FTS indices
    /// </summary>
    /// <returns>A set of matching entity models</returns>
    /// <param name="dc">The data context containing the data</param>
    /// <param name="ct">The cancellation token</param>
    public async Task<ISet<DeviceSearchListModel>> ProcessAsync(DbContext dc, CancellationToken ct = default)
    {
        // This check sits outside the try, so a token cancelled before the search starts throws to
        // the caller instead of being logged.
        ct.ThrowIfCancellationRequested();
        // A blank or whitespace-only query returns an empty set without touching the database.
        if (string.IsNullOrWhiteSpace(FtsSearchQuery))
            return new HashSet<DeviceSearchListModel>();

        try
        {
            // The FTS row id is joined to the attribute row Id. Rows without a device or attribute
            // id are filtered out, so the later .Value reads cannot fail. Snippet runs twice: once
            // with bold markers and an ellipsis, up to HighlightSize, and once unmarked, up to
            // SnippetSize.
            List<AttributeDeviceMatch> matches =
                await (from fts in dc.Set<FTS_EavFile>()
                       where fts.Match == FtsSearchQuery
                       join field in dc.Set<DeviceAttributeFile>() on fts.RowId equals field.Id
                       where field.DeviceId.HasValue && field.AttributeId.HasValue
                       select new AttributeDeviceMatch(field.DeviceId!.Value,
                                                       field.AttributeId!.Value,
                                                       fts.Rank,
                                                       DataContext.Snippet(fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
                                                       DataContext.Snippet(fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
                      .AsNoTracking()
                      .ToListAsync(ct).ConfigureAwait(false);

            return await BuildDeviceAttributeModelsAsync(dc,
                                                         matches,
                                                         static (device, _, match, _) =>
                                                         {
                                                             // The fourth element is the highlighted snippet and
                                                             // the fifth is the unmarked one, which is passed on
                                                             // as the field value. Device id and rank are ignored
                                                             // here.
                                                             var (_, attributeId, _, snippet, fieldValue) = match;
                                                             return DeviceSearchListModel.FromRecordWithAttribute(device, snippet, fieldValue, attributeId);
                                                         },
                                                         SearchQuery,
                                                         ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Errors are logged and tracked, then the caller gets the same empty set as for no
            // matches.
            logger.LogError(ex, "Failed to resolve devices with matching file fields");
            CrashHelper.TrackError(ex);
            return new HashSet<DeviceSearchListModel>();
        }
    }
}
