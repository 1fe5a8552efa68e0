using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Action to fetch a list of device task models for a given device.
/// </summary>
public class GetDeviceTaskListModelAction : DeviceAction, IDataAction<TaskListDataModel>, IPageable
{
    /// <summary>
    /// Type name for logging.
    /// </summary>
    private const string TypeName = nameof(GetDeviceTaskListModelAction);

    /// <summary>
    /// Page number to fetch.
    /// </summary>
    public int Page { get; init; }

    /// <summary>
    /// Size of the page to fetch.
    /// </summary>
    public int PageSize { get; init; }

    /// <summary>
    /// Production cell task template IDs.
    /// </summary>
    public HashSet<long> ProductionCellTaskTemplateIds { get; init; }

    /// <summary>
    /// Contract IDs.
    /// </summary>
    public HashSet<long> ContractIds { get; init; }

    /// <summary>
    /// Task state IDs associated with the present tasks.
    /// </summary>
    public HashSet<TaskStatus> TaskStateIds { get; init; }

    /// <summary>
    /// Task template type IDs associated with the presented tasks.
    /// </summary>
    public HashSet<long> TaskTemplateTypeIds { get; init; }

    /// <summary>
    /// Location IDs.
    /// </summary>
    public HashSet<long> LocationIds { get; init; }

    /// <summary>        
    /// Filter by forms specification.
    /// </summary>
    public DeviceTaskListViewModel.FormFilter FormFilter { get; init; }

    /// <summary>
    /// IDs of users who have done the most activities on device tasks.
    /// </summary>
    public HashSet<long> UpdatedByIds { get; init; }

    /// <summary>
    /// IDs of users who have completed device tasks.
    /// </summary>
    public HashSet<long> CompletedByIds { get; init; }

    /// <summary>
    /// Amount of days to filter tasks by.
    /// </summary>
    public long CompletedOnDays { get; init; }

    /// <summary>
    /// Custom completion date.
    /// </summary>
    public DateTime? CompletedOnDaysCustomDate { get; init; }

    /// <summary>
    /// Selected system IDs.
    /// </summary>
    public HashSet<long> SystemIds { get; init; }

    /// <summary>
    /// Gives each row the action that toggles its selection for a bulk update.
    /// </summary>
    public Func<long, Action> GetSelectionToggleAction { get; init; }

    /// <summary>
    /// Search query to filter displayed device tasks by.
    /// </summary>
    public string SearchQuery { get; init; }

    /// <summary>
    /// Search query to filter displayed systems by.
    /// </summary>
    public string SystemSearchQuery { get; init; }

    /// <summary>
    /// Search query to filter displayed system types by.
    /// </summary>
    public string SystemTypeSearchQuery { get; init; }

    /// <summary>
    /// Search query to filter displayed task templates by.
    /// </summary>
    public string TaskTemplateSearchQuery { get; init; }

    /// <summary>
    /// Logger.
    /// </summary>
    private readonly ILogger logger = Logging.GetLogger<GetDeviceTaskListModelAction>();

    /// <summary>
    /// Executes the action using provided data context.
    /// <para>
    /// The following filters are applied at the database query level to reduce in-memory processing:
    /// <list type="bullet">
    ///   <item><description><see cref="ProductionCellTaskTemplateIds"/></description></item>
    ///   <item><description><see cref="FormFilter"/></description></item>
    ///   <item><description><see cref="TaskTemplateTypeIds"/></description></item>
    ///   <item><description><see cref="ContractIds"/></description></item>
    ///   <item><description><see cref="SearchQuery"/></description></item>
    ///   <item><description><see cref="SystemSearchQuery"/></description></item>
    ///   <item><description><see cref="SystemTypeSearchQuery"/></description></item>
    ///   <item><description><see cref="TaskTemplateSearchQuery"/></description></item>
    /// </list>
    /// </para>
    /// </summary>
    /// <param name="dc">Data context.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Result task.</returns>
    /// <exception cref="OperationCanceledException"><paramref name="ct"/> is cancelled.</exception>
    public async Task<TaskListDataModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        // The cancellation check runs before any query starts. Each helper checks again before its
        // own work.
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        long totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        Device? rootSystem = null;
        // A DeviceId of zero means no root system is used. If a nonzero ID matches no device, the
        // method returns an empty result with empty TaskIds and no summary.
        if(DeviceId != 0)
        {
            rootSystem = await GetDeviceAsync(dc, DeviceId, ct);
            if(rootSystem == null)
            {
                logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
                return new TaskListDataModel { TaskIds = [], Tasks = [] };
            }
        }

        long stepWatchStartTimestamp = Stopwatch.GetTimestamp();
        HashSet<string> materializedPaths = [];
        // Selected systems are turned into their materialized paths so that later filtering can
        // match descendants by prefix. A selected system without a path adds nothing. If none of
        // them has a path, the system filter matches no tasks at all.
        if (SystemIds.Any())
        {
            materializedPaths = await dc.Set<Device>()
                                        .Where(device => device.MaterializedPath != null && SystemIds.Contains(device.Id))
                                        .Select(device => device.MaterializedPath!.Path)
                                        .ToHashSetAsync(ct);
        }

        // IsPaged and Offset are read through the IPageable interface rather than through the
        // class.
        IPageable pageable = this;
        TaskListModel[] taskModels = await ResolveTasksAsync(dc, rootSystem, materializedPaths, ct);
        logger.LogInformation("{TypeName} task list resolved. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stepWatchStartTimestamp));

        HashSet<long>? taskIds = null;
        stepWatchStartTimestamp = Stopwatch.GetTimestamp();
        // Task IDs and the summary are built only for the first page, or when the list is not
        // paged. Later pages leave TaskIds null and SummaryBarModel unset, so callers must keep
        // what the first page returned.
        if(!pageable.IsPaged || pageable.Page == 0)
        {
            // With forTotalCount false, this query applies every filter that the list applies but
            // no Skip or Take. The ID set therefore covers all pages, not just this one.
            taskIds = await GenerateDeviceTaskQueryForCount(dc, rootSystem, materializedPaths, forTotalCount: false)
                            .Select(it => it.DeviceTask.Id)
                            .ToHashSetAsync(ct);

            logger.LogInformation("{TypeName} task ids resolved. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stepWatchStartTimestamp));
        }

        TaskListDataModel dataModel = new()
        {
            Tasks = taskModels,
            TaskIds = taskIds
        };

        // This uses the same condition as the task ID step, which guarantees that taskIds was
        // filled before the null-forgiving Count below.
        if(!pageable.IsPaged || pageable.Page == 0)
        {
            // The step stopwatch is not restarted here, so the logged elapsed time covers both the
            // task ID query and the total count.
            dataModel.SummaryBarModel = await ResolveSummaryAsync(dc, rootSystem, materializedPaths, taskIds!.Count, ct);
            logger.LogInformation("{TypeName} total device task count resolved. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stepWatchStartTimestamp));
        }

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
        return dataModel;
    }

    /// <summary>
    /// Queries the database and resolves <see cref="TaskListModel"/> data models with <see cref="TaskListModel.ContractNames"/> populated.
    /// </summary>
    /// <param name="dc">Data context.</param>
    /// <param name="rootSystem">Root system.</param>
    /// <param name="materializedPaths">Materialized paths.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Task list models.</returns>
    private async Task<TaskListModel[]> ResolveTasksAsync(DbContext dc, Device? rootSystem, HashSet<string> materializedPaths, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        IQueryable<DeviceTaskListQueryModel> query = GenerateDeviceTaskQuery(dc, rootSystem, materializedPaths);

        IPageable pageable = this;
        // Skip and Take are applied after ordering by task ID, so each row falls on the same
        // page from one request to the next.
        if(pageable.IsPaged)
        {
            query = query.OrderBy(model => model.DeviceTask.Id)
                         .Skip(pageable.Offset)
                         .Take(pageable.PageSize);
        }

        DeviceTaskListQueryModel[] results = await query.ToArrayAsync(ct);
        HashSet<long> deviceIds = results.Select(m => m.Device.Id).Distinct().ToHashSet();

        // Active contract names are fetched in one query for all devices on this page. They are
        // ordered by name, so each device's array is already sorted.
        var contracts = await dc.Set<DeviceContract>()
            .Where(it => deviceIds.Contains(it.DeviceId) && it.Contract.Status == ContractStatus.Active)
            .OrderBy(it => it.Contract.Name)
            .Select(it => new { it.DeviceId, it.Contract.Name })
            .ToListAsync(ct);
        // Grouping in memory keeps the name order produced by the OrderBy above.
        Dictionary<long, string[]> contractsByDevice = contracts.GroupBy(x => x.DeviceId).ToDictionary(g => g.Key, g => g.Select(x => x.Name).ToArray());

        TaskListModel[] taskModels = new TaskListModel[results.Length];
        for(int i = 0; i < results.Length; i++)
        {
            var r = results[i];
            // A device with no active contract gets an empty array rather than null.
            contractsByDevice.TryGetValue(r.Device.Id, out string[]? contractNames);
            taskModels[i] = new()
            {
                Id = r.DeviceTask.Id,
                Status = r.DeviceTask.Status,
                HasForm = r.DeviceTask.FormId.HasValue,
                UsesTerminationUi = TorqueManagementConfiguration.UsesTerminationUi(r.DeviceType.Description),
                IsBteTorqueEnabled = HasUserSession.IsBteTorqueEnabled(r.DeviceTaskTemplate?.Description),
                ContractNames = contractNames ?? [],
                DeviceDisplayName = r.Device.DisplayName,
                DeviceName = r.Device.Name,
                DeviceTypeName = r.DeviceType.Name,
                TemplateName = r.DeviceTaskTemplate.Name,
                OnSelected = GetSelectionToggleAction(r.DeviceTask.Id)
            };
        }

        return taskModels;
    }

    /// <summary>
    /// Intermediate model used when querying the database. Contains entities for result mapping to <see cref="TaskListModel"/>.
    /// </summary>
    private sealed class DeviceTaskListQueryModel
    {
        /// <summary>
        /// Device.
        /// </summary>
        public Device Device { get; init; }

        /// <summary>
        /// Device task.
        /// </summary>
        public DeviceTask DeviceTask { get; init; }

        /// <summary>
        /// Device type.
        /// </summary>
        public DeviceType DeviceType { get; init; }

        /// <summary>
        /// Device task template.
        /// </summary>
        public DeviceTaskTemplate DeviceTaskTemplate { get; init; }
    }

    /// <summary>
    /// Generates a composite device task query.
    /// </summary>
    /// <param name="dc">Data context.</param>
    /// <param name="rootSystem">Root system.</param>
    /// <param name="materializedPaths">Materialized paths.</param>
    /// <returns>Composite device task query.</returns>
    private IQueryable<DeviceTaskListQueryModel> GenerateDeviceTaskQuery(DbContext dc, Device? rootSystem, HashSet<string> materializedPaths)
    {
        IQueryable<DeviceTaskListQueryModel> query = GenerateBaseDeviceTaskQuery(dc, rootSystem);
        query = AddFilterQueryPredicates(dc, query);
        return AddMatchingQueryPredicates(dc, query, materializedPaths);
    }

    /// <summary>
    /// Resolves summary model.
    /// </summary>
    /// <param name="dc">Data context.</param>
    /// <param name="rootSystem">Root system.</param>
    /// <param name="materializedPaths">Materialized paths.</param>
    /// <param name="matchingItemsCount">Number of matching items count.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Summary bar model.</returns>
    private async Task<EntityListSummaryBarModel> ResolveSummaryAsync(DbContext dc, Device? rootSystem, HashSet<string> materializedPaths, int matchingItemsCount, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // The total uses only the base query, meaning the root system, device state and existing
        // joins, with no user filters. Hidden is total minus matching. For example, 120 total and
        // 45 matching gives 75 hidden.
        int totalItemsCount = await GenerateDeviceTaskQueryForCount(dc, rootSystem, materializedPaths, forTotalCount: true)
                                        .CountAsync(ct);

        return new EntityListSummaryBarModel()
        {
            EntityNamePlural = AppResources.Tasks,
            ShownItemsCount = matchingItemsCount,
            HiddenByFiltersItemsCount = totalItemsCount - matchingItemsCount,
            HideOpenCountInfo = true
        };
    }

    /// <summary>
    /// Generates device task query that only contains matching filtering that is necessary for the summary bar.
    /// </summary>
    /// <param name="dc">Data context.</param>
    /// <param name="rootSystem">Root system.</param>
    /// <param name="materializedPaths">Materialized paths.</param>
    /// <param name="forTotalCount">Truthy value indicating that the query will be used to count all tasks for the summary bar.</param>
    /// <returns>Task model query.</returns>
    private IQueryable<DeviceTaskListQueryModel> GenerateDeviceTaskQueryForCount(DbContext dc, Device? rootSystem, HashSet<string> materializedPaths, bool forTotalCount)
    {
        //Task query needs to compose with Task->Device->Task Template containment filtering so that results can be summarized
        IQueryable<DeviceTaskListQueryModel> query = GenerateBaseDeviceTaskQuery(dc, rootSystem);
        if(forTotalCount) return query; //Unfiltered query

        query = AddFilterQueryPredicates(dc, query);
        return AddMatchingQueryPredicates(dc, query, materializedPaths);
    }

    /// <summary>
    /// Generates a base device task query.
    /// </summary>
    /// <param name="dc">Data context.</param>
    /// <param name="rootSystem">Root system.</param>
    /// <returns>Base device task query.</returns>
    private static IQueryable<DeviceTaskListQueryModel> GenerateBaseDeviceTaskQuery(DbContext dc, Device? rootSystem)
    {
        //Task query needs to compose with Task->Device->Task Template containment filtering so that results can be summarized
        IQueryable<DeviceTask> deviceTaskQuery = dc.Set<DeviceTask>().AsNoTracking().NonRefOnly();
        // With a root system, only its descendants qualify. The root itself is excluded by ID, and
        // the rest are found by a path prefix match. Disabled devices and devices without a state
        // are always excluded, even from the unfiltered total count.
        IQueryable<Device> deviceQuery = dc.Set<Device>()
                                           .NonRefOnly()
                                           .Where(device => (rootSystem == null || //Unfiltered
                                                             (device.Id != rootSystem.Id && //Not filtering by root system
                                                              device.MaterializedPath != null && device.MaterializedPath.Path.StartsWith(rootSystem.MaterializedPath!.Path))) && //Account for materialized path hierarchy
                                                            !device.Disabled && device.StateId.HasValue); //No disabled behaviors

        IQueryable<DeviceTaskListQueryModel> query = deviceTaskQuery.Join(deviceQuery, //Tasks only target specific devices, joining on the device entity because this query is concerned with filtering by systems and root systems
            deviceTask => deviceTask.DeviceId,
            device => device.Id,
            static (deviceTask, device) => new DeviceTaskListQueryModel
            {
                Device = device,
                DeviceTask = deviceTask
            });

        IQueryable<DeviceType> deviceTypeQuery = dc.Set<DeviceType>().NonRefOnly(); //We don't care about device states here
        // Each device joins to exactly one type by TypeId, so this join does not duplicate tasks.
        query = query.Join(deviceTypeQuery, //There will always be a type
            model => model.Device.TypeId,
            deviceType => deviceType.Id,
            static (record, deviceType) => new DeviceTaskListQueryModel
            {
                Device = record.Device,
                DeviceTask = record.DeviceTask,
                DeviceType = deviceType
            });

        IQueryable<DeviceTaskTemplate> deviceTaskTemplateQuery = dc.Set<DeviceTaskTemplate>().NonRefOnly(); //No associated behaviors here
        // These are inner joins, so a task is dropped when its device, type or template row is
        // missing or filtered out. Every later filter and count only ever sees tasks that survive
        // these joins.
        return query.Join(deviceTaskTemplateQuery, //Task templates can be deleted after tasks are issued
            model => model.DeviceTask.TaskTemplateId,
            deviceTaskTemplate => deviceTaskTemplate.Id,
            static (model, deviceTaskTemplate) => new DeviceTaskListQueryModel
            {
                Device = model.Device,
                DeviceTask = model.DeviceTask,
                DeviceType = model.DeviceType,
                DeviceTaskTemplate = deviceTaskTemplate
            });
    }

    /// <summary>
    /// Adds injected filters to the device task query.
    /// </summary>
    /// <param name="dc">Data context.</param>
    /// <param name="query">Task query.</param>
    /// <returns>Expanded device task query.</returns>
    private IQueryable<DeviceTaskListQueryModel> AddFilterQueryPredicates(DbContext dc, IQueryable<DeviceTaskListQueryModel> query)
    {
        if(!string.IsNullOrWhiteSpace(SystemSearchQuery))
        {
            // This matches the system name or display name anywhere in the text. The input is
            // inserted as is, so any % or _ it contains act as wildcards.
            query = query.Where(model => EF.Functions.Like(model.Device.Name, $"%{SystemSearchQuery}%") ||
                                         EF.Functions.Like(model.Device.DisplayName, $"%{SystemSearchQuery}%"));
        }

        if(!string.IsNullOrWhiteSpace(SystemTypeSearchQuery ))
        {
            IQueryable<DeviceType> deviceQuery = dc.Set<DeviceType>()
                                                   .Where(deviceType => EF.Functions.Like(deviceType.Name, $"%{SystemTypeSearchQuery}%"));

            // The inner join keeps only tasks whose device type name contains the text. It adds no
            // columns.
            query = query.Join(deviceQuery, //There will always be a type
                record => record.Device.TypeId,
                deviceType => deviceType.Id,
                (record, _) => record);
        }

        if(!string.IsNullOrWhiteSpace(TaskTemplateSearchQuery))
        {
            IQueryable<DeviceTaskTemplate> deviceQuery = dc.Set<DeviceTaskTemplate>()
                                                           .Where(deviceTaskTemplate => EF.Functions.Like(deviceTaskTemplate.Name, $"%{TaskTemplateSearchQuery}%"));

            // The inner join keeps only tasks whose template name contains the text.
            query = query.Join(deviceQuery,
                    record => record.DeviceTask.TaskTemplateId,
                    deviceTaskTemplate => deviceTaskTemplate.Id,
                    (record, deviceTaskTemplate) => record);
        }

        return query;
    }

    /// <summary>
    /// Adds matching filters to the device task query.
    /// </summary>
    /// <param name="dc">Data context.</param>
    /// <param name="query">Task query.</param>
    /// <param name="materializedPaths">Materialized paths.</param>
    /// <returns>Expanded device task query.</returns>
    private IQueryable<DeviceTaskListQueryModel> AddMatchingQueryPredicates(DbContext dc, IQueryable<DeviceTaskListQueryModel> query, HashSet<string> materializedPaths)
    {
        // The current local time is captured once, so every relative date comparison in this query
        // uses the same instant.
        DateTime now = DateTime.Now;

        if(ProductionCellTaskTemplateIds.Count > 0)
        {
            // Only tasks that are open, in progress or paused qualify, and their template must be
            // one of the given IDs. Tasks without a template never match.
            query = query.Where(model => ((model.DeviceTask.Status == TaskStatus.Open ||
                                           model.DeviceTask.Status == TaskStatus.InProgress ||
                                           model.DeviceTask.Status == TaskStatus.Paused) &&
                                           model.DeviceTask.TaskTemplateId.HasValue && ProductionCellTaskTemplateIds.Contains(model.DeviceTask.TaskTemplateId.Value)));
        }

        if (ContractIds.Any())
        {
            IQueryable<SR> srQuery = dc.Set<SR>()
                                       .NonRefOnly()
                                       .Where(sr => sr.ContractId.HasValue && ContractIds.Contains(sr.ContractId.Value)); //Omit unresolved SR + CO associations and resolved via CO

            // Contracts are matched through the task's SR. Tasks with no SR, or whose SR has no
            // contract, drop out whenever a contract filter is set.
            query = query.Join(srQuery,
                model => model.DeviceTask.SrId,
                sr => sr.Id,
                static (model, _) => model);
        }

        if(TaskStateIds.Count > 0)
        {
            // Tasks without a status never match once a status filter is set.
            query = query.Where(model => model.DeviceTask.Status.HasValue && TaskStateIds.Contains(model.DeviceTask.Status.Value));
        }

        if (TaskTemplateTypeIds.Count > 0)
        {
            query = query.Where(model=> model.DeviceTask.TaskTemplate.TypeId.HasValue && TaskTemplateTypeIds.Contains(model.DeviceTask.TaskTemplate.TypeId.Value)); //Tasks may still have no test specification
        }

        if(LocationIds.Count > 0)
        {
            query = query.Where(model => model.DeviceTask.LocationId.HasValue && LocationIds.Contains(model.DeviceTask.LocationId.Value));
        }

        if (this.FormFilter != DeviceTaskListViewModel.FormFilter.All) //Differentiate between tests and form completions
        {
            // Forms keeps only tasks that have a form, NoForms keeps only tasks without one, and
            // All skips this filter.
            query = query.Where(model => (model.DeviceTask.FormId.HasValue && this.FormFilter == DeviceTaskListViewModel.FormFilter.Forms) ||
                                         (!model.DeviceTask.FormId.HasValue && this.FormFilter == DeviceTaskListViewModel.FormFilter.NoForms));
        }

        if(UpdatedByIds.Count > 0) //Filter by users having done activities on task
        {
            query = query.Where(model => model.DeviceTask.UpdatedById.HasValue && UpdatedByIds.Contains(model.DeviceTask.UpdatedById.Value));
        }

        if(CompletedByIds.Count > 0) //Filter by completed by users
        {
            query = query.Where(model => model.DeviceTask.CompletedById.HasValue && CompletedByIds.Contains(model.DeviceTask.CompletedById.Value));
        }

        // Zero disables the completion filter. A value of long.MaxValue selects the custom date
        // path. Any other value N keeps tasks completed after now minus N days. For example, 7
        // keeps tasks completed after the same time seven days ago.
        if(CompletedOnDays != 0) //Filter by completion date
        {
            if(CompletedOnDays != long.MaxValue)
            {
                query = query.Where(model => model.DeviceTask.Completed > now.AddDays(-CompletedOnDays));
            }
            else
            {
                // The custom path needs a date, and a missing one throws instead of silently
                // leaving the filter off.
                if(!CompletedOnDaysCustomDate.HasValue) throw new InvalidOperationException("CompletedOnDaysCustomDate cannot be null when specifying custom date");
                // This covers one whole calendar day, from midnight of the chosen date up to, but
                // not including, the next midnight.
                query = query.Where(model => model.DeviceTask.Completed.HasValue && model.DeviceTask.Completed.Value >= CompletedOnDaysCustomDate.Value.Date && model.DeviceTask.Completed.Value < CompletedOnDaysCustomDate.Value.AddDays(1).Date);
            }
        }

        if(SystemIds.Any())
        {
            // A task matches when its device path starts with any selected system's path, which
            // includes the selected system itself and everything beneath it.
            query = query.Where(model => model.Device.MaterializedPath != null && materializedPaths.Any(prefix => EF.Functions.Like(model.Device.MaterializedPath.Path, $"{prefix}%")));
        }

        if (!string.IsNullOrWhiteSpace(SearchQuery))
        {
            // The search matches device name, display name or template name anywhere in the text.
            // A blank template name is skipped rather than matched.
            query = query.Where(model => EF.Functions.Like(model.Device.Name, $"%{SearchQuery}%") ||
                                         EF.Functions.Like(model.Device.DisplayName, $"%{SearchQuery}%") ||
                                         (!string.IsNullOrWhiteSpace(model.DeviceTaskTemplate.Name) && EF.Functions.Like(model.DeviceTaskTemplate.Name, $"%{SearchQuery}%")));
        }

        return query;
    }
}
