/*
 * Computes (completed, total) task counts per service request for the case list rows. Rows in the
 * Pm category are counted from PMTask and rows in the Task category from DeviceTask, each in
 * chunked grouped queries. Rows with any other category or a null category get no entry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.QueryModels;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions;

public sealed partial class GetCaseListModelsAction : IDataAction<CaseListDataModel>, IPageable
{
    /// <summary>
    /// Duplicate SrIds in models collapse into the sets, so each SR is queried once.
    /// </summary>
    internal static async Task<Dictionary<long, (int completed, int total)?>> ResolveTasksProgressDictionary(DataContext dc, CaseListQueryModel[] models, CancellationToken ct)
    {
        // Split the incoming SR IDs by category so PM and task activity are counted separately.
        var pmSrIds = new HashSet<long>(models.Length);
        var woSrIds = new HashSet<long>(models.Length);
        foreach (var model in models)
        {
            // A null Category makes the comparison false, so that row is skipped.
            if (model.Category?.Type == MaintenanceCategoryType.Pm)
            {
                pmSrIds.Add(model.SrId);
            }
            else if (model.Category?.Type == MaintenanceCategoryType.Task)
            {
                woSrIds.Add(model.SrId);
            }
        }

        // The capacity is only an upper bound, because SRs with no matching tasks never get an
        // entry.
        var result = new Dictionary<long, (int completed, int total)?>(pmSrIds.Count + woSrIds.Count);

        if (pmSrIds.Count > 0)
        {
            // Chunking caps each Contains list at SqliteInChunkSize ids; with a size of 500, for
            // example, 1200 ids run as three queries of 500, 500 and 200.
            foreach (var chunk in pmSrIds.Chunk(AppConstants.SqliteInChunkSize))
            {
                ct.ThrowIfCancellationRequested();
                var srIdSet = chunk.ToHashSet();
                // A PM task counts as completed once it has a status that is neither open nor in progress.
                var counts = await dc.Set<PMTask>()
                    .Where(t => t.SrId.HasValue && srIdSet.Contains(t.SrId.Value))
                    .GroupBy(t => t.SrId.Value)
                    .Select(g => new
                    {
                        SrId = g.Key,
                        Total = g.Count(),
                        Completed = g.Count(t => t.Status != null && t.Status != TaskStatus.Open && t.Status != TaskStatus.InProgress)
                    })
                    .ToListAsync(ct);
                foreach (var c in counts)
                {
                    // The indexer overwrites rather than throws, so an SrId in both sets ends with
                    // its DeviceTask counts.
                    result[c.SrId] = (c.Completed, c.Total);
                }
            }
        }

        if (woSrIds.Count > 0)
        {
            foreach (var chunk in woSrIds.Chunk(AppConstants.SqliteInChunkSize))
            {
                ct.ThrowIfCancellationRequested();
                var srIdSet = chunk.ToHashSet();
                var counts = await dc.Set<DeviceTask>()
                    .Where(t => t.SrId.HasValue && srIdSet.Contains(t.SrId.Value))
                    .GroupBy(t => t.SrId.Value)
                    .Select(g => new
                    {
                        SrId = g.Key,
                        Total = g.Count(),
                        Completed = g.Count(t => t.Status == TaskStatus.Completed)
                    })
                    .ToListAsync(ct);
                foreach (var c in counts)
                {
                    result[c.SrId] = (c.Completed, c.Total);
                }
            }
        }

        // Callers must treat a missing key as "no progress", since no value is ever stored as
        // null.
        return result;
    }
}
