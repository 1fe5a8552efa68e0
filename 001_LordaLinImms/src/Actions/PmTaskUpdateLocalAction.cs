/*
 * Supplies the shared steps for local actions that record an update to a PM task. A subclass loads
 * the task with LoadPmTaskAsync and applies the form result and status with UpdateLocalEntity. It
 * then builds the PMTaskUpdate row and its DTO with UpdateLocalEntityUpdateAsync, and may add case
 * transition records when the task belongs to an Sr. Each changed or added entity is registered
 * through TrackChanges. The DTOs point at related entities only by SyncId, with ReferenceOnly set.
 */
using System.Collections.Immutable;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Utilities;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;
using PMTaskUpdate = LordaLin.Imms.Data.Entities.PMTaskUpdate;

namespace LordaLin.Imms.Actions;

public abstract class PmTaskUpdateLocalAction<TServerAction, TSnapshot> : TaskUpdateLocalAction<TSnapshot>
    where TServerAction : EntityEditAction<PMTask_DTO>
    where TSnapshot : PmTaskUpdateSnapshot<TServerAction>
{
    /// <summary>
    /// Must be assigned before UpdateLocalEntity runs, since that method reads its Date, Comments
    /// and GetWorkFormResult.
    /// </summary>
    public EntityBaseFormModel Model { get; set; } = null!;

    /// <summary>
    /// Copied both to the task and to the new task update, and also decides the completion handling
    /// in UpdateLocalEntity.
    /// </summary>
    public TaskStatus? Status { get; set; }

    protected PmTaskUpdateLocalAction(IHasUserSession hasUserSession, IFileManager fileManager, IUserLocationService userLocationService)
        : base(hasUserSession, fileManager, userLocationService)
    {
    }

    /// <summary>
    /// Loads the task whose Id equals EntityId, together with the navigations that later steps
    /// read, such as Sr, Wts, FormData and Form; returns null when no task matches.
    /// </summary>
    protected Task<PMTask?> LoadPmTaskAsync(DataContext dc, CancellationToken ct)
    {
        return dc.Set<PMTask>()
            .Include(it => it.FormData!.Revision)
            .Include(it => it.FormSavedBy)
            .Include(it => it.Sr)
            .Include(it => it.Wts)
            .ThenInclude<PMTask, TaskWT, WT>(it => it.Wt)
            .Include(it => it.Form!.Current)
            .Include(it => it.FollowupSr)
            .Where(it => it.Id == EntityId)
            .FirstOrDefaultAsync(ct);
    }

    protected Task<Device?> LoadDeviceAsync(DataContext dc, long? deviceId, CancellationToken ct)
    {
        // Returns null when no device row matches deviceId.
        return dc.Set<Device>().Where(it => it.Id == deviceId).FirstOrDefaultAsync(ct);
    }

    protected PMTask_DTO UpdateLocalEntity(
        PMTask task,
        PMTaskUpdate taskUpdate,
        WorkFormData? workFormData,
        TaskStatusReason? statusReason,
        User user,
        IMapper mapper,
        DateTime date)
    {
        TrackChanges(EntityUpdateType.Update, task);

        task.FormSavedDate = Model.Date;
        task.FormSavedBy = user;
        // A result from the form wins; with no form result, a Completed status gives Pass, and any
        // other status leaves the result null.
        task.FormResult = Model.GetWorkFormResult() ?? (Status == TaskStatus.Completed ? WorkFormResult.Pass : null);
        task.Comment = Model.Comments;
        task.Status = Status;
        task.StatusReason = statusReason;

        // The DTO is mapped here, before the completion fields and FormData are assigned below.
        mapper.Reset();

        var taskDto = mapper.Map<PMTask_DTO>(task);

        // UnableToPerform is handled like Completed, so it also records the completion date, the
        // user and this update as the last completion update.
        if (Status is TaskStatus.Completed or TaskStatus.UnableToPerform)
        {
            task.Completed = date;
            task.CompletedBy = user;
            task.LastCompletionUpdate = taskUpdate;
        }

        // A null workFormData keeps the form data the task already has.
        if (workFormData != null)
        {
            task.FormData = workFormData;
        }

        return taskDto;
    }

    protected async Task<PMTaskUpdate_DTO> UpdateLocalEntityUpdateAsync(
        DbContext dc,
        PMTask task,
        Device? device,
        PMTaskUpdate taskUpdate,
        User user,
        IMapper mapper,
        DateTime date,
        TaskStatusReason? statusReason = null,
        string? description = null,
        DateTime? effectiveTime = null,
        ICollection<ActivityUpdateModel>? activityUpdateModels = null, 
        ICollection<ResourceUsageUpdateModel>? resourceUsageUpdateModels = null,
        CancellationToken ct = default)
    {
        // Each call gives the update a fresh Uuid.
        taskUpdate.Uuid = Guid.NewGuid().ToString();
        taskUpdate.Task = task;
        taskUpdate.Created = date;
        taskUpdate.CreatedBy = user;
        taskUpdate.DeviceId = device?.Id;
        taskUpdate.SrId = task.SrId;
        taskUpdate.Wt = task.GetWorkTicket();
        taskUpdate.Description = description;
        taskUpdate.TaskStatusReason = statusReason;
        // With no effectiveTime given, the update takes effect at the creation date.
        taskUpdate.EffectiveTime = effectiveTime ?? date;

        mapper.Reset();
        var taskUpdateDto = mapper.Map<PMTaskUpdate_DTO>(taskUpdate);
        // The task is sent only as a reference by SyncId, which becomes 0 when the task has none.
        taskUpdateDto.Task = new PMTask_DTO { Id = task.SyncId.GetValueOrDefault(), ReferenceOnly = true };

        if (task.Sr != null)
        {
            taskUpdateDto.Sr = new SR_DTO { Id = task.Sr.SyncId.GetValueOrDefault(), ReferenceOnly = true };
        }

        if (taskUpdate.Wt != null)
        {
            taskUpdateDto.Wt = new WT_DTO { Id = taskUpdate.Wt.SyncId.GetValueOrDefault(), ReferenceOnly = true };
        }

        // The Device reference is set even when device is null, and then carries Id 0.
        taskUpdateDto.Device = new Device_DTO { Id = (device?.SyncId).GetValueOrDefault(), ReferenceOnly = true };
        // These values are set after the DTO was mapped.
        taskUpdate.TaskStatus = Status;
        taskUpdate.LastModified = date;
        // Reads task.FormData, so UpdateLocalEntity has to run first for new form data to reach
        // the update.
        taskUpdate.FormData = task.FormData;

        TrackChanges(EntityUpdateType.Add, taskUpdate);

        if (activityUpdateModels?.Count > 0)
        {
            await UpdateActivitiesAsync(dc, mapper, taskUpdate, taskUpdateDto, activityUpdateModels, ct);
        }

        // An empty Activities collection is sent as null instead.
        if (taskUpdateDto.Activities?.Count == 0)
            taskUpdateDto.Activities = null;
        
        if (resourceUsageUpdateModels?.Count > 0)
        {
            await UpdateResourceUsageAsync(dc, mapper, taskUpdate, taskUpdateDto, resourceUsageUpdateModels, ct);
        }

        return taskUpdateDto;
    }

    protected async Task<ISet<EntityUpdateRecord>> CreateCaseAutomaticTransitionRecordsIfNeeded(
        DataContext dc,
        PMTask task,
        CancellationToken ct)
    {
        // A task without an Sr never causes a case transition.
        if (task.Sr == null)
            return ImmutableHashSet<EntityUpdateRecord>.Empty;

        var automaticTransition = await new GetCaseAutomaticTransitionAfterPmTaskUpdateAction(FileManager)
        {
            CaseId = task.Sr.Id,
            TaskId = task.Id,
            Task = task,
            UserId = UserId
        }.Execute(dc, ct);

        if (automaticTransition == null)
            return ImmutableHashSet<EntityUpdateRecord>.Empty;


        // Runs the case transit action with the transition found above, and returns the update
        // records it produced; a null snapshot raises InvalidOperationException.
        var caseTransitSnapshot = await new CreateCaseTransitLocalAction(HasUserSession, FileManager)
        {
            UserId = UserId,
            EntityId = task.Sr.Id,
            Model = await GetCaseUpdateModelForAutoTransition(dc, task.Sr.Id, automaticTransition, ct),
            TransitionId = automaticTransition.Id
        }.Execute(dc, ct);

        if (caseTransitSnapshot == null)
            throw new InvalidOperationException(nameof(caseTransitSnapshot));

        return caseTransitSnapshot.Updates;
    }

    protected async Task ProcessFormFieldsAsync(DbContext dc, EntityNativeFormModel model, WorkFormNativeData nativeData, PMTaskSubmitNativeForm action, CancellationToken ct)
    {
        // Flattens every group of GroupTypeMap into one array; a null model yields an empty array.
        var customFields = (model?.GroupTypeMap.SelectMany(it => it.Value) ?? []).ToArray();
        var fieldValues = customFields ?? [];

        // File digests are prepared before the field values are written as native attribute
        // values, and only after that does the EAV builder add them to the action.
        if (fieldValues.Any())
        {
            await PreProcessCustomFieldFileDigestsAsync(dc, fieldValues, true, ct);

            await UpdateFormFieldsAsync(dc, fieldValues, it => it.ToWorkFormNativeAttributeValue(nativeData), ct);

            new PmTaskWorkFormNativeDataEavBuilder(action)
                .AddRange(fieldValues)
                .Build();
        }
    }
}
