/*
 * Loads one page of the case list, or the full set of exportable cases, for the user tied to the
 * session. Execute runs a fixed order of steps. It looks up the user, prepares temporary id tables
 * for large id filters, then resolves either export rows or case rows plus first-page categories
 * and summary. The case and count queries are built by one shared chain of filter helpers. That
 * chain reads the temp-table scopes and cached SR id sets stored in this instance's fields, so
 * those fields must be filled before the queries run.
 */
using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.QueryModels;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions;

using LordaLin.Imms.Data;
using Data.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LordaLin.Imms;
using LordaLin.Imms.Client;

/// <summary>
/// Fetch data associated with the case list action.
/// </summary>
public sealed partial class GetCaseListModelsAction(
    Utilities.ITimeZoneOffsetProvider timeZoneOffsetProvider,
    ILogger logger)
    : IDataAction<CaseListDataModel>, IPageable
{
    private const string TypeName = nameof(GetCaseListModelsAction);
    /// <summary>
    /// Device ids under the selected systems. GetSrIdsForSelectedSystemsAsync loads them once and
    /// reuses them for later calls on the same instance.
    /// </summary>
    private HashSet<long>? cachedSelectedDeviceIds;
    /// <summary>
    /// Null means not computed yet. An empty set means systems were selected but no SR is linked to
    /// any of their devices, and the query builders then return an empty query.
    /// </summary>
    private HashSet<long>? cachedSelectedSrIds;
    private HashSet<long>? cachedProductionCellSrIds;
    /// <summary>
    /// Assigned at the start of Execute and disposed when Execute returns. They are non-null only
    /// when the matching id set splits into more than one SqliteParameterChunker chunk.
    /// </summary>
    private TempTableScope? selectedSrScope;
    private TempTableScope? contractScope;
    private TempTableScope? productionCellSrScope;
    private DueDate? dueDate;
    public IHasUserSession? HasUserSession { get; init; }
    public HashSet<long> ProductionCellTaskTemplateIds { get; init; } = [];
    public HashSet<long> SystemIds { get; init; } = [];
    public HashSet<long> LocationIds { get; init; } = [];
    public HashSet<long> SrCategoryIds { get; init; } = [];
    public HashSet<long> IncludedSrCategoryIds { get; init; } = [];
    public HashSet<long> ExcludedSrCategoryIds { get; init; } = [];
    public HashSet<long> SymptomIds { get; init; } = [];
    public HashSet<long> SrStateIds { get; init; } = [];
    public HashSet<long> PriorityIds { get; init; } = [];
    public HashSet<long> ReportedByIds { get; set; } = [];
    public HashSet<long> AssigneeIds { get; init; } = [];
    public HashSet<long> ContractIds { get; init; } = [];
    public HashSet<long> CaseIds { get; init; } = [];
    public HashSet<MaintenanceCategoryType> CategoryTypes { get; init; } = [];
    public List<CaseCategoryListModel>? Categories { get; set; } = null;
    public EntityGrouping Grouping { get; init; } = EntityGrouping.DontGroup;
    public long CreatedDays { get; init; } = 0;
    public DateTime? CreatedDaysCustomDate { get; init; }
    public long UpdatedOnDays { get; init; } = 0;
    public DateTime? UpdatedOnDaysCustomDate { get; init; }
    /// <summary>
    /// The nullable backing field lets an unset due date read as DueDate.All.
    /// </summary>
    public DueDate DueDate
    {
        get => this.dueDate.GetValueOrDefault(DueDate.All);
        init => this.dueDate = value;
    }
    public string? SearchQuery { get; init; } = null;
    public string? SortItem { get; init; } = null;
    public bool SortAscending { get; init; } = true;
    /// <summary>
    /// When paging is on, Page 0 is the only page for which categories and the summary bar are
    /// computed.
    /// </summary>
    public int Page { get; init; } = 0;
    public int PageSize { get; init; } = 0;
    public bool HasCategories { get; init; }
    public long? CategoryId { get; init; }
    public ExportConfiguration? ExportConfig { get; init; }
    public bool FilterByCurrentUserUpdates { get; init; } = false;
    public LotoMyCaseOwnershipMode LotoMyCaseOwnership { get; init; } = LotoMyCaseOwnershipMode.AssignedOnly;
    public bool ScopeTotalCountToContractIds { get; init; } = false;
    /// <summary>
    /// Returns an empty model if no user resolves from HasUserSession. In export mode it fills only
    /// ExportableModels. Otherwise it fills Models, and fills Categories and SummaryBarModel when
    /// unpaged or on Page 0; each step's elapsed time is logged.
    /// </summary>
    public async Task<CaseListDataModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        var totalStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var currentUser = await UserQueries.GetUserAsync(dc, HasUserSession, ct);
        // With no user, no query runs and every collection in the result keeps its default.
        if (currentUser == null)
        {
            return new CaseListDataModel();
        }

        // A temp table is made only when ContractIds span more than one chunk. The await using
        // disposes it when Execute returns, so every query that reads contractScope must finish
        // inside this method.
        await using var contractTempTableScope = SqliteParameterChunker.Chunk(ContractIds, 0).Skip(1).Any()
            ? await dc.CreateTempTableScopeAsync("TempSelect_CaseListContractIds", ContractIds, ct)
            : null;
        // Kept in a field so the filter helpers can join against the temp table without extra
        // parameters.
        this.contractScope = contractTempTableScope;

        // This call fills cachedSelectedSrIds. The later calls inside GenerateCaseQueryAsync and
        // GenerateCaseAllMatchingQueryForCountAsync return the cached set instead of querying
        // again.
        var selectedSrIds = await GetSrIdsForSelectedSystemsAsync(dc, ct);
        await using var selectedSrTempTableScope = selectedSrIds is not null && SqliteParameterChunker.Chunk(selectedSrIds, 0).Skip(1).Any()
            ? await dc.CreateTempTableScopeAsync("TempSelect_SelectedSystemSrIds", selectedSrIds, ct)
            : null;
        this.selectedSrScope = selectedSrTempTableScope;

        var productionCellSrIds = await EnsureProductionCellSrIdsAsync(dc, ct);
        await using var productionCellTempTableScope = productionCellSrIds is not null && SqliteParameterChunker.Chunk(productionCellSrIds, 0).Skip(1).Any()
            ? await dc.CreateTempTableScopeAsync("TempSelect_ProductionCellSrIds", productionCellSrIds, ct)
            : null;
        this.productionCellSrScope = productionCellTempTableScope;

        var dataModel = new CaseListDataModel();
        
        // Export skips the paged case list, categories and summary entirely and returns after one
        // query plus detail population.
        if (ExportConfig is not null)
        {
            // only need exportable models
            dataModel.ExportableModels = await ResolveExportableCasesAsync(dc, currentUser, ct);
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalStartTimestamp));
            return dataModel;
        }

        var stepStartTimestamp = Stopwatch.GetTimestamp();
        dataModel.Models = await ResolveCasesAsync(dc, currentUser, ct);
        logger.LogInformation("{TypeName} cases resolved. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stepStartTimestamp));

        stepStartTimestamp = Stopwatch.GetTimestamp();
        // IsPaged and Offset are reached through the IPageable interface, so this is cast to it.
        IPageable pageable = this;
        if (HasCategories)
        {
            // Categories are computed only when HasCategories is set and the request is unpaged or
            // for the first page. Later pages leave Categories unset.
            if (!pageable.IsPaged || Page == 0)
            {
                dataModel.Categories = await ProcessCaseCategoriesDataAsync(dc, currentUser, ct);
                logger.LogInformation("{TypeName} categories resolved. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stepStartTimestamp));
                stepStartTimestamp = Stopwatch.GetTimestamp();
            }
        }

        if (!pageable.IsPaged || Page == 0)
        {
            dataModel.SummaryBarModel = await ResolveSummaryAsync(dc, currentUser, ct);
            logger.LogInformation("{TypeName} total case count resolved. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stepStartTimestamp));
        }

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalStartTimestamp));
        return dataModel;
    }
    /// <summary>
    /// Builds the ordered, category-filtered case query and applies paging only when IsPaged. It
    /// then hands the query to ResolveCaseListModelsAsync to turn rows into list models.
    /// </summary>
    private async Task<ICollection<CaseListModel>> ResolveCasesAsync(DataContext dc, User currentUser, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        var stepStartTimestamp = Stopwatch.GetTimestamp();
        var caseQuery = await GenerateCaseQueryAsync(dc, true, currentUser, true, ct);
        logger.LogInformation("{TypeName} generate case query. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stepStartTimestamp));

        stepStartTimestamp = Stopwatch.GetTimestamp();
        IPageable pageable = this;
        if (pageable.IsPaged)
        {
            // Order is applied inside GenerateCaseQueryAsync before this Skip/Take, which keeps
            // page boundaries consistent between requests.
            caseQuery = caseQuery.Skip(pageable.Offset).Take(PageSize);
        }
        var resolvedCases = await ResolveCaseListModelsAsync(dc, caseQuery, ct);
        logger.LogInformation("{TypeName} fetch case list. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stepStartTimestamp));
        return resolvedCases;
    }

    /// <summary>
    /// Builds the exportable query, applies the same SR filters as the list with category filtering
    /// on, and pairs each row with its field behaviors.
    /// </summary>
    private async Task<ICollection<CaseExportableItemModel>> ResolveExportableCasesAsync(DataContext dc, User currentUser, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        var stepStartTimestamp = Stopwatch.GetTimestamp();
        var caseExportableQuery = await GenerateCaseExportableQueryAsync(dc, ct);
        caseExportableQuery = GenerateSrFiltersQuery(dc, caseExportableQuery, true, currentUser);
        logger.LogInformation("{TypeName} generate exportable case query. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stepStartTimestamp));

        // IMPORTANT: Snapshot the exportable models BEFORE querying field behaviors.
        stepStartTimestamp = Stopwatch.GetTimestamp();
        // Materialized to an array first, so the field-behavior lookup below works from the fixed
        // set of rows rather than composing another query.
        var exportableModels = await caseExportableQuery.ToArrayAsync(ct);
        await PopulateExportableDetailsAsync(dc, exportableModels, ct);
        
        // Behaviors are fetched in one call for every (ContractId, CategoryId, StateId) triple in
        // the snapshot.
        var fieldBehaviorsByState = await SRCategoryStateFieldBehaviorQueries.GetSRCategoryStateFieldBehaviorsAsync(
            dc,
            exportableModels.Select(model => (model.ContractId, model.CategoryId, model.StateId)),
            ct);

        // A row whose triple has no entry gets the dictionary value type's default from
        // GetValueOrDefault.
        var exportable = exportableModels
            .Select(model => new CaseExportableItemModel(model, fieldBehaviorsByState.GetValueOrDefault((model.ContractId, model.CategoryId, model.StateId))))
            .ToArray();
        logger.LogInformation("{TypeName} fetch exportable case list. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stepStartTimestamp));
        return exportable;
    }

    /// <summary>
    /// Builds the same filter chain as GenerateCaseQueryAsync, but on the lighter
    /// BuildMinimalCaseQuery projection and without ordering, for counting matches.
    /// </summary>
    private async Task<IQueryable<CaseListQueryModel>> GenerateCaseAllMatchingQueryForCountAsync(DataContext dc, bool includeCategory, User currentUser, CancellationToken ct)
    {
        var selectedSrIds = await GetSrIdsForSelectedSystemsAsync(dc, ct);
        // An empty set (systems selected, nothing linked) differs from null (no system filter).
        // Only the empty case short-circuits.
        if (selectedSrIds is { Count: 0 })
        {
            // Where(_ => false) returns no rows, so these placeholder values are never read. The
            // projection exists only to give the caller an IQueryable of the expected type.
            return dc.Set<SR>().Where(_ => false).Select(sr => new CaseListQueryModel
            {
                SrId = 0,
                SrCreated = null,
                SrDueDate = null,
                SrLastModified = null,
                SrAllTasksCount = sr.AllTasks,
                SrName = string.Empty,
                SrNumber = string.Empty,
                SrDevices = new List<string>(),
                SrReportedOn = null,
                SrDrawingPinX = 0,
                SrDrawingPinY = 0,
                ContractId = null,
                ContractCalendarTimeZoneId = null,
                CreatedById = null,
                StateId = null,
                StateName = string.Empty,
                StateColor = 0,
                StateOrder = null,
                CategoryId = null,
                Category = null,
                PriorityId = null,
                PriorityColor = 0,
                PriorityNum = 0,
                LocationId = null,
                LocationName = string.Empty,
                UpdatedById = null
            });
        }

        // The filters are applied in the same order as in GenerateCaseQueryAsync so the count and
        // the list describe the same set of cases.
        IQueryable<CaseListQueryModel> matchingQuery = BuildMinimalCaseQuery(dc);
        matchingQuery = AddQueryModelIdsFilterIfNeeded(dc, selectedSrIds, matchingQuery);
        matchingQuery = AddCategoryTypesFilterIfNeeded(matchingQuery);
        matchingQuery = AddQueryModelSrCategoryIdScopeFilterIfNeeded(matchingQuery);
        matchingQuery = GenerateSrFiltersQuery(dc, matchingQuery, includeCategory, currentUser);
        matchingQuery = AddCaseIdsFilterIfNeeded(matchingQuery);

        return matchingQuery;
    }

    #region SR Generation

    /// <summary>
    /// Returns null when no SystemIds are given, meaning no system filter. Otherwise it returns,
    /// and caches, the distinct SR ids reached from the selected systems' devices, through device
    /// issues and through tasks.
    /// </summary>
    private async Task<HashSet<long>?> GetSrIdsForSelectedSystemsAsync(DataContext dc, CancellationToken ct)
    {
        if (SystemIds.Count == 0)
        {
            return null;
        }
        // Computed at most once per instance. Execute and both query builders all call this
        // method.
        if (cachedSelectedSrIds is not null)
        {
            return this.cachedSelectedSrIds;
        }

        if (cachedSelectedDeviceIds is null)
        {
            cachedSelectedDeviceIds = (await DeviceQueries.GetSelectedDeviceIdsInHierarchyAsync(dc, SystemIds, ct)).ToHashSet();
        }
        // No devices under the selected systems means no SRs can match, so an empty set is cached
        // and returned.
        if (cachedSelectedDeviceIds.Count == 0)
        {
            cachedSelectedSrIds = [];
            return cachedSelectedSrIds;
        }

        // When the device ids fit in one chunk, they are passed inline as a Contains filter, and
        // no temp table is needed.
        if (!SqliteParameterChunker.Chunk(cachedSelectedDeviceIds, 0).Skip(1).Any())
        {
            var deviceIssueSrIdsQuery = dc.Set<DeviceIssue>()
                .Where(di => cachedSelectedDeviceIds.Contains(di.DeviceId))
                .Select(di => di.SrId);

            // Tasks without a device or without an SR are skipped, so every value selected is a
            // real SR id.
            var taskSrIdsQuery = dc.Set<ImmsTask>()
                .Where(t => t.DeviceId != null && cachedSelectedDeviceIds.Contains(t.DeviceId.Value) && t.SrId != null)
                .Select(t => t.SrId!.Value);

            // Concat keeps duplicates, and the hash set removes them. For example, SR 7 linked by
            // both a device issue and a task appears once.
            cachedSelectedSrIds = await deviceIssueSrIdsQuery.Concat(taskSrIdsQuery).ToHashSetAsync(ct);
            return cachedSelectedSrIds;
        }

        // For larger device sets, the ids go into a temp table that is disposed when this method
        // returns. Both id queries below complete before that.
        await using var selectedDeviceScope = await dc.CreateTempTableScopeAsync("TempSelect_SelectedSystemDeviceIds", cachedSelectedDeviceIds, ct);

        var deviceSrIds = await QueryIdsByTempTableAsync<DeviceIssue>(dc, selectedDeviceScope, "SrId", "DeviceId", ct);
        var taskSrIds = await QueryIdsByTempTableAsync<ImmsTask>(dc, selectedDeviceScope, "SrId", "DeviceId", ct);
        // Merging into one hash set removes SR ids found through both device issues and tasks.
        cachedSelectedSrIds = [.. deviceSrIds, .. taskSrIds];
        return cachedSelectedSrIds;
    }
    /// <summary>
    /// Builds the detailed case projection and then applies the system, category type, SR category
    /// scope, SR filter and case id filters in that order. When orderQuery is true it also applies
    /// Order, so callers can page the result.
    /// </summary>
    private async Task<IQueryable<CaseListQueryModel>> GenerateCaseQueryAsync(DataContext dc, bool includeCategory, User currentUser, bool orderQuery, CancellationToken ct)
    {
        var selectedSrIds = await GetSrIdsForSelectedSystemsAsync(dc, ct);
        if (selectedSrIds is { Count: 0 })
        {
            return dc.Set<SR>().Where(_ => false).Select(sr => new CaseListQueryModel
            {
                SrId = 0,
                SrCreated = null,
                SrDueDate = null,
                SrLastModified = null,
                SrAllTasksCount = sr.AllTasks,
                SrName = string.Empty,
                SrNumber = string.Empty,
                SrDevices = new List<string>(),
                SrReportedOn = null,
                SrDrawingPinX = 0,
                SrDrawingPinY = 0,
                ContractId = null,
                ContractCalendarTimeZoneId = null,
                CreatedById = null,
                StateId = null,
                StateName = string.Empty,
                StateColor = 0,
                StateOrder = null,
                CategoryId = null,
                Category = null,
                PriorityId = null,
                PriorityColor = 0,
                PriorityNum = 0,
                LocationId = null,
                LocationName = string.Empty,
                UpdatedById = null
            });
        }

        IQueryable<CaseListQueryModel> caseQueryModel = BuildDetailedCaseQuery(dc);
        caseQueryModel = AddQueryModelIdsFilterIfNeeded(dc, selectedSrIds, caseQueryModel);
        caseQueryModel = AddCategoryTypesFilterIfNeeded(caseQueryModel);
        caseQueryModel = AddQueryModelSrCategoryIdScopeFilterIfNeeded(caseQueryModel);
        caseQueryModel = GenerateSrFiltersQuery(dc, caseQueryModel, includeCategory, currentUser);
        caseQueryModel = AddCaseIdsFilterIfNeeded(caseQueryModel);
        
        return orderQuery
            ? Order(caseQueryModel)
            : caseQueryModel;
    }
    #endregion
}
