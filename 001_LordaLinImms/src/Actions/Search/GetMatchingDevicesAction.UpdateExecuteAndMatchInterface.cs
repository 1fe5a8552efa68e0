using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingDevicesAction : SearchAction, IDataAction<ICollection<DeviceSearchListModel>>
{
#if DEVICE_UPDATE_EXECUTE_COPY // other version of the update-description search: nothing calls it (GetMatchingDevicesAction.cs's Execute is the entry), it reads RelatedDeviceMatch.LatestDeviceUpdateId, declared nowhere, and returns the DeviceRecord as the model
    public async Task<ISet<DeviceSearchListModel>> ExecuteAsync(DbContext dc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        // A blank query returns an empty set without touching the database.
        if (string.IsNullOrWhiteSpace(FtsSearchQuery))
            return new HashSet<DeviceSearchListModel>();

        try
        {
            // Ranked best first and capped at SqliteInChunkSize, so the id list built below stays
            // within the size used for SQLite IN lists.
            var matches =
                await
                    dc.Set<FTS_EntityUpdate>()
                      .Where(it => it.Match == FtsSearchQuery)
                      .OrderByDescending(fts => fts.Rank)
                      .Select(
                           fts
                               => new
                               {
                                   fts.RowId,
                                   fts.Rank,
                                   Match = DataContext.Snippet(fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
                                   Snippet =
                                       DataContext.Snippet(
                                           fts.Match,
                                           "0",
                                           string.Empty,
                                           string.Empty,
                                           string.Empty,
                                           SnippetSize)
                               })
                      .Take(AppConstants.SqliteInChunkSize)
                      .AsNoTracking()
                      .ToListAsync(ct);

            if (matches.Count == 0)
                return new HashSet<DeviceSearchListModel>();

            // Each full-text RowId is used as a DeviceUpdate Id, so the two sets must share
            // identifiers.
            List<long> updateIds = matches.Select(match => match.RowId).ToList();

            // Updates with no DeviceId are dropped, so matches without a device never appear in
            // the results.
            List<RelatedDeviceMatch> records
                = await
                      dc.Set<DeviceUpdate>()
                        .Where(update => update.DeviceId.HasValue && updateIds.Contains(update.Id))
                        .Select(
                             update
                                 => new RelatedDeviceMatch(
                                        update.DeviceId!.Value,
                                        update.Id,
                                        null,
                                        null))
                        .AsNoTracking()
                        .ToListAsync(ct);

            // The second query returns rows in no set order, so the join is sorted again by match
            // rank to keep the best matches first.
            List<RelatedDeviceResult> results =
                matches.Join(records, match => match.RowId, record => record.LatestDeviceUpdateId, (match, result) => new { match, result })
                           .OrderByDescending(it => it.match.Rank)
                           .Select(
                                t => new RelatedDeviceResult(t.result.DeviceId, t.result.LatestDeviceUpdateId))
                           .ToList();

            return await BuildDeviceModelsAsync(dc, results, (record, _, _) => record, SearchQuery, ct);
        }
        catch (Exception e)
        {
            // Any failure, including a malformed full-text query, is logged and reported, and the
            // caller gets an empty set.
            logger.LogError(e, "Failed to resolve devices with matching update description");
            CrashHelper.TrackError(e);

            return new HashSet<DeviceSearchListModel>();
        }
    }

#endif

    private interface IDeviceMatch
    {
        long DeviceId { get; }
        double? Rank { get; }
    }
}
