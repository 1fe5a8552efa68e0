/*
 * Finds devices whose numeric (double) attribute values match the search text. The query must
 * parse as a double; the full-text index rows matching it are joined to attribute rows by row id,
 * keeping only rows with both a device and an attribute id. Each match carries its rank, a
 * bold-highlighted snippet and a plain snippet, and BuildDeviceAttributeModelsAsync turns these
 * into result models. Any failure is logged and tracked, and yields an empty set.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Collections.Immutable;

using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;

namespace LordaLin.Imms.Actions.Search
{
    public partial class GetMatchingDevicesAction : SearchAction, Data.IDataAction<ICollection<DeviceSearchListModel>>
    {
        private async Task<ISet<DeviceSearchListModel>> GetMatchingDoubleFieldDevicesAsync(DbContext dc, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            // A query like "abc" returns an empty set without touching the database, while "3.5"
            // goes on to the search.
            if (!double.TryParse(SearchQuery, out var search))
                return ImmutableHashSet<DeviceSearchListModel>.Empty;

            try
            {
                var query = from fts in dc.Set<Data.Entities.FTS.FTS_DeviceAttributeDouble>()
                            where fts.Match == FtsSearchQuery
                            join field in dc.Set<DeviceAttributeDouble>()
                                on fts.RowId equals field.Id
                            where field.DeviceId != null && field.AttributeId != null
                            select new AttributeDeviceMatch
                            (
                                field.DeviceId.Value,
                                field.AttributeId.Value,
                                fts.Rank,
                                Data.DataContext.Snippet(fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
                                Data.DataContext.Snippet(fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)
                            );

                // The rows are only read, so change tracking is skipped.
                var matchingDevices = await query.AsNoTracking().ToListAsync(ct);

                // The lambda hands each model back unchanged.
                return await BuildDeviceAttributeModelsAsync
                (
                    dc,
                    matchingDevices,
                    (model, name, source, value) => model,
                    SearchQuery,
                    ct
                );
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to resolve devices with matching double fields");
                CrashHelper.TrackError(ex);
                return new HashSet<DeviceSearchListModel>();
            }
        }
    }
}
