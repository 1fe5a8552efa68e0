/*
 * Builds a deferred SR query for the case list, starting from NonRefOnly records and narrowing it
 * by category type, then by helper filters for category scope, case ids, optional contract ids and
 * selected systems. Separately collects the SR ids of device issues whose device has an open,
 * in-progress or paused task from the production cell templates, caching that set on the instance.
 */
using System.Linq;
using System.Linq.Expressions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.QueryModels;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions;

public sealed partial class GetCaseListModelsAction : IDataAction<CaseListDataModel>, IPageable
{
    private async Task<HashSet<long>?> EnsureProductionCellSrIdsAsync(DataContext dc, CancellationToken ct)
    {
        // Returns null rather than an empty set when no templates are configured, so callers can
        // tell "no filter" from "no matches".
        if (ProductionCellTaskTemplateIds.Count == 0)
            return null;

        // Once filled, the cached set is returned as is for the rest of this instance's life.
        if (cachedProductionCellSrIds is not null)
            return cachedProductionCellSrIds;

        var ids = new HashSet<long>();

        // Each chunk runs as its own query, and the results are merged into one set, so an SR id
        // found through several chunks or devices appears once.
        foreach (var templateIdChunk in ProductionCellTaskTemplateIds.Chunk())
        {
            // The join is on device only, so one matching task pulls in the SR ids of every issue
            // on that device.
            var chunkSrIds = await (
                    from dt in dc.Set<DeviceTask>()
                        .Where(dt =>
                            dt.TaskTemplateId != null &&
                            templateIdChunk.Contains(dt.TaskTemplateId.Value) &&
                            (dt.Status == TaskStatus.Open ||
                             dt.Status == TaskStatus.InProgress ||
                             dt.Status == TaskStatus.Paused)
                        )
                    join di in dc.Set<DeviceIssue>()
                        on dt.DeviceId equals di.DeviceId
                    select di.SrId
                ).ToHashSetAsync(ct);

            ids.UnionWith(chunkSrIds);
        }

        cachedProductionCellSrIds = ids;
        return ids;
    }

    public async Task<IQueryable<SR>> GetCaseListModelsAsync(DataContext dc, CancellationToken ct)
    {
        IQueryable<SR> selectedSrs = dc.Set<SR>()
            .NonRefOnly();

        // The inner join drops SRs with no matching category, and the Where drops those whose
        // category Type is null.
        if (this.CategoryTypes.Count > 0)
        {
            var srCategories = dc.Set<SRCategory>();

            selectedSrs = (from sr in selectedSrs
                           join srCategory in srCategories
                               on sr.CategoryId equals srCategory.Id
                           select new
                                  {
                                      SR = sr, SRCategory = srCategory
                                  })
                .Where(t => t.SRCategory.Type.HasValue &&
                            this.CategoryTypes.Contains(t.SRCategory.Type.Value))
                .Select(t => t.SR);
        }

        selectedSrs = this.AddSrCategoryIdScopeFilterIfNeeded(selectedSrs);
        selectedSrs = this.AddCaseIdsFilterIfNeeded(selectedSrs);

        if (this.ScopeTotalCountToContractIds)
            selectedSrs = this.AddSrContractIdsFilterIfNeeded(dc, selectedSrs);

        // System ids are first resolved to SR ids with an awaited lookup, then applied as a filter
        // on the still-unexecuted query.
        if (SystemIds.Count > 0)
        {
            var srIds
                = await GetSrIdsForSelectedSystemsAsync(dc, ct);

            selectedSrs = AddSrIdsFilterIfNeeded(dc, srIds, selectedSrs);
        }

        return selectedSrs;
    }
}
