/*
 * Builds the list of task-category work packages shown to the current user, plus a summary bar of
 * shown, open and hidden counts. Execute resolves the user and calls
 * BuildAndFilterWorkPackagesAsync, which composes one base query from the category,
 * WhereWorkPackageIsOpen, assignee, contract, system-hierarchy and status filters. When no
 * priority/timing or unscheduled filtering is asked for, that query is paged in SQL. Otherwise
 * candidates are materialized, their tasks aggregated, and the rows filtered and paged in memory.
 * LoadWorkPackageRelatedDataAsync then loads assignee names, P6 fields, progress and open-issue
 * device counts for only the returned rows, reusing what filtering already loaded, before the rows
 * are re-sorted and mapped to list models.
 */
using System.Diagnostics;
using FluentValidation;
using LordaLin.Imms.Actions.Utility;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;
using Task = LordaLin.Imms.Data.Entities.Task;

/// <summary>
/// Gets the list of Work Package Models based on the filter criteria.
/// </summary>
public sealed class GetWorkPackageListModelsAction
    : WorkPackageAction
    , IDataAction<WorkPackageDataModel>
    , IPageable
{
    /// <summary>
    /// Used only to look up the current user at the start of Execute; a null value makes Execute
    /// throw before any query runs.
    /// </summary>
    private readonly IHasUserSession _hasUserSession;
    /// <summary>
    /// Prefix for every log message so timings from this action can be told apart.
    /// </summary>
    private const string TypeName = nameof(GetWorkPackageListModelsAction);
    /// <summary>
    /// Sentinel assignee ID: when AssigneeIds holds only this value, BuildBaseQuery applies no
    /// assignee filter at all.
    /// </summary>
    private const long AllUsersId = 0L;

    /// <summary>
    /// Defaults give a list scoped to the current user, since AssigneeIds is empty and
    /// DefaultToCurrentUserOnEmptyFilter is true. IncludeUnscheduled stays false, so a default
    /// instance always takes the in-memory filtering path.
    /// </summary>
    public GetWorkPackageListModelsAction(IHasUserSession hasUserSession)
    {
        _hasUserSession = hasUserSession;
        PriorityAndTiming = WorkPackagePriorityAndTiming.All;
        AssigneeIds = [];
        StatusIds = [];
        ContractIds = [];
        SystemIds = [];
        DefaultToCurrentUserOnEmptyFilter = true;
    }

    /// <summary>
    /// Any value other than All forces candidates to be materialized and filtered in memory, so SQL
    /// paging is skipped.
    /// </summary>
    public WorkPackagePriorityAndTiming PriorityAndTiming { get; init; }

    /// <summary>
    /// An empty set means "current user" when DefaultToCurrentUserOnEmptyFilter is true. A set
    /// holding only AllUsersId means "everyone". A 0 mixed with other IDs is treated as an ordinary
    /// user ID.
    /// </summary>
    public HashSet<long> AssigneeIds { get; init; }

    public HashSet<long> StatusIds { get; init; }

    /// <summary>
    /// False both forces the in-memory path and removes rows without a due date or tasks, in
    /// ApplyIncludeUnscheduledFilter and again in BuildWorkPackageDetails.
    /// </summary>
    public bool IncludeUnscheduled { get; init; }

    public HashSet<long> ContractIds { get; init; }

    public HashSet<long> SystemIds { get; init; }

    /// <summary>
    /// Decides only what an empty AssigneeIds means: the current user when true, no assignee filter
    /// when false.
    /// </summary>
    public bool DefaultToCurrentUserOnEmptyFilter { get; init; }

    /// <summary>
    /// Zero-based. The offset is Page * PageSize, so Page 2 with PageSize 25 skips 50 rows, and the
    /// summary bar is built only for page 0 or an unpaged call.
    /// </summary>
    public int Page { get; init; }

    public int PageSize { get; init; }

    /// <summary>
    /// Returns a model whose Models and SummaryBarModel stay unset when no user is resolved. When
    /// the filter leaves nothing, SummaryBarModel may still be filled but Models is not. Only the
    /// final path sets Models.
    /// </summary>
    public async Task<WorkPackageDataModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        // Checked here rather than in the constructor, so a null session fails only when the
        // action is executed.
        ArgumentNullException.ThrowIfNull(_hasUserSession, "hasUserSession");

        var totalStartTimestamp = Stopwatch.GetTimestamp();
        Logger.LogInformation("Executing {TypeName} ...", TypeName);

        // Every filter below depends on this user, either through the default assignee scope or
        // through BuildBaseQuery.
        var currentUser = await UserQueries.GetUserAsync(dc, _hasUserSession, ct);

        // With no resolved user no query is built, and the empty model goes back without a summary
        // bar.
        if (currentUser == null)
        {
            Logger.LogInformation(
                "{TypeName} completed. Elapsed: {Elapsed}",
                TypeName,
                totalStartTimestamp.GetElapsedTime());

            return new WorkPackageDataModel();
        }

        var dataModel = new WorkPackageDataModel();

        // Does all filtering and paging, and may also hand back P6 fields and progress already
        // loaded for the returned rows so they are not queried twice.
        var queryResult = await BuildAndFilterWorkPackagesAsync(dc, currentUser, ct);
        var workPackageList = queryResult.WorkPackages;
        var p6FieldsFromFilter = queryResult.P6Fields;
        var filteredCount = queryResult.FilteredCount;
        var precomputedTasksProgress = queryResult.TasksProgress;
        var precomputedUnitsProgress = queryResult.UnitsProgress;
        var hasPrecomputedProgress = queryResult.HasPrecomputedProgress;

        IPageable pageable = this;
        // Later pages skip the summary because its counts do not change from page to page, which
        // saves the extra total-count query.
        if (!pageable.IsPaged || pageable.Page == 0)
        {
            dataModel.SummaryBarModel = await ResolveSummaryAsync(dc, filteredCount, ct);
        }

        // Returning here skips the four related-data queries, which would all receive an empty ID
        // set.
        if (workPackageList.Count == 0)
        {
            Logger.LogInformation(
                "{TypeName} found no work packages. Elapsed: {Elapsed}",
                TypeName,
                totalStartTimestamp.GetElapsedTime());

            Logger.LogInformation(
                "{TypeName} completed. Elapsed: {Elapsed}",
                TypeName,
                totalStartTimestamp.GetElapsedTime());

            return dataModel;
        }

        // Everything here is keyed by work package ID and loaded only for the rows in
        // workPackageList, which is already one page when paging applies.
        var (assigneeWorkPackageMappings,
            p6CustomFieldModelsMap,
            tasksProgressDictionary,
            unitsProgressDictionary,
            devicesWithOpenIssuesCountDictionary) =
            await LoadWorkPackageRelatedDataAsync(dc, workPackageList, p6FieldsFromFilter,
                precomputedTasksProgress, precomputedUnitsProgress, hasPrecomputedProgress, ct);

        // Re-sort by DueDate after all in-memory filtering
        // Push null DueDate work packages to end of list, then sort by DueDate ascending,
        // falling back to Created date for items with null DueDate
        workPackageList = workPackageList.OrderBy(x => x.DueDate == null ? 1 : 0)
            .ThenBy(x => x.DueDate ?? x.Created)
            .ToList();

        // Only work packages with at least one assignee get an entry; the rest fall back to
        // AppResources.NotAvailable in BuildWorkPackageListModels.
        var responsiblePartyTexts = assigneeWorkPackageMappings.ToDictionary(
            kvp => kvp.Key,
            kvp => ResponsiblePartyTextFormatter.GetResponsiblePartyText(kvp.Value));

        // The null-forgiving operators are needed because the precomputed dictionaries are
        // declared nullable; LoadWorkPackageRelatedDataAsync always returns non-null dictionaries
        // on both of its branches.
        var workPackageDetailsList = BuildWorkPackageDetails(
            workPackageList, p6CustomFieldModelsMap,
            tasksProgressDictionary!, unitsProgressDictionary!, IncludeUnscheduled);

        // Keeps the order of workPackageDetailsList, so the due-date sort above decides the
        // displayed order.
        dataModel.Models = BuildWorkPackageListModels(
            workPackageDetailsList, responsiblePartyTexts, devicesWithOpenIssuesCountDictionary!);

        Logger.LogInformation(
            "{TypeName} completed. Elapsed: {Elapsed}",
            TypeName,
            totalStartTimestamp.GetElapsedTime());

        return dataModel;
    }

    /// <summary>
    /// A read-only SQL projection of one SR row, carrying just the columns the list and the
    /// due-date rules need, so tasks and other navigations are never loaded.
    /// </summary>
    private sealed class WorkPackageProjection
    {
        public long Id { get; init; }
        public string Name { get; init; }
        public string Number { get; init; }
        public string StateName { get; init; }
        public int StateColor { get; init; }
        public DateTime? Closed { get; init; }
        public DateTime? DueDate { get; init; }
        public bool IsCancelled { get; init; }
        public bool IsClosed { get; init; }
        public DateTime? Created { get; init; }
    }

    /// <summary>
    /// Joins each row with its P6 fields and progress by ID, and drops unscheduled rows when
    /// includeUnscheduled is false. Because this runs on the page already cut, a page can end up
    /// shorter than PageSize.
    /// </summary>
    private static List<(WorkPackageProjection WorkPackage, P6CustomFieldModel? P6CustomFieldModel,
        TaskProgressRecord TaskProgress, UnitsProgressRecord UnitsProgress, bool IsUnscheduled)>
        BuildWorkPackageDetails(
            IReadOnlyCollection<WorkPackageProjection> workPackageList,
            IReadOnlyDictionary<long, P6CustomFieldModel> p6CustomFieldModelsMap,
            IReadOnlyDictionary<long, TaskProgressRecord> tasksProgressDictionary,
            IReadOnlyDictionary<long, UnitsProgressRecord> unitsProgressDictionary,
            bool includeUnscheduled)
    {
        var workPackageDetailsList = new List<(WorkPackageProjection WorkPackage, P6CustomFieldModel? P6CustomFieldModel,
            TaskProgressRecord TaskProgress, UnitsProgressRecord UnitsProgress, bool IsUnscheduled)>(workPackageList.Count);

        foreach (var workPackage in workPackageList)
        {
            var p6CustomFieldModel = p6CustomFieldModelsMap
                .GetValueOrDefault(workPackage.Id);

            // A work package with no progress entry gets an empty record rather than null, so
            // later code can read its percentages and counts without null checks.
            var taskProgress = tasksProgressDictionary.GetValueOrDefault(workPackage.Id) ?? new TaskProgressRecord();
            var unitsProgress = unitsProgressDictionary.GetValueOrDefault(workPackage.Id) ?? new UnitsProgressRecord();

            // Uses the IsUnscheduled rule applied to the due date alone, unlike
            // ApplyIncludeUnscheduledFilter, which also requires tasks.
            var isUnscheduled = IsUnscheduled(workPackage.DueDate);

            // Filter unscheduled items when IncludeUnscheduled is false
            if (!includeUnscheduled && isUnscheduled)
                continue;

            workPackageDetailsList.Add((workPackage, p6CustomFieldModel, taskProgress, unitsProgress, isUnscheduled));
        }

        return workPackageDetailsList;
    }

    /// <summary>
    /// Maps each detail tuple to one display model in the same order, reading missing assignee text
    /// and issue counts through dictionary defaults.
    /// </summary>
    private static List<WorkPackageListModel> BuildWorkPackageListModels(
        List<(WorkPackageProjection WorkPackage, P6CustomFieldModel? P6CustomFieldModel,
            TaskProgressRecord TaskProgress, UnitsProgressRecord UnitsProgress, bool IsUnscheduled)> workPackageDetailsList,
        IReadOnlyDictionary<long, string> responsiblePartyTexts,
        IReadOnlyDictionary<long, int> devicesWithOpenIssuesCountDictionary)
    {
        var workPackageListModels = new List<WorkPackageListModel>(workPackageDetailsList.Count);

        foreach (var workPackageItem in workPackageDetailsList)
        {
            // WorkPackageId prefers a non-blank P6 activity ID and falls back to the SR number.
            // UnitsCompleted and UnitsTotal truncate the double sums, so 7.9 units show as 7.
            // ProgressText truncates too: task 66.7% and units 50% give "T: 66% | U: 50%". The
            // doc-lag helper takes units first while the verify helper takes tasks first, so
            // swapping those arguments would change which pill appears.
            workPackageListModels.Add(new WorkPackageListModel
            {
                Id = workPackageItem.WorkPackage.Id,
                Status = workPackageItem.WorkPackage.StateName ?? string.Empty,
                StatusColor = workPackageItem.WorkPackage.StateColor.ToArgbColor(),
                Description = workPackageItem.WorkPackage.Name ?? string.Empty,
                WorkPackageId = workPackageItem.P6CustomFieldModel?.P6ActivityId is { } p6ActivityId
                                && !string.IsNullOrWhiteSpace(p6ActivityId)
                    ? p6ActivityId
                    : workPackageItem.WorkPackage.Number,
                ResponsiblePartyText = responsiblePartyTexts.GetValueOrDefault(workPackageItem.WorkPackage.Id, AppResources.NotAvailable),
                P6PlannedStartDate = workPackageItem.P6CustomFieldModel?.P6PlannedStartDate,
                DueDate = workPackageItem.WorkPackage.DueDate,
                DueDateType = DueDateTypeHelper.Calculate(
                    workPackageItem.WorkPackage.IsCancelled,
                    workPackageItem.WorkPackage.IsClosed,
                    workPackageItem.WorkPackage.Closed,
                    workPackageItem.WorkPackage.DueDate),
                TaskPercentage = workPackageItem.TaskProgress.CompletedPercentage,
                UnitsPercentage = workPackageItem.UnitsProgress.CompletedPercentage,
                TasksCompleted = workPackageItem.TaskProgress.CompletedTasksCount,
                TasksTotal = workPackageItem.TaskProgress.TotalTaskCount,
                UnitsCompleted = (int)workPackageItem.UnitsProgress.CompletedUnits,
                UnitsTotal = (int)workPackageItem.UnitsProgress.TotalUnits,
                ProgressText = $"T: {(int)workPackageItem.TaskProgress.CompletedPercentage}% | U: {(int)workPackageItem.UnitsProgress.CompletedPercentage}%",
                IsUnscheduled = workPackageItem.IsUnscheduled,
                ShowDocLagPill = ShouldShowDocLagPill(workPackageItem.UnitsProgress.CompletedPercentage, workPackageItem.TaskProgress.CompletedPercentage),
                ShowVerifyPill = ShouldShowVerifyPill(workPackageItem.TaskProgress.CompletedPercentage, workPackageItem.UnitsProgress.CompletedPercentage),
                ShowCloseoutPill = IsCloseout(workPackageItem.TaskProgress, workPackageItem.UnitsProgress),
                DevicesWithIssuesCount = devicesWithOpenIssuesCountDictionary.GetValueOrDefault(workPackageItem.WorkPackage.Id, 0),
            });
        }

        return workPackageListModels;
    }

    /// <summary>
    /// Loads per-row lookups for the final mapping. P6 fields and progress are taken from the
    /// filtering stage when it produced them, and queried for the given IDs otherwise.
    /// </summary>
    private async Task<(Dictionary<long, List<string>> AssigneeNamesMap,
        Dictionary<long, P6CustomFieldModel> P6CustomFieldModelsMap,
        Dictionary<long, TaskProgressRecord> TasksProgress,
        Dictionary<long, UnitsProgressRecord> UnitsProgress,
        Dictionary<long, int> DevicesWithOpenIssuesCount)>
        LoadWorkPackageRelatedDataAsync(
            DataContext dc,
            IReadOnlyCollection<WorkPackageProjection> workPackageList,
            Dictionary<long, P6CustomFieldModel> p6FieldsFromFilter,
            Dictionary<long, TaskProgressRecord>? precomputedTasksProgress,
            Dictionary<long, UnitsProgressRecord>? precomputedUnitsProgress,
            bool hasPrecomputedProgress,
            CancellationToken ct)
    {
        // workPackageList is already paged at this point, so every query below is limited to one
        // page of IDs.
        var srIds = workPackageList.Select(sr => sr.Id).ToHashSet();

        var assigneeNamesMap = await GetAssigneeNamesForSrIdMapAsync(dc, srIds, ct);

        Dictionary<long, P6CustomFieldModel> p6CustomFieldModelsMap;
        // A non-empty map means the in-memory filter path loaded P6 fields; it is copied so later
        // changes to either dictionary stay separate.
        if (p6FieldsFromFilter.Count > 0)
        {
            p6CustomFieldModelsMap = new Dictionary<long, P6CustomFieldModel>(p6FieldsFromFilter);
        }
        else
        {
            // Reached on the SQL-paged path and whenever the filter loaded no P6 fields at all, so
            // those rows still get their P6 data.
            p6CustomFieldModelsMap = await DoResolveP6CustomFieldModelsMapAsync(dc, srIds, ct);
        }

        var devicesWithOpenIssuesCountDictionary = await GetDevicesWithOpenIssuesCountAsync(dc, srIds, ct);

        // The flag, not null checks, selects the source. On the SQL-paged path the precomputed
        // dictionaries are empty and the flag is false, so progress is loaded here.
        var (tasksProgress, unitsProgress) = hasPrecomputedProgress
            ? (precomputedTasksProgress!, precomputedUnitsProgress!)
            : await ResolveProgressDictionaries(dc, srIds, ct);

        return (assigneeNamesMap, p6CustomFieldModelsMap, tasksProgress, unitsProgress, devicesWithOpenIssuesCountDictionary);
    }

    /// <summary>
    /// Two-stage loading approach: Query work packages first without loading tasks, then aggregate tasks separately.
    /// </summary>
    private async Task<WorkPackageQueryResult> BuildAndFilterWorkPackagesAsync(
        DataContext dc,
        User currentUser,
        CancellationToken ct)
    {
        var startTimestamp = Stopwatch.GetTimestamp();
        IPageable pageable = this;
        Logger.LogDebug(
            "Building and filtering work packages. Paging: {IsPaged}, Page: {Page}, PageSize: {PageSize}, PriorityAndTiming: {PriorityAndTiming}, StatusIds: {StatusCount}",
            pageable.IsPaged, pageable.Page, pageable.PageSize, PriorityAndTiming, StatusIds.Count);

        // Carries the category, open-state, has-tasks, assignee and contract filters, already
        // de-duplicated.
        var query = BuildBaseQuery(dc, currentUser);

        // An empty SystemIds skips the hierarchy step entirely rather than matching nothing.
        var isHierarchyFilterActive = SystemIds.Count > 0;
        var systemRootCount = 0;
        if (isHierarchyFilterActive)
        {
            // The root paths are materialized so that an empty result can short-circuit before any
            // more queries run.
            var selectedSystemRootPaths = await WorkPackageAction
                .BuildSelectedSystemRootPathsQuery(dc, SystemIds)
                .ToListAsync(ct);
            systemRootCount = selectedSystemRootPaths.Count;

            Logger.LogInformation(
                "{TypeName} hierarchy filter. Active={IsActive}, InputSystems={InputSystems}, ResolvedRoots={ResolvedRoots}",
                TypeName,
                isHierarchyFilterActive,
                SystemIds.Count,
                systemRootCount);

            // Selected systems that resolve to no roots give an empty result rather than falling
            // back to the unfiltered list.
            if (systemRootCount == 0)
            {
                Logger.LogInformation(
                    "{TypeName} hierarchy filter produced no valid roots. Returning empty scope. Elapsed: {Elapsed}",
                    TypeName,
                    startTimestamp.GetElapsedTime());

                return CreateEmptyQueryResult();
            }

            // Left as a query and used with Contains, so the hierarchy restriction is sent to the
            // database as a subquery instead of loading IDs into memory.
            var hierarchyWorkPackageIdQuery = WorkPackageAction.BuildHierarchyOpenTaskWorkPackageIdQuery(
                dc,
                selectedSystemRootPaths);

            query = query.Where(workPackage => hierarchyWorkPackageIdQuery.Contains(workPackage.Id));
        }
        else
        {
            Logger.LogInformation(
                "{TypeName} hierarchy filter. Active={IsActive}, InputSystems={InputSystems}, ResolvedRoots={ResolvedRoots}",
                TypeName,
                false,
                0,
                0);
        }

        // The due-date/priority groupings and the unscheduled exclusion need task aggregates and
        // P6 dates, so they cannot run in SQL and full materialization is needed first.
        var requiresInMemoryFiltering =
            PriorityAndTiming != WorkPackagePriorityAndTiming.All
            || !IncludeUnscheduled;

        // Stays null unless SQL paging runs. ApplyGroupingFilterAsync then counts the query
        // itself, because a count after Skip/Take would return at most PageSize.
        int? totalFilteredCount = null;

        if (pageable.IsPaged && !requiresInMemoryFiltering)
        {
            // Counted before Skip/Take so the summary bar reports every matching row, not only the
            // current page.
            totalFilteredCount = await query.CountAsync(ct);

            // Null due dates sort last (key 1 against 0), then by due date or creation date, and
            // Id breaks ties. The tie-break makes Skip/Take stable, so no row repeats or vanishes
            // between pages.
            query = query
                .OrderBy(sr => sr.DueDate == null ? 1 : 0)
                .ThenBy(sr => sr.DueDate ?? sr.Created)
                .ThenBy(sr => sr.Id)
                .Skip(pageable.Page * pageable.PageSize).Take(pageable.PageSize);
            Logger.LogDebug("Applied SQL paging: Skip({Skip}) Take({Take})", pageable.Page * pageable.PageSize, pageable.PageSize);
        }
        else if (requiresInMemoryFiltering)
        {
            Logger.LogDebug("Deferring paging to after in-memory grouping filter");
        }

        // The in-memory flag is passed as the paging flag, so paging happens inside only when SQL
        // paging was skipped.
        var (filteredCandidates, p6FieldsFromFilter, filteredCount, precomputedTasksProgress, precomputedUnitsProgress,
            hasPrecomputedProgress) =
            await ApplyGroupingFilterAsync(dc, query, pageable, requiresInMemoryFiltering, totalFilteredCount, IncludeUnscheduled, ct);

        Logger.LogInformation(
            "Built and filtered work packages. Count: {Count}, P6Fields: {P6Count}, Elapsed: {Elapsed}",
            filteredCandidates.Count,
            p6FieldsFromFilter.Count,
            startTimestamp.GetElapsedTime());

        return new WorkPackageQueryResult(
            filteredCandidates,
            p6FieldsFromFilter,
            filteredCount,
            precomputedTasksProgress,
            precomputedUnitsProgress,
            hasPrecomputedProgress);
    }

    /// <summary>
    /// Starts from SRs joined to their category and keeps Task-type categories, open work packages
    /// and rows with AllTasks above zero, then adds the assignee and contract filters.
    /// </summary>
    private IQueryable<SR> BuildBaseQuery(DataContext dc, User currentUser)
    {
        var srQuery = dc.Set<SR>();

        // An inner join, so SRs with no category are excluded; the long? key lets it match the
        // nullable CategoryId.
        var wpQuery = srQuery
            .Join(
                dc.Set<SRCategory>(),
                sr => sr.CategoryId,
                category => (long?)category.Id,
                (sr, category) => new
                {
                    sr,
                    category
                })
            .Where(h => 
                h.category.Type.HasValue
                && h.category.Type.Value == MaintenanceCategoryType.Task)
            .Select(h => h.sr)
            .WhereWorkPackageIsOpen();

        // Filter SRs to those that have tasks
        var wpQueryQueryForAllTasks = 
            wpQuery
                .Where(sr => sr.AllTasks > 0);

        // Picks the assignee scope. Example: {5, 9} filters on those two users. {} with the
        // default on gives {current user}. {0} alone, or {} with the default off, gives an empty
        // set, which means no assignee filter.
        var userIdsToFilter = AssigneeIds.Count > 0 && !(AssigneeIds.Count == 1 && AssigneeIds.Contains(AllUsersId))
            ? AssigneeIds
            : (AssigneeIds.Count == 0 && DefaultToCurrentUserOnEmptyFilter
                ? [currentUser.Id]
                : []);

        if (userIdsToFilter.Count > 0)
        {
            // An SR with two matching assignees comes out of this join twice, which is why
            // Distinct is applied before returning.
            wpQueryQueryForAllTasks = wpQueryQueryForAllTasks
                .Join(
                    dc.Set<SRAssignee>(),
                    sr => (long?)sr.Id,
                    srAssignee => srAssignee.SrId,
                    (sr, srAssignee) => new
                    {
                        sr,
                        srAssignee
                    })
                .Where(h => 
                    h.srAssignee.UserId.HasValue && userIdsToFilter.Contains(h.srAssignee.UserId.Value))
                .Select(h => h.sr);
        }

        // SRs without a contract are excluded whenever any contract is selected.
        if (ContractIds.Count > 0)
        {
            wpQueryQueryForAllTasks = wpQueryQueryForAllTasks
                .Where(sr => sr.ContractId.HasValue && ContractIds.Contains(sr.ContractId.Value));
        }

        // Removes duplicates from the assignee join so counts, paging and later projections see
        // each SR once.
        var result = wpQueryQueryForAllTasks.Distinct();

        return result;
    }

    /// <summary>
    /// Count zero and HasPrecomputedProgress false; Execute sees an empty list and returns before
    /// loading related data.
    /// </summary>
    private static WorkPackageQueryResult CreateEmptyQueryResult()
    {
        var p6FieldsFromFilter = new Dictionary<long, P6CustomFieldModel>();
        var tasksProgress = new Dictionary<long, TaskProgressRecord>();
        var unitsProgress = new Dictionary<long, UnitsProgressRecord>();

        return new WorkPackageQueryResult(
            [],
            p6FieldsFromFilter,
            0,
            tasksProgress,
            unitsProgress,
            false);
    }

    /// <summary>
    /// Shown is the filtered count, open is the count with only the base filters, and hidden is
    /// their difference. Example: 40 open and 12 shown gives 28 hidden.
    /// </summary>
    private static async Task<EntityListSummaryBarModel> ResolveSummaryAsync(
        DataContext dc,
        int filteredCount,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var totalOpenCount = await GetTotalOpenWorkPackagesCountAsync(dc, ct);
        // Clamped at zero so the hidden count never goes negative when the filtered count is
        // larger than the total.
        var hiddenByFilters = Math.Max(totalOpenCount - filteredCount, 0);

        return new EntityListSummaryBarModel
        {
            EntityNamePlural = AppResources.WorkPackages,
            ShownItemsCount = filteredCount,
            OpenItemsCount = totalOpenCount,
            HiddenByFiltersItemsCount = hiddenByFilters
        };
    }

    /// <summary>
    /// Applies the status filter, then either projects rows directly in SQL or runs the two-stage
    /// in-memory grouping filter. Returns rows, P6 fields, the count before paging, and optional
    /// progress.
    /// </summary>
    private async Task<(List<WorkPackageProjection> FilteredCandidates,
        Dictionary<long, P6CustomFieldModel> P6CustomFieldsMap,
        int FilteredCount,
        Dictionary<long, TaskProgressRecord>? PrecomputedTasksProgress,
        Dictionary<long, UnitsProgressRecord>? PrecomputedUnitsProgress,
        bool HasPrecomputedProgress)>
        ApplyGroupingFilterAsync(
            DataContext dc,
            IQueryable<SR> query,
            IPageable pageable,
            bool requiresInMemoryPaging,
            int? precomputedFilteredCount,
            bool includeUnscheduled,
            CancellationToken ct)
    {
        // Filter by status IDs
        if (StatusIds != null && StatusIds.Count > 0)
        {
            // Added to the query passed in. On the SQL-paged path that query already carries
            // Skip/Take, so the status condition is composed after the paging operators.
            query = query.Where(sr =>
                sr.StateId.HasValue && StatusIds.Contains(sr.StateId.Value));
        }

        // Compute Canceled/Closed status kinds for the SQL projection
        var srCanceledKind = EnumExtensions.GetEnumMemberAttributeValue(SRLogicalStateType.SrCanceled);
        // The Kind values come from enum member attributes, so the Logicals comparisons below must
        // use these strings rather than the enum values.
        var srClosedKind = EnumExtensions.GetEnumMemberAttributeValue(SRLogicalStateType.SrClosed);

        // Fast path: no grouping and nothing unscheduled to drop, so no task aggregation or P6
        // lookup is needed before returning.
        if (PriorityAndTiming == WorkPackagePriorityAndTiming.All && includeUnscheduled)
        {
            Logger.LogDebug("Materializing work packages without grouping filter with SQL projection");

            // Reuses the pre-paging count when SQL paging ran; otherwise this query is unpaged and
            // counting it gives the full total.
            var totalCount = precomputedFilteredCount ?? await query.CountAsync(ct);

            var workPackages = await query.Select(sr => new WorkPackageProjection
            {
                Id = sr.Id,
                Name = sr.Name,
                Number = sr.Number,
                StateName = sr.State != null ? sr.State.Name : string.Empty,
                StateColor = sr.State != null ? sr.State.Color : 0,
                Closed = sr.Closed,
                DueDate = sr.DueDate,
                IsCancelled = sr.State != null && sr.State.Logicals.Any(logical => logical.Kind == srCanceledKind),
                IsClosed = sr.State != null && sr.State.Logicals.Any(logical => logical.Kind == srClosedKind),
                Created = sr.Created
            }).AsNoTracking().ToListAsync(ct);

            // Empty P6 map and false flag make LoadWorkPackageRelatedDataAsync query both P6
            // fields and progress for the returned rows.
            return (workPackages, new Dictionary<long, P6CustomFieldModel>(), totalCount,
                new Dictionary<long, TaskProgressRecord>(), new Dictionary<long, UnitsProgressRecord>(), false);
        }

        // Local time; today and the fourteen-day window passed to the priority filters are all
        // derived from this one value, so every rule in this call uses the same instant.
        var now = DateTime.Now;
        var today = now.Date;
        var twoWeeksFromNow = now.AddDays(14);

        Logger.LogDebug("Stage 1: Loading work package candidates WITHOUT tasks for grouping filter: {PriorityAndTiming} with SQL projection", PriorityAndTiming);

        // Stage 1 loads every candidate without paging, because the priority filters must see all
        // rows before a page can be cut.
        var candidateProjections = await query.Select(sr => new WorkPackageProjection
        {
            Id = sr.Id,
            Name = sr.Name,
            Number = sr.Number,
            StateName = sr.State != null ? sr.State.Name : string.Empty,
            StateColor = sr.State != null ? sr.State.Color : 0,
            Closed = sr.Closed,
            DueDate = sr.DueDate,
            IsCancelled = sr.State != null && sr.State.Logicals.Any(logical => logical.Kind == srCanceledKind),
            IsClosed = sr.State != null && sr.State.Logicals.Any(logical => logical.Kind == srClosedKind),
            Created = sr.Created
        }).AsNoTracking().ToListAsync(ct);

        // Keeps the first projection for each Id, so later lookups and counts see each work
        // package once.
        var candidates = candidateProjections.GroupBy(sr => sr.Id).Select(g => g.First()).ToList();

        if (candidates.Count == 0)
        {
            Logger.LogDebug("No work package candidates found for grouping filter");
            var emptyP6Fields = new Dictionary<long, P6CustomFieldModel>();
            var emptyTasksProgress = new Dictionary<long, TaskProgressRecord>();
            var emptyUnitsProgress = new Dictionary<long, UnitsProgressRecord>();
            return (new List<WorkPackageProjection>(), emptyP6Fields, 0, emptyTasksProgress,
                emptyUnitsProgress, false);
        }

        Logger.LogDebug("Stage 1: Loaded {Count} work package candidates without tasks (deduplicated from {DuplicateCount})",
            candidates.Count, candidateProjections.Count);

        // The ID set given to the P6 action alongside the ID query built from the same filtered
        // query.
        var workPackageIds = candidates.Select(sr => sr.Id).ToHashSet();

        var wpIdQuery = query.Select(sr => sr.Id);
        // Receives both the candidate IDs and a factory returning the filtered ID query, so the
        // action can select by query instead of by a long ID list.
        var p6FieldsFromFilter = await new GetWorkPackageP6CustomFieldsAction(workPackageIds)
        {
            WorkPackageIdQueryFactory = _ => wpIdQuery
        }.Execute(dc, ct);

        Logger.LogDebug("Stage 1: Loaded P6 custom fields for {Count} work packages", p6FieldsFromFilter.Count);

        Logger.LogDebug("Stage 2: Aggregating task data for {Count} work package candidates", candidates.Count);

        // Stage 2 aggregates ImmsTask rows per SR in one GROUP BY, with Completed, UnableToPerform
        // and Approved counted as done. Example: estimates 2, 3 and null done plus 5 open give 4
        // tasks, 3 completed, 10 total units and 5 completed units.
        var taskAggregates = await dc
            .Set<Task>()
            .OfType<ImmsTask>()
            .Where(t => t.SrId.HasValue && wpIdQuery.Contains(t.SrId.Value))
            .GroupBy(t => t.SrId!.Value)
            .Select(g => new
            {
                WorkPackageId = g.Key,
                TotalTasks = g.Count(),
                CompletedTasks = g.Count(t =>
                    t.Status == TaskStatus.Completed
                    || t.Status == TaskStatus.UnableToPerform
                    || t.Status == TaskStatus.Approved),
                TotalUnits = g.Sum(t => t.UnitsEstimate ?? 0),
                CompletedUnits = g.Sum(t =>
                    (t.Status == TaskStatus.Completed
                     || t.Status == TaskStatus.UnableToPerform
                     || t.Status == TaskStatus.Approved)
                        ? (t.UnitsEstimate ?? 0)
                        : 0)
            })
            .AsNoTracking()
            .ToListAsync(ct);

        // Rebuilt as a dictionary so BuildEvaluationData can find each candidate's aggregate by
        // ID.
        var taskAggregatesDictionary = new Dictionary<long, TaskAggregate>(taskAggregates.Count);
        foreach (var aggregate in taskAggregates)
        {
            taskAggregatesDictionary[aggregate.WorkPackageId] = new TaskAggregate
            {
                TotalTasks = aggregate.TotalTasks,
                CompletedTasks = aggregate.CompletedTasks,
                TotalUnits = aggregate.TotalUnits,
                CompletedUnits = aggregate.CompletedUnits
            };
        }

        // Candidates without any ImmsTask rows get no evaluation entry, so the priority filters
        // and the unscheduled check never select them.
        var workPackageEvaluationData = BuildEvaluationData(candidates, taskAggregatesDictionary, p6FieldsFromFilter);

        Logger.LogDebug("Stage 2: Built evaluation data for {Count} work packages", workPackageEvaluationData.Count);

        Logger.LogDebug("Applying in-memory filter for priority and timing: {PriorityAndTiming}", PriorityAndTiming);

        // Each filter returns the matching IDs from the evaluation data. All maps to null, which
        // is reached here only when unscheduled rows must still be dropped.
        var filteredWorkPackageIdList = PriorityAndTiming switch
        {
            WorkPackagePriorityAndTiming.PastDue
                => FilterPastDue(workPackageEvaluationData, today),
            WorkPackagePriorityAndTiming.DueToday
                => FilterDueToday(workPackageEvaluationData, today),
            WorkPackagePriorityAndTiming.DueSoon
                => FilterDueSoon(workPackageEvaluationData, now, twoWeeksFromNow),
            WorkPackagePriorityAndTiming.InProgress
                => FilterInProgress(workPackageEvaluationData),
            WorkPackagePriorityAndTiming.ShouldBeInProgress
                => FilterShouldBeInProgress(workPackageEvaluationData, today),
            WorkPackagePriorityAndTiming.Closeout
                => FilterCloseouts(workPackageEvaluationData),
            WorkPackagePriorityAndTiming.Unscheduled
                => FilterUnscheduled(workPackageEvaluationData),
            _ => null // WorkPackagePriorityAndTiming.All
        };

        // If the Unscheduled filter matched every candidate, use all candidates.
        if (PriorityAndTiming == WorkPackagePriorityAndTiming.Unscheduled
            && filteredWorkPackageIdList is { Count: > 0 }
            && filteredWorkPackageIdList.Count >= workPackageEvaluationData.Count)
        {
            // The replacement holds each evaluated ID once, in evaluation-data order.
            filteredWorkPackageIdList = workPackageEvaluationData.Select(wp => wp.WorkPackageId).ToList();
        }

        // Null means no priority grouping; only the unscheduled exclusion applies, scoped to every
        // work package that has evaluation data.
        if (filteredWorkPackageIdList == null)
        {
            Logger.LogDebug("No filter applied for priority and timing: {PriorityAndTiming}, returning all candidates", PriorityAndTiming);

            var allFilteredCandidates = candidates.ToList();
            var filteredCountFromAll = allFilteredCandidates.Count;

            // Scope is the evaluated IDs, so a candidate with no task aggregate is never counted
            // as scheduled and is removed when unscheduled rows are excluded.
            var allFilteredWorkPackageIds = workPackageEvaluationData.Select(wp => wp.WorkPackageId).ToHashSet();
            (allFilteredCandidates, p6FieldsFromFilter, filteredCountFromAll) =
                ApplyIncludeUnscheduledFilter(
                    allFilteredCandidates,
                    filteredCountFromAll,
                    allFilteredWorkPackageIds,
                    includeUnscheduled,
                    p6FieldsFromFilter,
                    workPackageEvaluationData);

            // The count was taken before this Skip/Take, so the summary still reports the full
            // filtered total. The rows here are in projection order, not yet sorted by due date.
            if (requiresInMemoryPaging && pageable.IsPaged)
            {
                allFilteredCandidates = allFilteredCandidates
                    .Skip(pageable.Page * pageable.PageSize)
                    .Take(pageable.PageSize)
                    .ToList();
                Logger.LogDebug("Applied in-memory paging to unfiltered results: Skip({Skip}) Take({Take})",
                    pageable.Page * pageable.PageSize, pageable.PageSize);
                // Progress is loaded from DeviceTask for only the page's IDs and returned with the
                // flag true, so Execute does not query it again.
                var (progressTasksAll, progressUnitsAll) = await ResolveProgressDictionaries(
                    dc,
                    allFilteredCandidates.Select(sr => sr.Id).ToHashSet(),
                    ct);
                return (allFilteredCandidates, p6FieldsFromFilter, filteredCountFromAll,
                    progressTasksAll, progressUnitsAll, true);
            }

            var (progressTasksAllFull, progressUnitsAllFull) = await ResolveProgressDictionaries(
                dc,
                allFilteredCandidates.Select(sr => sr.Id).ToHashSet(),
                ct);
            return (allFilteredCandidates, p6FieldsFromFilter, filteredCountFromAll,
                progressTasksAllFull, progressUnitsAllFull, true);
        }

        // Keeps candidate projection order and drops filter IDs that have no candidate.
        var filteredIdSet = filteredWorkPackageIdList.ToHashSet();
        var filteredCandidates2 = candidates.Where(sr => filteredIdSet.Contains(sr.Id)).ToList();

        // Counted before paging so the summary bar reports all rows that pass the grouping filter.
        var filteredCount2 = filteredCandidates2.Count;
        (var filteredCandidates, p6FieldsFromFilter, filteredCount2) =
            ApplyIncludeUnscheduledFilter(
                filteredCandidates2,
                filteredCount2,
                filteredIdSet,
                includeUnscheduled,
                p6FieldsFromFilter,
                workPackageEvaluationData);

        // Apply pagination after grouping filter if needed
        if (requiresInMemoryPaging && pageable.IsPaged)
        {
            // Same zero-based offset as SQL paging. Page 1 with PageSize 20 gives rows 20–39 of
            // the filtered list.
            filteredCandidates = filteredCandidates
                .Skip(pageable.Page * pageable.PageSize)
                .Take(pageable.PageSize)
                .ToList();
            Logger.LogDebug("Applied in-memory paging after grouping filter: Skip({Skip}) Take({Take})",
                pageable.Page * pageable.PageSize, pageable.PageSize);
        }

        Logger.LogDebug("In-memory filter returned {Count} work packages for priority and timing: {PriorityAndTiming}",
            filteredCandidates.Count, PriorityAndTiming);

        // Progress is resolved after paging so only the rows actually returned are aggregated.
        var (progressTasks, progressUnits) = await ResolveProgressDictionaries(
            dc,
            filteredCandidates.Select(sr => sr.Id).ToHashSet(),
            ct);
        return (filteredCandidates, p6FieldsFromFilter, filteredCount2,
            progressTasks, progressUnits, true);
    }

    /// <summary>
    /// When includeUnscheduled is false, keeps rows whose evaluation data shows tasks and a due
    /// date. The P6 map is trimmed to match, and the count becomes the kept row count.
    /// </summary>
    private static (List<WorkPackageProjection> WorkPackages, Dictionary<long, P6CustomFieldModel> P6Fields, int FilteredCount)
        ApplyIncludeUnscheduledFilter(
            List<WorkPackageProjection> currentResults,
            int currentCount,
            HashSet<long> scopeIds,
            bool includeUnscheduled,
            Dictionary<long, P6CustomFieldModel> p6CustomFieldsMap,
            List<WorkPackageEvaluationData> evaluationData)
    {
        // Also returns early on an empty input, which avoids scanning the evaluation data for
        // nothing.
        if (includeUnscheduled || currentResults.Count == 0)
        {
            return (currentResults, p6CustomFieldsMap, currentCount);
        }

        // A row counts as scheduled only if it is in scope, has at least one task and has an SR
        // due date; a P6 planned date alone is not enough.
        var scheduledIds = evaluationData
            .Where(data => scopeIds.Contains(data.WorkPackageId))
            .Where(data => data.TotalTasks > 0 && data.SrDueDate.HasValue)
            .Select(data => data.WorkPackageId)
            .ToHashSet();

        var scheduledResults = currentResults.Where(sr => scheduledIds.Contains(sr.Id)).ToList();
        var scheduledCount = scheduledResults.Count;

        // An empty map is returned as is, because filtering it would give the same empty result.
        var scheduledP6Map = p6CustomFieldsMap.Count > 0
            ? p6CustomFieldsMap
                .Where(kvp => scheduledIds.Contains(kvp.Key))
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value)
            : p6CustomFieldsMap;

        return (scheduledResults, scheduledP6Map, scheduledCount);
    }

    /// <summary>
    /// Applies the same category, open-state and AllTasks conditions as BuildBaseQuery but ignores
    /// every user-chosen filter, giving the "open" figure that hidden counts are measured against.
    /// </summary>
    private static Task<int> GetTotalOpenWorkPackagesCountAsync(
        DataContext dc,
        CancellationToken ct)
    {
        var wpQuery = dc.Set<SR>()
            .Join(
                dc.Set<SRCategory>(),
                sr => sr.CategoryId,
                category => (long?)category.Id,
                (sr, category) => new { sr, category })
            .Where(h => h.category.Type.HasValue && h.category.Type.Value == MaintenanceCategoryType.Task)
            .Select(h => h.sr)
            .WhereWorkPackageIsOpen();

        // Filter SRs to those that have tasks
        return wpQuery
            .Where(sr => sr.AllTasks > 0)
            .Select(sr => sr.Id)
            .Distinct()
            .CountAsync(ct);
    }

    /// <summary>
    /// Returns full names per work package ID, grouped in memory after one joined query; work
    /// packages with no assignee matching a user row in the join are absent from the result.
    /// </summary>
    private static async Task<Dictionary<long, List<string>>> GetAssigneeNamesForSrIdMapAsync(
        DataContext dc,
        HashSet<long> workPackageIds,
        CancellationToken ct)
    {
        // Guards the database round trip; an empty ID set would match nothing anyway.
        if (workPackageIds == null || workPackageIds.Count == 0)
        {
            return new Dictionary<long, List<string>>();
        }

        // The join is filtered by the NonRefOnly extension on users, and assignee rows without a
        // matching user are dropped by the inner join.
        return (await dc
                .Set<SRAssignee>()
                .Where(srAssignee => srAssignee.SrId.HasValue && workPackageIds.Contains(srAssignee.SrId.Value))
                .Join(
                    dc.Set<User>().NonRefOnly<User>(),
                    srAssignee => srAssignee.UserId,
                    user => (long?)user.Id,
                    (srAssignee, user) => new
                    {
                        SrId = srAssignee.SrId!.Value,
                        user.FullName,
                    })
                .AsNoTracking()
                .ToListAsync(ct))
            .GroupBy(x => x.SrId)
            .ToDictionary(
                g => g.Key,
                g => g.Select(x => x.FullName).ToList());
    }

    /// <summary>
    /// Used when the filtering stage supplied no P6 fields; unlike the filter-stage call it passes
    /// only the ID set.
    /// </summary>
    private static async Task<Dictionary<long, P6CustomFieldModel>> DoResolveP6CustomFieldModelsMapAsync(
        DataContext dc,
        HashSet<long> workPackageIds,
        CancellationToken ct)
    {
        if (workPackageIds == null || workPackageIds.Count == 0)
        {
            return new Dictionary<long, P6CustomFieldModel>();
        }

        return await new GetWorkPackageP6CustomFieldsAction(workPackageIds).Execute(dc, ct);
    }

    /// <summary>
    /// Aggregates DeviceTask rows per work package with the same done-status rule as stage 2. Work
    /// packages with no device tasks are left out, and BuildWorkPackageDetails then gives them
    /// empty records.
    /// </summary>
    private async Task<(Dictionary<long, TaskProgressRecord> TasksProgress, Dictionary<long, UnitsProgressRecord> UnitsProgress)>
        ResolveProgressDictionaries(DataContext dc, HashSet<long> workPackageIds, CancellationToken ct)
    {
        if (workPackageIds == null || workPackageIds.Count == 0)
        {
            return (new Dictionary<long, TaskProgressRecord>(), new Dictionary<long, UnitsProgressRecord>());
        }

        Logger.LogDebug("Loading device tasks for {Count} work packages to calculate progress", workPackageIds.Count);

        // One grouped SQL query returns counts and unit sums, so no task rows are brought into
        // memory.
        var aggregations = await dc.Set<DeviceTask>()
            .Where(dt => dt.SrId.HasValue && workPackageIds.Contains(dt.SrId.Value))
            .GroupBy(dt => dt.SrId!.Value)
            .Select(g => new
            {
                WorkPackageId = g.Key,
                TotalTasks = g.Count(),
                CompletedTasks = g.Count(t =>
                    t.Status == TaskStatus.Completed
                    || t.Status == TaskStatus.UnableToPerform
                    || t.Status == TaskStatus.Approved),
                TotalUnits = g.Sum(t => t.UnitsEstimate ?? 0),
                CompletedUnits = g.Sum(t =>
                    (t.Status == TaskStatus.Completed
                     || t.Status == TaskStatus.UnableToPerform
                     || t.Status == TaskStatus.Approved)
                        ? (t.UnitsEstimate ?? 0)
                        : 0)
            })
            .AsNoTracking()
            .ToListAsync(ct);

        var tasksProgressDictionary = new Dictionary<long, TaskProgressRecord>(aggregations.Count);
        var unitsProgressDictionary = new Dictionary<long, UnitsProgressRecord>(aggregations.Count);

        foreach (var aggregation in aggregations)
        {
            // Both dictionaries gain an entry under the same condition, so a work package has
            // either both progress records or neither.
            if (aggregation.TotalTasks > 0)
            {
                tasksProgressDictionary[aggregation.WorkPackageId] = new TaskProgressRecord
                {
                    TotalTaskCount = aggregation.TotalTasks,
                    CompletedTasksCount = aggregation.CompletedTasks
                };

                unitsProgressDictionary[aggregation.WorkPackageId] = new UnitsProgressRecord
                {
                    TotalUnits = aggregation.TotalUnits,
                    CompletedUnits = aggregation.CompletedUnits
                };
            }
        }

        Logger.LogDebug("Calculated progress for {WorkPackageCount} work packages via SQL GroupBy",
            tasksProgressDictionary.Count);

        return (tasksProgressDictionary, unitsProgressDictionary);
    }

    /// <summary>
    /// Combines each candidate with its task aggregate and P6 planned dates into the shape the
    /// priority filters read. Candidates with no aggregate are skipped, so the result can be
    /// shorter than candidates.
    /// </summary>
    private static List<WorkPackageEvaluationData> BuildEvaluationData(
        List<WorkPackageProjection> candidates,
        Dictionary<long, TaskAggregate> taskAggregates,
        Dictionary<long, P6CustomFieldModel> p6CustomFieldsMap)
    {
        var result = new List<WorkPackageEvaluationData>(candidates.Count);
        foreach (var wp in candidates)
        {
            if (taskAggregates.TryGetValue(wp.Id, out var aggregate))
            {
                var taskProgress = new TaskProgressRecord
                {
                    TotalTaskCount = aggregate.TotalTasks,
                    CompletedTasksCount = aggregate.CompletedTasks
                };

                var unitsProgress = new UnitsProgressRecord
                {
                    TotalUnits = aggregate.TotalUnits,
                    CompletedUnits = aggregate.CompletedUnits
                };

                // Status is derived from task counts alone; units and dates do not affect it.
                var status = ResolveWorkPackageStatus(taskProgress);

                p6CustomFieldsMap.TryGetValue(wp.Id, out var p6CustomField);

                // Open tasks are total minus completed, for example 7 tasks with 4 done gives 3
                // open. The P6 planned dates are null when the work package has no P6 entry.
                result.Add(new WorkPackageEvaluationData
                {
                    WorkPackageId = wp.Id,
                    Status = status,
                    UnitsPercentage = unitsProgress.CompletedPercentage,
                    OpenTasksCount = aggregate.TotalTasks - aggregate.CompletedTasks,
                    CompletedTasks = aggregate.CompletedTasks,
                    TotalTasks = aggregate.TotalTasks,
                    P6PlannedStartDate = p6CustomField?.P6PlannedStartDate,
                    P6PlannedFinishDate = p6CustomField?.P6PlannedFinishDate,
                    SrDueDate = wp.DueDate
                });
            }
        }
        return result;
    }

    /// <summary>
    /// Holds the stage-2 task counts and unit sums for one work package; units are double because
    /// they sum UnitsEstimate values.
    /// </summary>
    private sealed class TaskAggregate
    {
        public int TotalTasks { get; init; }
        public int CompletedTasks { get; init; }
        public double TotalUnits { get; init; }
        public double CompletedUnits { get; init; }
    }

    /// <summary>
    /// Carries the filtering result to Execute. HasPrecomputedProgress, not the nullability of the
    /// progress dictionaries, tells LoadWorkPackageRelatedDataAsync whether to reuse them.
    /// </summary>
    private sealed record WorkPackageQueryResult(
        List<WorkPackageProjection> WorkPackages,
        Dictionary<long, P6CustomFieldModel> P6Fields,
        int FilteredCount,
        Dictionary<long, TaskProgressRecord>? TasksProgress,
        Dictionary<long, UnitsProgressRecord>? UnitsProgress,
        bool HasPrecomputedProgress);
}
