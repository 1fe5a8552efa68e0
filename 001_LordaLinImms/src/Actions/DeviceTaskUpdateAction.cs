/*
 * Base types for local device-task update actions. The loaders fetch a tracked device task with
 * related entities and a user with permissions, and the permission checks throw when the user may
 * not act. UpdateLocalEntity changes the task itself, and UpdateLocalEntityUpdateAsync fills in a
 * new update record. Both register their entity through TrackChanges and return DTOs in which
 * related entities are reference-only stubs. The transition helpers look up automatic device or
 * case transitions, run the matching transit action, and return its update records, or an empty
 * set when there is nothing to do.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Utilities;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Subjects;
using DeviceTaskUpdate = LordaLin.Imms.Data.Entities.DeviceTaskUpdate;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Snapshot for a device task update action.
/// Extends the base snapshot with an action to be used exclusively within action interceptors.
/// </summary>
public abstract class DeviceTaskUpdateSnapshot<TServerAction> : EntityUpdateSnapshot<TServerAction>
    where TServerAction : EntityEditAction<DeviceTask_DTO>
{
    /// <summary>
    /// Protected, so only derived snapshot types create it. It adds no members and only narrows the
    /// server action type to DeviceTask_DTO edits.
    /// </summary>
    protected DeviceTaskUpdateSnapshot() { }
}

/// <summary>
/// Abstract base class for device task update actions.
/// Provides common model loading and local entity update logic.
/// </summary>
public abstract class DeviceTaskUpdateLocalAction<TServerAction, TSnapshot>(
    IHasUserSession hasUserSession,
    IFileManager fileManager,
    IUserLocationService userLocationService) : TaskUpdateLocalAction<TSnapshot>(hasUserSession, fileManager, userLocationService)
    where TServerAction : EntityEditAction<DeviceTask_DTO>
    where TSnapshot : DeviceTaskUpdateSnapshot<TServerAction>
{
    public EntityBaseFormModel? Model { get; init; }

    /// <summary>
    /// Target status applied to both the task and its update record. Completed and UnableToPerform
    /// also trigger the completion bookkeeping in UpdateLocalEntity.
    /// </summary>
    public TaskStatus Status { get; init; }

    #region Model loading

    /// <summary>
    /// Matches on SyncId, not the local Id, and loads the user's permissions for the checks below.
    /// It yields null when no user has that SyncId.
    /// </summary>
    protected override Task<User?> LoadUserAsync(DataContext dc, CancellationToken ct) =>
        dc.Set<User>().GetUserPermissions().FirstOrDefaultAsync(it => it.SyncId == UserId, ct);

    protected Task<DeviceTask?> LoadDeviceTaskAsync(DataContext dc, CancellationToken ct)
    {
        return LoadDeviceTaskAsync(dc, EntityId, ct);
    }

    /// <summary>
    /// Unlike DeviceTaskAction.GetDeviceTaskAsync, this query is neither cached nor no-tracking.
    /// The returned task and its includes are tracked, so the changes made in UpdateLocalEntity
    /// reach the context's change tracker.
    /// </summary>
    protected Task<DeviceTask?> LoadDeviceTaskAsync(DataContext dc, long taskId, CancellationToken ct)
    {
        return dc.Set<DeviceTask>()
            .Include(it => it.Device.Contracts).ThenInclude(it => it.Contract)  // needed for entitlement
            .Include(it => it.Form.Current)
            .Include(it => it.FormData.Revision)
            .Include(it => it.FormImage.File)
            .Include(it => it.Sr.Assigned) // needed for notifications and logging
            .Include(it => it.TaskTemplate.Permission)
            .Include(it => it.TaskSet.TaskSetTemplate.EntityStates)
            .GetCustomFieldValues() // needed for form template workflow evaluation and logging
            .FirstOrDefaultAsync(it => it.Id == taskId, ct);
    }

    #endregion

    #region Validation

    /// <summary>
    /// Throws UnauthorizedAccessException instead of returning a flag, so the action stops before
    /// any entity is modified.
    /// </summary>
    protected static void ThrowIfCannotUpdateDeviceTask(User user, DeviceTask task)
    {
        if (!user.CanUpdateDeviceTask(task))
        {
            throw new UnauthorizedAccessException($"User {user.SyncId} cannot update DeviceTask {task.SyncId}.");
        }
    }

    protected static void ThrowIfCannotResetDeviceTask(User user, DeviceTask task)
    {
        if (!user.CanResetDeviceTask(task))
        {
            throw new UnauthorizedAccessException($"User {user.SyncId} cannot reset DeviceTask {task.SyncId}.");
        }
    }

    #endregion

    #region Local entity update

    /// <summary>
    /// Updates the local entity state for the DeviceTask.
    /// </summary>
    /// <returns>The updated device task as a DTO.</returns>
    [SuppressMessage("Maintainability", "CA1502:Avoid excessive complexity", Justification = "Complex update logic with multiple paths")]
    protected DeviceTask_DTO UpdateLocalEntity(
        DeviceTask task,
        DeviceTaskUpdate taskUpdate,
        WorkFormData? workFormData,
        TaskStatusReason? statusReason,
        int? progress,
        User user,
        IMapper mapper,
        DateTime date)
    {
        // The task is registered as an Update before its fields are changed.
        TrackChanges(EntityUpdateType.Update, task);

        task.Updated = date;
        task.Status = Status;
        task.LastModified = date;
        task.UpdatedBy = user;
        task.StatusReason = statusReason;
        // A null progress keeps the stored value; a value is copied as given.
        if (progress != null)
        {
            task.Progress = progress.Value;
        }

        mapper.Reset();
        // The DTO is produced here, before the completion fields, the forced progress and the new
        // FormData below are assigned to the entity.
        var taskDto = mapper.Map<DeviceTask_DTO>(task);
        // For example, a task whose template allows percent complete and which is at progress 40
        // ends at 100. With no template the progress is left as set above.
        if (Status is TaskStatus.Completed or TaskStatus.UnableToPerform)
        {
            task.Completed = date;
            task.CompletedBy = user;
            task.LastCompletionUpdate = taskUpdate;
            if (task.TaskTemplate?.AllowPercentComplete ?? false)
            {
                task.Progress = 100;
            }
        }

        // A null workFormData keeps the task's existing form data.
        if (workFormData != null)
        {
            task.FormData = workFormData;
        }

        // The case is sent only as a reference by SyncId. The id is 0 when the task has no case or
        // the case has no SyncId.
        taskDto.Sr = new SR_DTO
        {
            Id = task.Sr?.SyncId ?? 0,
            ReferenceOnly = true,
        };
        return taskDto;
    }

    protected async Task<DeviceTaskUpdate_DTO> UpdateLocalEntityUpdateAsync(
        DbContext dc,
        DeviceTask task,
        DeviceTaskUpdate taskUpdate,
        User user,
        IMapper mapper,
        DateTime date,
        TaskStatusReason? statusReason,
        int? progress,
        string? description = null,
        DateTime? effectiveTime = null,
        ICollection<ActivityUpdateModel>? activityUpdateModels = null,
        ICollection<ResourceUsageUpdateModel>? resourceUsageUpdateModels = null,
        CancellationToken ct = default)
    {
        // Each call assigns a fresh identifier, so a reused taskUpdate instance gets a new Uuid.
        taskUpdate.Uuid = Guid.NewGuid().ToString();
        taskUpdate.Task = task;
        // When no effective time is given, it falls back to the update's creation date.
        taskUpdate.EffectiveTime = effectiveTime ?? date;
        taskUpdate.Created = date;
        taskUpdate.CreatedBy = user;
        taskUpdate.TaskStatus = Status;
        taskUpdate.LastModified = date;
        taskUpdate.DeviceId = task.DeviceId;
        taskUpdate.SrId = task.SrId;
        taskUpdate.Description = description ?? null;

        taskUpdate.TaskStatusReason = statusReason;
        taskUpdate.Progress = progress;

        // Registered as an Add only after all of its fields are filled in.
        TrackChanges(EntityUpdateType.Add, taskUpdate);

        mapper.Reset();
        var taskUpdateDto = mapper.Map<DeviceTaskUpdate_DTO>(taskUpdate);
        // Task, case and device are sent as reference-only stubs holding SyncIds, with 0 when a
        // SyncId or related entity is missing.
        taskUpdateDto.Task = new DeviceTask_DTO
        {
            Id = task.SyncId ?? 0,
            ReferenceOnly = true
        };
        taskUpdateDto.Sr = new SR_DTO
        {
            Id = task.Sr?.SyncId ?? 0,
            ReferenceOnly = true
        };
        taskUpdateDto.Device = new Device_DTO
        {
            Id = task.Device?.SyncId ?? 0,
            ReferenceOnly = true
        };

        // Update activities if provided
        if (activityUpdateModels != null && activityUpdateModels.Count != 0)
        {
            await UpdateActivitiesAsync(dc, mapper, taskUpdate, taskUpdateDto, activityUpdateModels, ct);
        }
        // An empty activity list is turned into null whether or not activity models were supplied.
        if (taskUpdateDto.Activities is { Count: 0 })
        {
            taskUpdateDto.Activities = null;
        }

        // Update resource usage if provided
        if (resourceUsageUpdateModels != null && resourceUsageUpdateModels.Count != 0)
        {
            await UpdateResourceUsageAsync(dc, mapper, taskUpdate, taskUpdateDto, resourceUsageUpdateModels, ct);
        }

        return taskUpdateDto;
    }

    protected async Task<ISet<EntityUpdateRecord>> CreateDeviceAutomaticTransitionRecordsIfNeeded(
        DataContext dc,
        DeviceTask deviceTask,
        bool undo,
        CancellationToken ct,
        Device? suppliedDevice = null)
    {
        // The supplied device wins over the task's own device. If neither exists the method throws
        // instead of skipping.
        var device = suppliedDevice ?? deviceTask.Device ?? throw new InvalidOperationException("device");

        // undo selects the undo-transition lookup. Only the forward lookup receives the loaded
        // task entity itself.
        var transition = undo
            ? await new GetDeviceUndoAutomaticTransitionAction
            {
                HasUserSession = HasUserSession,
                DeviceId = device.Id,
                DeviceTaskId = deviceTask.Id,
                UserId = UserId,
            }.Execute(dc, ct)
            : await new GetDeviceAutomaticTransitionAction(FileManager, HasUserSession)
            {
                HasUserSession = HasUserSession,
                DeviceId = device.Id,
                DeviceTaskId = deviceTask.Id,
                DeviceTask = deviceTask,
                UserId = UserId,
            }.Execute(dc, ct);

        // With no applicable transition the method returns the shared empty immutable set, so
        // callers must not add to it.
        if (transition == null)
        {
            return ImmutableHashSet<EntityUpdateRecord>.Empty;
        }

        // create automatic transition for device, which will add a transition record
        var deviceTransitSnapshot = await new CreateDeviceTransitLocalAction(HasUserSession, FileManager)
        {
            UserId = UserId,
            EntityId = device.Id,
            Device = suppliedDevice,
            TransitionId = transition.Id,
            Description = AppResources.AutomaticWorkflowUpdate
        }.Execute(dc, ct) ?? throw new InvalidOperationException("deviceTransitSnapshot");
        // These are the records produced by the device transit action, including its transition
        // record. A null snapshot throws above.
        return deviceTransitSnapshot.Updates;
    }

    protected async Task<ISet<EntityUpdateRecord>> CreateCaseAutomaticTransitionRecordsIfNeeded(
        DataContext dc,
        DeviceTask task,
        CancellationToken ct)
    {
        // Skip the automatic case update trigger if there is no case.
        if (task.Sr == null)
        {
            return ImmutableHashSet<EntityUpdateRecord>.Empty;
        }

        // Get case automatic transition after device task update
        var automaticTransition = await new GetCaseAutomaticTransitionAfterDeviceTaskUpdateAction(FileManager)
        {
            CaseId = task.Sr.Id,
            TaskId = task.Id,
            Task = task,
            UserId = UserId,
        }.Execute(dc, ct);
        // Without a case transition no case update happens, and an empty set is returned.
        if (automaticTransition == null)
        {
            // No automatic transition for SR
            return ImmutableHashSet<EntityUpdateRecord>.Empty;
        }

        // Create SR transit local action for automatic transition
        var caseTransitSnapshot = await new CreateCaseTransitLocalAction(HasUserSession, FileManager)
        {
            UserId = UserId,
            EntityId = task.Sr.Id,
            Model = await GetCaseUpdateModelForAutoTransition(dc, task.Sr.Id, automaticTransition, ct),
            TransitionId = automaticTransition.Id,
        }.Execute(dc, ct) ?? throw new InvalidOperationException("caseTransitSnapshot");

        return caseTransitSnapshot.Updates;
    }

    protected async Task ProcessFormFieldsAsync(
            DbContext dc,
            EntityNativeFormModel? model,
            WorkFormNativeData nativeData,
            DeviceTaskSubmitNativeForm action,
            CancellationToken ct)
    {
        // Flattens every field list across the model's group map. A null model gives an empty
        // array, and the method then does nothing.
        var formFields = model?.GroupTypeMap.SelectMany(it => it.Value).ToArray() ?? [];
        if (formFields.Any())
        {
            // Preprocess any file/digest pairs before updating form data.
            await PreProcessCustomFieldFileDigestsAsync(dc, formFields, isWorkForm: true, ct);

            await UpdateFormFieldsAsync(dc, formFields, it => it.ToWorkFormNativeAttributeValue(nativeData), ct);
            // The EAV builder runs after the field update and adds the same fields to the native
            // form data for the given action.
            new DeviceTaskWorkFormNativeDataEavBuilder(action)
                .AddRange(formFields)
                .Build();
        }
    }

    #endregion
}
