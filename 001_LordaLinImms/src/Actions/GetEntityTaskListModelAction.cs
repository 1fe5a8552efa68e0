/*
 * Builds the task list for a case, or for a set of work tickets, as a filtered, sorted and paged
 * list plus a flag saying whether the total task count exceeds ten. Execute first expands any
 * selected systems into device ids and, for large sets, loads them into a temporary table. It then
 * picks the work-ticket or case path, and each path composes one query. Both paths add left joins
 * for form and locations, then the shared filters, then an assignee filter, and finally sort, page
 * and project. The temporary table scope is disposed only after both the list and the count have
 * run, because the composed query reads from it when it executes.
 */
using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Empty id sets and zero day counts mean "no filter" for that criterion. The init-only properties
/// (CaseId, UserId, Page, PageSize, IncludeAll, SearchQuery) must be set by the caller before
/// Execute runs.
/// </summary>
public class GetEntityTaskListModelAction(
    HashSet<long> workTicketIds,
    HashSet<long> systemIds,
    HashSet<long> locationIds,
    HashSet<long> assigneeIds,
    HashSet<TaskStatus> taskStateIds,
    HashSet<WorkFormType> formTypeIds,
    long dueDate,
    long updatedOnDays,
    string sortItem,
    bool sortAscending
    ) : IDataAction<EntityTaskListModel>, IPageable 
{
    private readonly ILogger logger = Logging.GetLogger<GetEntityTaskListModelAction>();

    /// <summary>
    /// The flag is a strict comparison: a total of 11 sets HasMoreThanTenTasks, while a total of
    /// exactly 10 does not.
    /// </summary>
    private const int ShowMoreCountThreshold = 10;

    private const string TypeName = nameof(GetEntityTaskListModelAction);

    public long CaseId { get; init; }
    public long UserId { get; init; }
    public int Page { get; init; }
    public int PageSize { get; init; }
    public bool IncludeAll { get; init; }
    public HashSet<long> WorkTicketIds { get; } = workTicketIds;
    public HashSet<long> SystemIds { get; } = systemIds;
    public HashSet<long> LocationIds { get; } = locationIds;
    public HashSet<TaskStatus> TaskStateIds { get; } = taskStateIds;
    public HashSet<long> AssigneeIds { get; } = assigneeIds;
    public HashSet<WorkFormType> FormTypeIds { get; } = formTypeIds;
    public long DueDate { get; } = dueDate;
    public long UpdatedOnDays { get; } = updatedOnDays;
    public string SortItem { get; } = sortItem;
    public bool SortAscending { get; } = sortAscending;
    public string? SearchQuery { get; init; }

    public async Task<EntityTaskListModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        // A null context throws at once, and a token that is already cancelled stops the call
        // before any query or logging.
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        var totalStartTimestamp = Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // With no systems selected, the null value disables the device filter entirely. If systems
        // are selected but the lookup returns an empty set, the Contains filter later matches
        // nothing and the list comes back empty.
        var selectedDeviceIds = SystemIds.Count == 0
            ? null
            : await DeviceQueries.GetSelectedDeviceIdsInHierarchyAsync(dc, SystemIds, ct);
        // A temp table is only created when the chunker splits the ids into more than one chunk.
        // Smaller sets stay in memory and are sent as query parameters instead.
        var selectedDeviceScope = selectedDeviceIds != null && SqliteParameterChunker.Chunk(selectedDeviceIds, 0).Skip(1).Any()
            ? await dc.CreateTempTableScopeAsync("TempSelect_EntityTaskListDeviceIds", selectedDeviceIds, ct)
            : null;

        try
        {
            // The two queries are awaited one after the other because a single DbContext cannot
            // run overlapping operations.
            var taskList = await ResolveTasksAsync(dc, selectedDeviceIds, selectedDeviceScope, ct);
            var taskCount = await ResolveTaskCountAsync(dc, ct);
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
                StopwatchUtils.GetElapsedTime(totalStartTimestamp));
            return new EntityTaskListModel
            {
                HasMoreThanTenTasks = taskCount > ShowMoreCountThreshold,
                TaskModels = taskList
            };
        }
        finally
        {
            if (selectedDeviceScope != null)
            {
                await selectedDeviceScope.DisposeAsync();
            }
        }
    }

    private Task<int> ResolveTaskCountAsync(
        DbContext dc,
        CancellationToken ct
        )
    {
        // A non-empty WorkTicketIds chooses work-ticket mode and CaseId is ignored. The count
        // receives only these ids, none of the filters, so HasMoreThanTenTasks reflects the
        // unfiltered total.
        return WorkTicketIds.Any()
            ? WorkTicketQueries.GetWorkTicketsTaskCountAsync(dc, WorkTicketIds, ct)
            : CaseQueries.GetCaseTaskCountAsync(dc, CaseId, ct);
    }

    private Task<IList<EntityTaskListModel.Model>> ResolveTasksAsync(
        DataContext dc,
        HashSet<long>? selectedDeviceIds,
        TempTableScope? selectedDeviceScope,
        CancellationToken ct
        )
    {
        return WorkTicketIds.Any()
            ? GetWorkTicketTasksAsync(dc, selectedDeviceIds, selectedDeviceScope, ct)
            : GetCaseTasksAsync(dc, selectedDeviceIds, selectedDeviceScope, ct);
    }

    private async Task<IList<EntityTaskListModel.Model>> GetWorkTicketTasksAsync(
        DataContext dc,
        HashSet<long>? selectedDeviceIds,
        TempTableScope? selectedDeviceScope,
        CancellationToken ct
        )
    {
        // One timestamp is taken and passed down, so the updated-on and due-date thresholds are
        // measured from the same instant.
        var dt = DateTime.Now;
        // Each task row is paired with its work ticket through GetDetails and then inner-joined to
        // its device. Tasks whose DeviceId matches no device drop out here. TaskSr is left unset
        // on this path.
        IQueryable<QueryTaskModel> query = dc.Set<TaskWT>()
            .AsNoTracking()
            .NonRefOnly()
            .GetDetails()
            .Join(
                dc.Set<Device>()
                    .AsNoTracking()
                    .Include(it => it.Asset)
                    .Include(it => it.Location),
                t => t.Task.DeviceId,
                d => d.Id,
                (taskWt, device) => new QueryTaskModel
                {
                    Task = taskWt.Task,
                    Wt = taskWt.Wt,
                    Device = device
                })
            .Where(it =>
                WorkTicketIds.Contains(it.Wt.Id) && 
                !it.Task.SyncStatus.HasFlag(DataSyncStatus.IsReference)); // exclude references from WorkTickets only
        
        // The optional joins must come before the filters, because the form-type and search
        // filters read TaskForm, which only those joins fill in.
        query = DoApplyOptionalJoinsAsync(query, dc);
        query = DoApplyFilters(query, dt, dc, selectedDeviceIds, selectedDeviceScope);
        
        if (AssigneeIds.Any())
        {
            // A row matches when any work ticket linked to the task has a selected user assigned,
            // or when the Sr of this row's work ticket does. Assignee entries without a UserId
            // never match.
            query = query.Where(it =>
                it.Task.Wts.Any(taskWt =>
                    taskWt.Wt.Assigned.Any(wtAssignee => wtAssignee.UserId.HasValue && AssigneeIds.Contains(wtAssignee.UserId.Value))) ||
                it.Wt.Sr.Assigned.Any(srAssignee => srAssignee.UserId.HasValue && AssigneeIds.Contains(srAssignee.UserId.Value))
            );
        }
        
        return await DoApplySortingPagingAndProjectionAsync(query.OrderBySortItemDirectionTaskWt(SortItem, UserId, SortAscending), ct);
    }

    private async Task<IList<EntityTaskListModel.Model>> GetCaseTasksAsync(
        DataContext dc,
        HashSet<long>? selectedDeviceIds,
        TempTableScope? selectedDeviceScope,
        CancellationToken ct
        )
    {
        var dt = DateTime.Now;
        // Case mode inner-joins each task to its device and to its Sr, then keeps only tasks whose
        // Sr id equals CaseId. Wt is left unset on this path.
        IQueryable<QueryTaskModel> query = dc.Set<ImmsTask>()
            .AsNoTracking()
            .NonRefOnly()
            .GetDetails()
            .Join(
                dc.Set<Device>()
                    .AsNoTracking()
                    .Include(it => it.Asset)
                    .Include(it => it.Location),
                t => t.DeviceId,
                d => d.Id,
                (task, device) => new QueryTaskModel()
                {
                    Task = task,
                    Device = device
                })
            .Join(dc.Set<SR>().AsNoTracking(), model => model.Task.SrId, sr => sr.Id,
                (model, sr) => new QueryTaskModel()
                {
                    Task = model.Task, TaskSr = sr, Device = model.Device
                })
            .Where(it => it.TaskSr.Id == CaseId);

        query = DoApplyOptionalJoinsAsync(query, dc);
        query = DoApplyFilters(query, dt, dc, selectedDeviceIds, selectedDeviceScope);
       
        if (AssigneeIds.Any())
        {
            // Same rule as the work-ticket path, except that the Sr tested is the case the task
            // belongs to.
            query = query.Where(it =>
                it.Task.Wts.Any(taskWt =>
                    taskWt.Wt.Assigned.Any(wtAssignee =>
                        wtAssignee.UserId.HasValue && AssigneeIds.Contains(wtAssignee.UserId.Value))) ||
                it.TaskSr.Assigned.Any(srAssignee =>
                    srAssignee.UserId.HasValue && AssigneeIds.Contains(srAssignee.UserId.Value))
            );
        }

        return await DoApplySortingPagingAndProjectionAsync(query.OrderBySortItemDirectionImmsTask(SortItem, UserId, SortAscending), ct);
    }

    private IQueryable<QueryTaskModel> DoApplyFilters(IQueryable<QueryTaskModel> query, DateTime now, DataContext dc,
        HashSet<long>? selectedDeviceIds, TempTableScope? selectedDeviceScope)
    {
        // When a day count is zero, the OR in the predicate skips its test, so the MinValue and
        // MaxValue placeholders never decide anything. For example, UpdatedOnDays 30 keeps tasks
        // modified after now minus 30 days, and DueDate 7 keeps tasks due before now plus 7 days.
        // A count that pushes the date outside DateTime's range makes AddDays throw.
        var updatedOnDate = UpdatedOnDays != 0 ? now.AddDays(-UpdatedOnDays) : DateTime.MinValue;
        var dueDateThreshold = DueDate != 0 ? now.AddDays(DueDate) : DateTime.MaxValue;

        query = query.Where(it =>
            (!LocationIds.Any() || (it.Task.LocationId.HasValue && LocationIds.Contains(it.Task.LocationId.Value))) && 
            (UpdatedOnDays == 0 || it.Task.LastModified > updatedOnDate) &&
            (DueDate == 0 || it.Task.DueDate < dueDateThreshold) &&
            (!TaskStateIds.Any() || (it.Task.Status.HasValue && TaskStateIds.Contains(it.Task.Status.Value)))
        );

        // Apply the filters
        if (FormTypeIds.Any())
        {
            // A task is kept when its form kind is among the selected types: None matches tasks
            // with no joined form. The PDF, native and PowerDB tests inspect both the task's
            // stored form-data revision and the joined form's current revision.
            query = query
                .Where(queryTaskModel =>
                    // Filtering for No form
                    (queryTaskModel.TaskForm == null 
                        && FormTypeIds.Contains(WorkFormType.None)) ||

                    // Filtering for Pdf types
                    ((queryTaskModel.TaskForm != null
                      && queryTaskModel.Task.FormData.Revision is WorkFormPDFRevision ||
                      queryTaskModel.TaskForm.Current is WorkFormPDFRevision)
                     && FormTypeIds.Contains(WorkFormType.Pdf)) ||

                    // Filtering for Native READONLY, digital and mobile legacy forms
                    ((queryTaskModel.Task.FormData.Revision is WorkFormNativeRevision
                      || queryTaskModel.TaskForm.Current is WorkFormNativeRevision)
                     && FormTypeIds.Contains(WorkFormType.Native)) ||

                    // Filtering for PowerDB forms
                    ((queryTaskModel.Task.FormData.Revision is WorkFormPowerDBRevision
                      || queryTaskModel.TaskForm.Current is WorkFormPowerDBRevision)
                     && FormTypeIds.Contains(WorkFormType.PowerDb))
                );
        }

        // Temp-table scoped path
        if (selectedDeviceScope != null)
        {
            // The returned query is not run here. EF composes it into the outer query as a
            // subquery, so the temp table must still exist when the list is materialized.
            var selectedDevices = GetSelectedDevicesByTempTable(dc, selectedDeviceScope);

            query = query.Where(it =>
                it.Task.DeviceId.HasValue &&
                selectedDevices.Any(device => device.Id == it.Task.DeviceId.Value)
            );
        }
        else if (selectedDeviceIds != null)
        {
            // Sets too small for a temp table are sent as parameters in a Contains test. Tasks
            // without a device id are excluded in both branches.
            query = query.Where(it =>
                it.Task.DeviceId.HasValue &&
                selectedDeviceIds.Contains(it.Task.DeviceId.Value)
            );
        }

        // A blank or whitespace-only search adds no filter. Otherwise the text is wrapped in %
        // wildcards and matched as a substring of the device name, the device display name, the
        // form name (when a form is joined) or the task name.
        if (!string.IsNullOrWhiteSpace(SearchQuery))
        {
            query = query
                .Where(queryTaskModel =>
                    EF.Functions.Like(queryTaskModel.Device!.Name, string.Format("%{0}%", SearchQuery)) ||
                    EF.Functions.Like(queryTaskModel.Device!.DisplayName, string.Format("%{0}%", SearchQuery)) ||
                    (queryTaskModel.TaskForm != null && EF.Functions.Like(queryTaskModel.TaskForm.Name, string.Format("%{0}%", SearchQuery))) ||
                    EF.Functions.Like(queryTaskModel.Task.Name, string.Format("%{0}%", SearchQuery))
                );
        }

        return query;
    }

    // Temp-table style helper operating on a TempTableScope created by the caller
    private static IQueryable<Device> GetSelectedDevicesByTempTable(
        DataContext dc,
        TempTableScope selectedDeviceScope)
    {
        // Names come from the EF model rather than being hard-coded, so table or column mappings
        // configured on Device carry through to the raw SQL.
        var (entityType, storeObject, tableName) = dc.GetEntityInfo<Device>();
        var idColumn = DataContextExtensions.GetColumnName(entityType, storeObject, "Id");
        
        var escapedTableName = DataContextExtensions.EscapeIdentifier(tableName);
        var escapedColIdDevice = DataContextExtensions.EscapeIdentifier(idColumn);
        var escapedTempTableName = DataContextExtensions.EscapeIdentifier(selectedDeviceScope.TableName);

        // The temp table is joined on its Id column, which is expected to hold the selected device
        // ids.
        var sqlString = $"SELECT d.* FROM \"{escapedTableName}\" d INNER JOIN \"{escapedTempTableName}\" t ON d.\"{escapedColIdDevice}\" = t.Id";

        // Any non-blank predicate returned here is appended as a WHERE clause on the alias d,
        // restricting the raw rows for this entity type.
        var discriminatorPredicate = DataContextExtensions.BuildDiscriminatorPredicate(entityType, storeObject, "d");

        if (!string.IsNullOrWhiteSpace(discriminatorPredicate))
        {
            sqlString += $" WHERE {discriminatorPredicate}";
        }

        return dc.Set<Device>()
            .FromSqlRaw(sqlString)
            .AsNoTracking();
    }

    private static IQueryable<QueryTaskModel> DoApplyOptionalJoinsAsync(IQueryable<QueryTaskModel> query, DbContext dc)
    {
        // Each GroupJoin with SelectMany and DefaultIfEmpty is a left outer join, so tasks with no
        // form, no device location or no task location are kept with a null in that slot. Each
        // projection copies every earlier field forward, so a new field on QueryTaskModel must be
        // copied in all three projections or it will be lost.
        return query
            .GroupJoin(
                dc.Set<WorkForm>().AsNoTracking(),
                model => model.Task.FormId,
                form => form.Id,
                (model, forms) => new { Model = model, Forms = forms }
            )
            .SelectMany(
                modelWithForms => modelWithForms.Forms.DefaultIfEmpty(),
                (modelWithForms, form) => new QueryTaskModel()
                {
                    Task = modelWithForms.Model.Task,
                    TaskSr = modelWithForms.Model.TaskSr,
                    Device = modelWithForms.Model.Device,
                    Wt = modelWithForms.Model.Wt,
                    TaskForm = form
                })

            .GroupJoin(
                dc.Set<Location>().AsNoTracking(),
                model => model.Device.LocationId,
                location => location.Id,
                (model, locations) => new { Model = model, Locations = locations }
            )
            .SelectMany(
                record => record.Locations.DefaultIfEmpty(),
                (record, location) => new QueryTaskModel()
                {
                    Task = record.Model.Task,
                    TaskSr = record.Model.TaskSr,
                    Device = record.Model.Device,
                    Wt = record.Model.Wt,
                    DeviceLocation = location,
                    TaskForm = record.Model.TaskForm,
                })

            .GroupJoin(
                dc.Set<Location>().AsNoTracking(),
                model => model.Task.LocationId,
                location => location.Id,
                (model, locations) => new { Model = model, Locations = locations }
            )
            .SelectMany(
                record => record.Locations.DefaultIfEmpty(),
                (record, location) => new QueryTaskModel()
                {
                    Task = record.Model.Task,
                    TaskSr = record.Model.TaskSr,
                    Device = record.Model.Device,
                    Wt = record.Model.Wt,
                    TaskLocation = location,
                    DeviceLocation = record.Model.DeviceLocation,
                    TaskForm = record.Model.TaskForm
                });
    }

    /// <summary>
    /// ToArrayAsync is the single point where the composed query is sent to the database. Every
    /// earlier step only builds up the expression.
    /// </summary>
    private async Task<IList<EntityTaskListModel.Model>> DoApplySortingPagingAndProjectionAsync(
        IQueryable<QueryTaskModel> query,
        CancellationToken ct)
    {
        // The query comes ordered by the sort item and direction, so Skip and Take cut pages in that order.
        return await AddPaging(query).Select(model => new EntityTaskListModel.Model(model.Task, model.Device, false)).ToArrayAsync(ct);
    }

    #region Paging

    private IQueryable<QueryTaskModel> AddPaging(IQueryable<QueryTaskModel> query)
    {
        // Without IncludeAll the result is a preview of at most ten rows, the same number used for
        // HasMoreThanTenTasks. With IncludeAll, pages count from 0 as IPageable's Offset does: Page 3
        // with PageSize 20 skips 60 rows and takes 20. A Page or PageSize of zero or less returns
        // every row.
        return !IncludeAll
            ? query.Take(ShowMoreCountThreshold)
            : Page > 0 && PageSize > 0
                ? query.Skip(Page * PageSize).Take(PageSize)
                : query;
    }

    #endregion
}
