/*
 * Loads a list of work package rows for one drawing: SR rows whose category is a task type and
 * that have a device task on one of the drawing's devices. Execute first gathers the drawing's
 * device ids and returns an empty model if there are none. It then filters through BuildBaseQuery,
 * which narrows the unfiltered GetDrawingWorkPackages query, optionally computes summary counts,
 * and orders and pages the records. After that it fetches assignee names, P6 custom fields and
 * task progress for the loaded ids and builds one list model per record, with the selected row
 * placed first.
 */
using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using DeviceTask = LordaLin.Imms.Data.Entities.DeviceTask;
using DrawingAssembly = LordaLin.Imms.Data.Entities.DrawingAssembly;
using SR = LordaLin.Imms.Data.Entities.SR;
using SRAssignee = LordaLin.Imms.Data.Entities.SRAssignee;
using SRCategory = LordaLin.Imms.Data.Entities.SRCategory;
using SRState = LordaLin.Imms.Data.Entities.SRState;
using User = LordaLin.Imms.Data.Entities.User;

namespace LordaLin.Imms.Actions;

public sealed partial class GetSplnxWorkPackageListModelsAction : IDataAction<SplnxWorkPackageDataModel>, IPageable
{
    private readonly ILogger logger = Logging.GetLogger<GetSplnxWorkPackageListModelsAction>();

    /// <summary>
    /// Only categories whose Type is in this set count as work packages in GetDrawingWorkPackages.
    /// </summary>
    private readonly HashSet<MaintenanceCategoryType> categoryTypes = [MaintenanceCategoryType.Task];

    private const string TypeName = nameof(GetSplnxWorkPackageListModelsAction);

    /// <summary>
    /// One joined row of an SR with its category and state; the query always sets all three, hence
    /// the null! initialisers.
    /// </summary>
    private class SplnxWorkPackageRecord
    {
        public SR Sr { get; init; } = null!;
        public SRCategory Category { get; init; } = null!;
        public SRState State { get; init; } = null!;
    }

    public long DrawingId { get; init; }

    /// <summary>
    /// An empty set applies no state filter.
    /// </summary>
    public HashSet<long> StateIds { get; init; } = new HashSet<long>();

    /// <summary>
    /// An empty set applies no assignee filter; otherwise a row matches if any of its assignees has
    /// a listed user id.
    /// </summary>
    public HashSet<long> AssigneeIds { get; init; } = new HashSet<long>();

    public DueDate DueDate { get; init; } = DueDate.All;

    /// <summary>
    /// When set, this row is moved to the top of the list and may be added to the first page even
    /// if it would fall on a later one.
    /// </summary>
    public long? SelectedWorkPackageId { get; init; }

    /// <summary>
    /// Page 0 is the only page that computes the summary and pins a missing selected row.
    /// </summary>
    public int Page { get; init; }

    public int PageSize { get; init; }

    public async Task<SplnxWorkPackageDataModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var totalStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);
        SplnxWorkPackageDataModel dataModel = new();

        // Captured once so both BuildBaseQuery calls use the same day boundaries.
        var now = DateTime.Now;

        // When drawing-scoped, collect devices associated with this drawing for filtering work packages.
        HashSet<long> drawingDeviceIds = await dc.Set<DrawingAssembly>()
            .Where(da => da.DrawingId == DrawingId && da.DeviceId.HasValue)
            .Select(da => da.DeviceId!.Value)
            .ToHashSetAsync(ct);

        // If the capture is scoped to a drawing but no devices are associated with it,
        // there are no relevant work packages — return early before hitting the DB for work packages.
        if (drawingDeviceIds.Count == 0)
        {
            logger.LogInformation(
                "{TypeName} found no devices associated with drawing {DrawingId}. Elapsed: {Elapsed}",
                TypeName, DrawingId, StopwatchUtils.GetElapsedTime(totalStartTimestamp));
            return dataModel;
        }

        IQueryable<SplnxWorkPackageRecord> baseQuery = BuildBaseQuery(dc, drawingDeviceIds, now);
        IPageable pageable = this;

        // Later pages skip the three count queries and leave SummaryBarModel at its default.
        if (!pageable.IsPaged || Page == 0)
        {
            dataModel.SummaryBarModel = await ResolveSummaryAsync(dc, baseQuery, drawingDeviceIds, ct);
        }

        // Rows with a due date sort before rows without one (0 before 1), then by due date or,
        // lacking one, created date, with Id as a final tiebreak so paging with Skip/Take stays
        // stable between calls.
        IQueryable<SplnxWorkPackageRecord> pageQuery = baseQuery
            .Distinct()
            .OrderBy(model => model.Sr.DueDate == null ? 1 : 0)
            .ThenBy(model => model.Sr.DueDate ?? model.Sr.Created, true)
            .ThenBy(model => model.Sr.Id, true);

        if (pageable.IsPaged)
        {
            // Offset comes from IPageable and is derived there from Page and PageSize.
            pageQuery = pageQuery.Skip(pageable.Offset).Take(PageSize);
        }

        // Entities are not tracked, but an entity that appears in several records is still
        // materialised as one shared instance.
        List<SplnxWorkPackageRecord> caseRecordList = await pageQuery
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);

        // Returns the summary, if computed, with no Models.
        if (caseRecordList.Count == 0)
        {
            logger.LogInformation(
                "{TypeName} found no work packages for drawing {DrawingId}. Elapsed: {Elapsed}",
                TypeName, DrawingId, StopwatchUtils.GetElapsedTime(totalStartTimestamp));
            return dataModel;
        }

        // The selected row is fetched again through BuildBaseQuery, so it is pinned only if it
        // still passes the current filters; if pinned, the first page holds PageSize + 1 rows and
        // that row also appears again on its own page later.
        if (pageable.IsPaged && Page == 0 && SelectedWorkPackageId.HasValue &&
            caseRecordList.All(record => record.Sr.Id != SelectedWorkPackageId.Value))
        {
            SplnxWorkPackageRecord? selectedRecord = await BuildBaseQuery(dc, drawingDeviceIds, now)
                .Where(record => record.Sr.Id == SelectedWorkPackageId.Value)
                .Distinct()
                .AsNoTrackingWithIdentityResolution()
                .FirstOrDefaultAsync(ct);

            if (selectedRecord is not null)
            {
                caseRecordList.Insert(0, selectedRecord);
            }
        }

        // Includes the pinned row, so the three lookups below also cover it.
        HashSet<long> srIds = caseRecordList.Select(record => record.Sr.Id).ToHashSet();
        var srIdsToAssigneeNamesMap = await GetAssigneeNamesForSrIdMapAsync(dc, srIds, ct);
        var p6CustomFieldModelsMap = await DoResolveP6CustomFieldModelsMapAsync(dc, srIds, ct);
        // Each map is keyed by SR id; an id with no assignees, custom fields or device tasks
        // simply has no entry.
        var tasksProgressMap = await ResolveTasksProgressDictionary(dc, srIds, ct);

        List<SplnxWorkPackageListModel> triggerListModels = new(caseRecordList.Count);
        SplnxWorkPackageListModel? selectedListModel = null;
        // The selected row is pulled out of the loop order and reinserted at index 0, so it leads
        // the list on any page where it appears, not only when pinned.
        foreach (var record in caseRecordList)
        {
            bool isSelectedRow = SelectedWorkPackageId.HasValue && record.Sr.Id == SelectedWorkPackageId.Value;
            var m = new SplnxWorkPackageListModel(record.Sr, srIdsToAssigneeNamesMap, p6CustomFieldModelsMap, tasksProgressMap, isSelectedRow);

            if (isSelectedRow)
            {
                selectedListModel = m;
            }
            else
            {
                triggerListModels.Add(m);
            }
        }

        if (selectedListModel != null)
        {
            triggerListModels.Insert(0, selectedListModel);
        }

        dataModel.Models = triggerListModels;

        logger.LogInformation("{TypeName} fetch drawing work package list. Elapsed: {Elapsed}",
            TypeName, StopwatchUtils.GetElapsedTime(totalStartTimestamp));

        return dataModel;
    }

    private async Task<EntityListSummaryBarModel> ResolveSummaryAsync(
        DataContext dc,
        IQueryable<SplnxWorkPackageRecord> baseQuery,
        HashSet<long> drawingDeviceIds,
        CancellationToken ct)
    {
        // Checked before the first of three sequential count queries.
        ct.ThrowIfCancellationRequested();

        int matchingItemsCount = await baseQuery
            .Select(x => x.Sr.Id)
            .Distinct()
            .CountAsync(ct);

        // A row counts as open when none of its state's logicals has a kind in
        // NotOpenStateLogicalSet.
        int openItemsCount = await baseQuery
            .Where(model => !model.State.Logicals
                .Any(l => SRState.NotOpenStateLogicalSet.Contains(l.Kind)))
            .Select(x => x.Sr.Id)
            .Distinct()
            .CountAsync(ct);

        // The total ignores every filter, so the hidden count is the difference; for example, 12
        // total and 5 matching gives 7 hidden.
        int totalItemsCount = await GetTotalItemsCountAsync(dc, drawingDeviceIds, ct);

        return new EntityListSummaryBarModel
        {
            EntityNamePlural = AppResources.WorkPackages,
            ShownItemsCount = matchingItemsCount,
            OpenItemsCount = openItemsCount,
            HiddenByFiltersItemsCount = totalItemsCount - matchingItemsCount,
        };
    }

    /// <summary>
    /// Work packages of the drawing, narrowed by the state, assignee and due date filters. Today
    /// and past due are measured from the start of <paramref name="now"/>'s day.
    /// </summary>
    private IQueryable<SplnxWorkPackageRecord> BuildBaseQuery(DataContext dc, HashSet<long> drawingDeviceIds, DateTime now)
    {
        var query = GetDrawingWorkPackages(dc, drawingDeviceIds);

        if (StateIds.Count > 0)
        {
            query = query.Where(record => StateIds.Contains(record.State.Id));
        }

        // Assignees with no UserId never match, even when AssigneeIds is non-empty.
        if (AssigneeIds.Count > 0)
        {
            query = query.Where(record => record.Sr.Assigned
                .Any(assignee => assignee.UserId.HasValue && AssigneeIds.Contains(assignee.UserId.Value)));
        }

        // today is midnight of now's day, so Today covers the half-open range [today, tomorrow)
        // and PastDue is strictly before midnight. A package due earlier today is therefore Today,
        // not PastDue, and rows with a null DueDate fail both comparisons.
        var today = now.Date;
        var tomorrow = today.AddDays(1);

        return DueDate switch
        {
            DueDate.Today => query.Where(record => record.Sr.DueDate >= today && record.Sr.DueDate < tomorrow),
            DueDate.PastDue => query.Where(record => record.Sr.DueDate < today),
            _ => query
        };
    }

    /// <summary>
    /// Cases of the task categories that have a device task on one of the drawing's devices,
    /// with no filter applied.
    /// </summary>
    private IQueryable<SplnxWorkPackageRecord> GetDrawingWorkPackages(DataContext dc, HashSet<long> drawingDeviceIds) =>
        from sr in dc.Set<SR>()
        join category in dc.Set<SRCategory>() on sr.CategoryId equals (long?)category.Id
        join state in dc.Set<SRState>() on sr.StateId equals (long?)state.Id
        where category.Type.HasValue && categoryTypes.Contains(category.Type.Value) &&
              dc.Set<DeviceTask>().Any(task => task.SrId == sr.Id && task.DeviceId.HasValue &&
                                               drawingDeviceIds.Contains(task.DeviceId.Value))
        select new SplnxWorkPackageRecord { Sr = sr, Category = category, State = state };

    /// <summary>
    /// Counts the drawing's work packages before any filter, for the summary's hidden count.
    /// </summary>
    private Task<int> GetTotalItemsCountAsync(DataContext dc, HashSet<long> drawingDeviceIds, CancellationToken ct) =>
        GetDrawingWorkPackages(dc, drawingDeviceIds).Select(record => record.Sr.Id).Distinct().CountAsync(ct);

    /// <summary>
    /// Uses an inner join with NonRefOnly users, so an assignee whose user is excluded by that
    /// filter contributes no name, and an SR with no remaining assignees gets no key.
    /// </summary>
    private static async Task<Dictionary<long, List<string>>> GetAssigneeNamesForSrIdMapAsync(DataContext dc, HashSet<long> srIds, CancellationToken ct)
    {
        if (srIds == null || srIds.Count == 0)
        {
            return new Dictionary<long, List<string>>();
        }

        return await dc.Set<SRAssignee>()
            .Where(srAssignee => srAssignee.SrId.HasValue && srIds.Contains(srAssignee.SrId.Value))
            .Join(dc.Set<User>().NonRefOnly(),
                srAssignee => srAssignee.UserId,
                user => user.Id,
                (srAssignee, user) => new { SrId = srAssignee.SrId!.Value, UserFullName = user.FullName })
            .GroupBy(x => x.SrId)
            .ToDictionaryAsync(grouping => grouping.Key,
                grouping => grouping.Select(x => x.UserFullName).ToList(),
                ct);
    }

    /// <summary>
    /// Delegates to GetWorkPackageP6CustomFieldsAction and returns its map keyed by SR id.
    /// </summary>
    private static async Task<Dictionary<long, P6CustomFieldModel>> DoResolveP6CustomFieldModelsMapAsync(DataContext dc, HashSet<long> srIds, CancellationToken ct)
    {
        if (srIds == null || srIds.Count == 0)
        {
            return new Dictionary<long, P6CustomFieldModel>();
        }

        GetWorkPackageP6CustomFieldsAction action = new GetWorkPackageP6CustomFieldsAction(srIds);
        return await action.Execute(dc, ct);
    }

    /// <summary>
    /// Counts device tasks per SR as (completed, total); for example, 3 tasks with 2 Completed
    /// gives (2, 3). SRs with no device tasks are absent from the map.
    /// </summary>
    private static async Task<Dictionary<long, (int, int)?>> ResolveTasksProgressDictionary(
        DbContext dc,
        HashSet<long> srIds,
        CancellationToken ct)
    {
        if (srIds == null || srIds.Count == 0)
        {
            return new Dictionary<long, (int, int)?>();
        }

        var tasksProgressMap = new Dictionary<long, (int, int)?>();

        // Ids are queried in chunks of SqliteInChunkSize so each Contains translates to a bounded
        // IN list, and cancellation is checked between chunks.
        foreach (var chunk in srIds.Chunk(AppConstants.SqliteInChunkSize))
        {
            ct.ThrowIfCancellationRequested();

            var chunkIds = chunk.ToHashSet();

            var results = await dc.Set<DeviceTask>()
                .Where(t => t.SrId.HasValue && chunkIds.Contains(t.SrId.Value))
                .GroupBy(t => t.SrId!.Value)
                .Select(g => new
                {
                    SrId = g.Key,
                    Completed = g.Count(t => t.Status == TaskStatus.Completed),
                    Total = g.Count()
                })
                .ToListAsync(ct);

            foreach (var result in results)
            {
                // Chunks hold distinct ids, so each SR is written once.
                tasksProgressMap[result.SrId] = (result.Completed, result.Total);
            }
        }

        return tasksProgressMap;
    }
}
