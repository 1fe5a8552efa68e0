using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Models;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public class GetWorkActivityListModelAction : DeviceListAction, IDataAction<WorkActivityListModel>
{
    private const string TypeName = nameof(GetWorkActivityListModelAction);

    public DrawingModel? DrawingModel { get; init; }
    public IObjectSelectionManager? ObjectSelectionManager { get; init; }

    public bool AllowUnscopedAllDevices { get; init; }

    /// <summary>
    /// Lists the states that the scoped devices' machines reach, each followed by the task
    /// templates its state links name for the devices' task sets, then the task templates that no
    /// state covers. The counts are filled in later by GetWorkActivityListModelActivitiesAction.
    /// </summary>
    public async Task<WorkActivityListModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        logger.LogInformation("Executing {TypeName} ...", TypeName);
        var deviceIds = await GetScopeDeviceIdsAsync(dc, ct);
        // An empty work package selection means no work package filter.
        var workPackageIds = (DrawingModel?.SelectedWorkPackageIds ?? []).ToHashSet();
        var activities = new List<WorkActivityListModel.WorkActivityModel>();

        // States used as source or target by the machines' enabled, non-undo transitions.
        var machines = await GetMachinesAsync(dc, await GetMachineIdsAsync(dc, deviceIds, ct), ct);
        var states = machines
            .SelectMany(it => it.Transitions.Where(t => t is { Disabled: false, Undo: false }))
            .SelectMany(t => new[] { t.Source, t.Target })
            .OfType<DeviceState>()
            .DistinctBy(it => it.Id)
            .OrderBy(it => it.Order ?? int.MaxValue)
            .ThenBy(it => it.Name)
            .ToList();

        // The devices' tasks with the task set template of their set (null for ad hoc sets).
        var taskRows = new List<(long? TaskSetTemplateId, long TaskTemplateId)>();
        foreach (var filterChunk in GetSqliteSafeDeviceTaskFilterChunks(deviceIds, workPackageIds))
        {
            taskRows.AddRange((await dc.Set<DeviceTask>()
                .Where(it => it.DeviceId.HasValue && filterChunk.deviceIds.Contains(it.DeviceId.Value) &&
                             it.TaskTemplateId.HasValue &&
                             (workPackageIds.Count == 0 || (it.SrId.HasValue && filterChunk.workPackageIds.Contains(it.SrId.Value))))
                .Join(dc.Set<TaskSet>(), task => task.TaskSetId, taskSet => taskSet.Id,
                      (task, taskSet) => new { taskSet.TaskSetTemplateId, TaskTemplateId = task.TaskTemplateId!.Value })
                .Distinct()
                .ToListAsync(ct)).Select(it => (it.TaskSetTemplateId, it.TaskTemplateId)));
        }

        var taskSetTemplateIds = taskRows.Where(it => it.TaskSetTemplateId.HasValue).Select(it => it.TaskSetTemplateId!.Value).ToHashSet();
        var stateLinks = await dc.Set<TaskSetEntityStateLink>()
            .Include(it => it.TaskTemplates)
            .ThenInclude(it => it.TaskTemplate)
            .Where(it => it.ScopeStateId.HasValue && it.TaskSetTemplateId.HasValue &&
                         taskSetTemplateIds.Contains(it.TaskSetTemplateId.Value))
            .AsNoTracking()
            .ToListAsync(ct);

        foreach (var state in states)
        {
            activities.Add(new WorkActivityListModel.WorkActivityModel
            {
                Id = state.Id,
                WorkActivity = new WorkActivity(state.Id, 0, state.Name),
                Name = state.Name ?? string.Empty,
                StatusColor = state.Color
            });

            var stateTemplates = stateLinks
                .Where(it => it.ScopeStateId == state.Id)
                .SelectMany(it => it.TaskTemplates)
                .Select(it => it.TaskTemplate)
                .OfType<TaskTemplate>()
                .DistinctBy(it => it.Id)
                .OrderBy(it => it.OrderNum);
            activities.AddRange(stateTemplates.Select(template => new WorkActivityListModel.WorkActivityModel
            {
                Id = template.Id,
                WorkActivity = new WorkActivity(state.Id, template.Id, template.Name),
                Name = template.Name ?? string.Empty,
                StatusColor = template.Color ?? state.Color
            }));
        }

        // Templates of templated sets that no state link names join those of ad hoc sets.
        var linkedTemplateIds = stateLinks.SelectMany(it => it.TaskTemplates)
            .Where(it => it.TaskTemplateId.HasValue).Select(it => it.TaskTemplateId!.Value).ToHashSet();
        var unlinkedTemplateIds = taskRows
            .Where(it => it.TaskSetTemplateId.HasValue && !linkedTemplateIds.Contains(it.TaskTemplateId))
            .Select(it => it.TaskTemplateId).ToHashSet();
        var unlinkedTemplates = await dc.Set<TaskTemplate>()
            .Where(it => unlinkedTemplateIds.Contains(it.Id))
            .Select(it => new TaskTemplateRecord { Id = it.Id, Name = it.Name, OrderNum = it.OrderNum, Color = it.Color })
            .ToListAsync(ct);
        var templates = await GetTaskTemplatesWithoutAnyState(dc, deviceIds, workPackageIds, unlinkedTemplates, ct);
        activities.AddRange(templates.Select(template => new WorkActivityListModel.WorkActivityModel
        {
            Id = template.Id,
            WorkActivity = new WorkActivity(0, template.Id, template.Name),
            Name = template.Name,
            StatusColor = template.Color ?? 0
        }));

        var model = new WorkActivityListModel
        {
            DeviceIds = deviceIds.ToList(),
            WorkPackageIds = workPackageIds.ToList(),
            WorkActivities = activities
        };
        model.SetWorkActivity(WorkActivity);
        logger.LogInformation("{TypeName} completed with {Count} activities", TypeName, activities.Count);
        return model;
    }

    /// <summary>
    /// The devices the list is for: the given ids, else the selected devices, else the drawing's
    /// devices, else the system device and its children, else every device when allowed.
    /// </summary>
    private async Task<HashSet<long>> GetScopeDeviceIdsAsync(DataContext dc, CancellationToken ct)
    {
        if (DeviceIds.Count > 0)
            return DeviceIds.ToHashSet();
        if (ObjectSelectionManager?.GetSelected(SelectedObjectType.Device) is { Count: > 0 } selected)
            return selected;
        if (DrawingModel?.Devices.Count > 0)
            return DrawingModel.Devices.Select(it => it.Id).ToHashSet();
        if (DeviceId > 0 && await GetDeviceAsync(dc, DeviceId, ct) is { } system)
            return [system.Id, .. await GetChildDeviceIdsForParentAsync(dc, system, ct)];
        return AllowUnscopedAllDevices ? (await dc.Set<Device>().Select(it => it.Id).ToListAsync(ct)).ToHashSet() : [];
    }

#if WORK_ACTIVITY_LIST_COPY // another version's list (drawing devices, work package views, fixed actions with icons); this version's entities and WorkActivity have none of them
    public async Task<WorkActivityListModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        // Null or empty SelectedWorkPackageIds both mean no work package filter.
        var hasWorkPackageFilter = SelectedWorkPackageIds?.Length > 0;
        Dictionary<long, HashSet<long>>? availableSetTemplateIdToTemplateIdsDictionary = null;
        if (hasWorkPackageFilter)
        {
            // Maps each task set template reachable from the selected work packages' drawings to
            // the template ids it allows; used to restrict the state templates below.
            availableSetTemplateIdToTemplateIdsDictionary = (await dc.Database
                .SqlQuery<(long workPackageId, long setTemplateId, long templateId)>($"""
                    SELECT wp.Id AS WorkPackageId, tsted.TaskSetTemplateId AS SetTemplateId, tsted.TaskTemplateId AS TemplateId
                    FROM WorkPackage wp
                      JOIN Drawing d ON d.Id = wp.DrawingId
                      JOIN TaskSetEntityStateDeviceType tsted ON tsted.TaskSetTemplateId = d.TaskSetTemplateId
                    WHERE wp.Id IN (SELECT value FROM json_each({System.Text.Json.JsonSerializer.Serialize(SelectedWorkPackageIds)}))
                  """)
                .ToArrayAsync(ct))
                .GroupBy(
                    static i => i.setTemplateId,
                    static i => i.templateId)
                .ToDictionary(
                    static i => i.Key,
                    static i => i.ToHashSet());

            // Selected work packages that reach no template give an empty result instead of an
            // unfiltered list.
            if (availableSetTemplateIdToTemplateIdsDictionary.Count == 0)
                return WorkActivityListModel.Empty;
        }

        // Ids of templates behind open tasks (status 0) on the selected devices, skipping deleted
        // devices and tasks, narrowed to the selected work packages when a filter is set.
        var deviceTaskTemplates = await dc.VTasks
            .AsNoTracking()
            .Where(i => SelectedDeviceIds!.Value.Contains(i.DeviceId!.Value) &&
                        (!hasWorkPackageFilter || SelectedWorkPackageIds!.Contains(i.WorkPackageId!.Value)) &&
                        i.TaskStatusId == 0 &&
                        i.DeviceDeleted == false &&
                        i.TaskDeleted == false)
            .Select(i => i.TaskTemplateId)
            .Distinct()
            .ToArrayAsync(ct);

        // One entry per distinct current state, so devices sharing a state issue a single template
        // query; the dictionary is keyed by state id.
        var stateTaskTemplates = await DrawingModel!.DrawingDevices!
            .Where(static it => it.Model?.CurrentState?.Id != null)
            .DistinctBy(static it => it.Model!.CurrentState!.Id)
            .ToAsyncEnumerable()
            .SelectAwait(async it =>
                (
                    StateId: it.Model!.CurrentState!.Id,
                    Link: new TaskSetEntityStateLinkRecord
                    {
                        ScopeStateId = it.Model!.CurrentState!.ScopeStateId,
                        TaskSetTemplateId = it.Model!.CurrentState!.TaskSetTemplateId,
                        TaskTemplates = (await dc.TaskSetEntityStateTaskTemplates
                            .AsNoTracking()
                            .Include(i => i.TaskTemplate)
                            .Include(i => i.TaskTemplateRevision)
                            .Where(i => i.TaskSetTemplateId == it.TaskSetTemplateId &&
                                        i.TaskTemplateStateId == it.Model.CurrentState.Id)
                            .ToArrayAsync(ct))
                        .GroupBy(i => i.TaskTemplateRevisionId)
                        .Select(static i => i.OrderByDescending(static j => j.TaskTemplateRevision!.Revision).First())
                        .Select(static i => new TaskSetEntityStateTaskTemplateRecord
                        {
                            TaskTemplate = new TaskTemplateRecord
                            {
                                Id = i.TaskTemplate!.Id,
                                OrderNum = i.TaskTemplate.OrderNum,
                                Name = i.TaskTemplate.Name ?? string.Empty,
                                Color = i.TaskTemplate.Color,
                                TaskSetTemplateId = i.TaskTemplate.TaskSetTemplateId
                            }
                        })
                        .Where(i => !hasWorkPackageFilter ||
                                    availableSetTemplateIdToTemplateIdsDictionary!
                                        .TryGetValue(i.TaskTemplate.TaskSetTemplateId, out var hs) &&
                                    hs.Contains(i.TaskTemplate.Id))
                        .ToList()
                    }
                ))
            .ToDictionaryAsync(static i => i.StateId, static i => i.Link, ct);

        // Loads the full state rows for the current states of the drawing devices; the id list is
        // built in memory and passed into the query.
        var deviceStates = await dc.DeviceStates
            .Where(it => DrawingModel.DrawingDevices
                .Where(i => i.Model != null && i.Model.CurrentState != null && i.Model.CurrentState.Id != null)
                .Select(i => i.Model!.CurrentState!.Id)
                .Contains(it.Id))
            .ToArrayAsync(ct);

        if (ObjectSelectionManager is { SelectedDevices.Count: > 0 } m)
        {
          // Exclusions apply only when the selection manager has selected devices; an excluded
          // scope state keeps its key but maps to null, and later readers filter nulls with
          // NotNull or treat them as having no templates.
          var (excludeStateIds, excludeTemplateIds) = await m.GetStateTemplateIdsToExcludeFromConstruction(DrawingModel, deviceStates, ct);
          if (excludeStateIds.Count > 0)
            stateTaskTemplates = stateTaskTemplates.ToDictionary(
              i => i.Key, i => excludeStateIds.Contains(i.Value.ScopeStateId!.Value) ? null! : i.Value);
          // Removing templates mutates the lists built above in place; this is safe to do because
          // each link record was created for this call only.
          if (excludeTemplateIds.Count > 0)
            foreach (var i in stateTaskTemplates.Values.NotNull())
              i.TaskTemplates.RemoveAll(j => excludeTemplateIds.Contains(j.TaskTemplate.Id));
        }

        var selectedSetTemplateIds = stateTaskTemplates.Values
            .NotNull()
            .SelectMany(it => it.TaskTemplates)
            .Select(t => t.TaskTemplate.TaskSetTemplateId)
            .Distinct()
            .ToHashSet();

        // Picks one owning task set template id, used below to match construction templates when
        // no work package applies. With selected templates it takes only the first id in the set,
        // otherwise it falls back to the device's set, then the drawing's set. The query runs
        // synchronously.
        var ownerTaskSetTemplates = selectedSetTemplateIds.Count != 0
            ? dc.DrawingDevices
                .Where(d => (DrawingModel.DeviceId == null
                    ? d.DrawingSetVersion!.TaskSetTemplateId
                    : d.TaskSetTemplateId) == selectedSetTemplateIds.First())
                .Select(d => (long?)(DrawingModel.DeviceId == null
                    ? d.DrawingSetVersion!.TaskSetTemplateId
                    : d.TaskSetTemplateId))
                .FirstOrDefault()
            : DrawingModel.DeviceId != null
                ? dc.TaskSetTemplates
                    .Where(t => t.ParentEntityType == EntityType.Devices && t.ParentEntityId == DrawingModel.DeviceId)
                    .Select(t => (long?)t.Id)
                    .FirstOrDefault()
                : DrawingModel.DrawingId != null
                    ? dc.TaskSetTemplates
                        .Where(t => t.ParentEntityType == EntityType.Drawings && t.ParentEntityId == DrawingModel.DrawingId)
                        .Select(t => (long?)t.Id)
                        .FirstOrDefault()
                    : dc.DrawingDevices
                        .Where(d => d.DrawingId == DrawingModel.DrawingId)
                        .Select(d => (long?)(DrawingModel.DeviceId == null
                            ? d.DrawingSetVersion!.TaskSetTemplateId
                            : d.TaskSetTemplateId))
                        .FirstOrDefault();

        // With a work package filter and a linked work package template, a template passes when
        // that template id is 0 or is among the selected ids; otherwise it must belong to a state
        // whose parent work package revision is owned by the set chosen above.
        var constructionTaskTemplates = selectedSetTemplateIds.Count != 0
            ? await dc.TaskTemplates
                .AsNoTracking()
                .Where(i => selectedSetTemplateIds.Contains(i.TaskSetTemplateId) &&
                            (hasWorkPackageFilter
                             && i.WorkPackageTemplateRevision!.WorkPackageTemplateId != null
                                 ? i.WorkPackageTemplateRevision!.WorkPackageTemplateId!.Value == 0 ||
                                   SelectedWorkPackageIds!.Contains(i.WorkPackageTemplateRevision!.WorkPackageTemplateId!.Value)
                                 : i.TaskSetEntityState!.ParentWorkPackageRevision!.TaskSetTemplateId == ownerTaskSetTemplates))
                .ToArrayAsync(ct)
            : [];

        // Device tasks only appear when their template is also a construction template; state id 0
        // marks them as coming from existing tasks rather than a device state.
        var deviceTaskList = deviceTaskTemplates
            .Select(it => new { State = (DeviceStateRecord?)null, TaskTemplate = constructionTaskTemplates.FirstOrDefault(t => t.Id == it) })
            .Where(t => t.TaskTemplate != null)
            .SelectMany(it => new[]
            {
                new WorkActivityListModel.WorkActivityModel
                {
                    WorkActivity = new WorkActivity(0, it.TaskTemplate!.Id, it.TaskTemplate.Name!),
                    Name = it.TaskTemplate.Name!,
                    StatusColor = it.TaskTemplate.Color ?? 0
                }
            })
            .DistinctBy(i => i.WorkActivity?.DeviceStateId + "-" + i.WorkActivity?.TaskTemplateId + "-" + i.WorkActivity?.Name)
            .ToList();

        // Templates are sorted by descending id, then renumbered so the state's Order positions
        // them; a state with no link, or a link excluded to null, contributes nothing.
        var statesTaskList = deviceStates.SelectMany(state =>
                stateTaskTemplates.GetValueOrDefault(state.Id)?.TaskTemplates is not { } templateList
                    ? []
                    : templateList.OrderByDescending(i => i.TaskTemplate.Id)
                        .Select(t => t.TaskTemplate)
                        .MoveItemToOrderAndRenumber(it => it.OrderNum, state.Order!.Value)
                        .Select(taskTemplate =>
                            new WorkActivityListModel.WorkActivityModel
                            {
                                WorkActivity = new WorkActivity(state.Id, taskTemplate.Id, taskTemplate.Name),
                                Name = taskTemplate.Name,
                                StatusColor = taskTemplate.Color ?? 0
                            }))
            .DistinctBy(i => i.WorkActivity?.DeviceStateId + "-" + i.WorkActivity?.TaskTemplateId + "-" + i.WorkActivity?.Name)
            .ToList();

        // The fixed actions use template id 0 or negative values and no state, so they are told
        // apart from real templates, whose ids are taken to be positive.
        var closeActivity = new WorkActivity(null, 0, "Close", "x-circle.png");
        var supportActivity = new WorkActivity(null, -1, "Support", "wrench.png");
        var recordActivity = new WorkActivity(null, -10, "Record", "square-pen.png");
        var noteActivity = new WorkActivity(null, -100, "Add Note", "notepad-text.png");
        var utilityActivity = new WorkActivity(null, -200, "Utilities", "sliders-horizontal.png");
        // Order of the list: existing device tasks, then state templates matching a device task
        // collapsed by template id and name, then state templates with no matching device task,
        // then the fixed actions.
        return new WorkActivityListModel
        {
            AllWorkActivityList = [
                ..deviceTaskList,
                ..statesTaskList
                    .Where(i => deviceTaskList.Any(it =>
                        it.WorkActivity!.Value.TaskTemplateId.Equals(i.WorkActivity!.Value.TaskTemplateId) &&
                        it.WorkActivity.Value.Name!.Equals(i.WorkActivity.Value.Name)))
                    .GroupBy(i => (i.WorkActivity!.Value.TaskTemplateId, i.WorkActivity.Value.Name))
                    .Select(i => i.First()),
                ..statesTaskList.Where(i => deviceTaskList.All(it =>
                    !it.WorkActivity!.Value.TaskTemplateId.Equals(i.WorkActivity!.Value.TaskTemplateId) ||
                    !it.WorkActivity.Value.Name!.Equals(i.WorkActivity.Value.Name))),
                new(closeActivity, closeActivity.Name),
                new(supportActivity, supportActivity.Name),
                new(recordActivity, recordActivity.Name),
                new(noteActivity, noteActivity.Name),
                new(utilityActivity, utilityActivity.Name)
            ]
        };
    }

#endif

    public GetWorkActivityListModelAction() { }

    private readonly ILogger logger = Logging.GetLogger<GetWorkActivityListModelAction>();
}

/// <summary>
/// Equality and hash use Id only, so two records with the same Id count as equal whatever their
/// name or color.
/// </summary>
public class TaskTemplateRecord : IEquatable<TaskTemplateRecord>
{
    public long Id { get; init; }
    public int OrderNum { get; init; }
    public string Name { get; init; } = string.Empty;
    public int? Color { get; init; }
    public long TaskSetTemplateId { get; set; }

    public bool Equals(TaskTemplateRecord? other)
    {
        if (other == null)
            return false;
        return Id == other.Id;
    }

    public override bool Equals(object? obj) => Equals(obj as TaskTemplateRecord);

    public override int GetHashCode() => Id.GetHashCode();
}

public class TaskSetEntityStateLinkRecord
{
    public long? ScopeStateId { get; init; }
    public long? TaskSetTemplateId { get; init; }
    public List<TaskSetEntityStateTaskTemplateRecord> TaskTemplates { get; init; } = [];
}

public class TaskSetEntityStateTaskTemplateRecord
{
    public TaskTemplateRecord TaskTemplate { get; init; } = null!;
}

public class DeviceStateRecord : IEquatable<DeviceStateRecord>
{
    public long Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public int? Order { get; init; }
    public int Color { get; init; }

    public bool Equals(DeviceStateRecord? other)
    {
        if (other == null)
            return false;
        return Id == other.Id;
    }

    public override bool Equals(object? obj) => Equals(obj as DeviceStateRecord);

    /// <summary>
    /// Equals compares Id only, but the hash also mixes in Name and Order, so two equal records can
    /// hash differently when those fields differ.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Id, Name, Order);
}
