/*
 * Applies one bulk action to many devices: a state transition, an update of tasks made from a
 * chosen task template, or a plain device update carrying a comment and custom field values.
 * CreateUpdates runs the work inside the data action executor and turns known failures into user
 * messages. DoCreateDeviceUpdatesAsync loads the devices and tasks once, builds lazy lookups that
 * every device shares, and sends each device down one of three paths. Each path queues local
 * actions through the server update snapshot processor. The collected results are posted as a
 * single UpdatesCreatedEvent at the end.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.Validators;
using LordaLin.Imms.Services;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Only navigator and userLocationService are null-checked here; the other dependencies go to
/// EntityActionManager, which exposes them as DataActionExecutor, FileManager, HasUserSession,
/// ServerUpdateSnapshotProcessor and EventBus.
/// </summary>
public sealed class DeviceBulkActionManager(
	IDataActionExecutor dataActionExecutor,
	IFileManager fileManager,
	IEventBus eventBus,
	IViewModelNavigator navigator,
	IHasUserSession hasUserSession,
	IServerUpdateSnapshotProcessor serverUpdateSnapshotProcessor,
	IUserLocationService userLocationService)
	: EntityActionManager(dataActionExecutor, fileManager, hasUserSession, serverUpdateSnapshotProcessor, eventBus),
		IDeviceBulkActionManager
{
	private readonly IViewModelNavigator navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
	private readonly IUserLocationService userLocationService =
		userLocationService ?? throw new ArgumentNullException(nameof(userLocationService));

	/// <summary>
	/// Entry point. It returns normally after a snapshot rejection, a task dependency error or a
	/// handled local update failure; any other exception propagates to the caller.
	/// </summary>
	public async Task CreateUpdates(DeviceBulkActionModel model, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(model);

		ct.ThrowIfCancellationRequested();

		try
		{
			// The work runs inside DataActionExecutor.Run, so every device uses the same
			// DataContext that the executor supplies.
			await DataActionExecutor.Run(async (dc, ct) => { await DoCreateDeviceUpdatesAsync(dc, model, ct); }, ct);
		}
		catch (ServerUpdateSnapshotRejectedException)
		{
		}
		catch (DeviceTransitionStatusDependencyException exception)
		{
			// A dependency error aborts the rest of the batch, and its UserMessage is shown as it
			// stands.
			await navigator.NavigateMessage(exception.UserMessage, ct: ct);
		}
		catch (Exception e) when (e.IsHandledLocalUpdateFailure())
		{
			// Only exceptions that IsHandledLocalUpdateFailure accepts reach this block; each one
			// is logged, tracked, and replaced by a generic message.
			Logger.LogError(e, "Failed to create device bulk updates");
			CrashHelper.TrackError(e);
			await navigator.NavigateMessage(AppConstants.Strings.ErrorOccurredWhileTryingToCreateAnUpdate, ct: ct);
		}
	}

	private async Task DoCreateDeviceUpdatesAsync(DataContext dc, DeviceBulkActionModel model, CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();

		// The progress display is disposed when the method exits, including the early returns
		// below.
		await using var progressContext = await navigator.DisplayProgressAsync(ct: ct);
		// Devices are loaded from the database by the ids in EntityIdsToUpdate. An empty result
		// ends the action without posting any event.
		var devices = await GetDevicesAsync(dc, model.EntityIdsToUpdate, ct);
		if (devices.Count == 0)
			return;

		// These are the template ids of tasks that must be completed first. The set is empty when
		// no preconditions model exists.
		var selectedTaskPreconditionTaskTemplateIds =
			model.TaskPreconditionsModel?.SelectedTaskTemplateIds.Items.ToHashSet() ?? [];
		// Copying into a new set leaves the precondition set unchanged. For example, preconditions
		// {3, 4} plus a selected template 7 give candidates {3, 4, 7}.
		var candidateTaskTemplateIds = new HashSet<long>(selectedTaskPreconditionTaskTemplateIds);
		if (model.SelectedTaskTemplateId is { } selectedTaskTemplateId)
			candidateTaskTemplateIds.Add(selectedTaskTemplateId);

		// If any candidate template's description passes IsBteTorqueEnabled for the current
		// session, the whole bulk action stops before any device is touched.
		if (candidateTaskTemplateIds.Count > 0
			&& (await dc.Set<DeviceTaskTemplate>()
				.AsNoTracking()
				.Where(it => candidateTaskTemplateIds.Contains(it.Id))
				.Select(it => new { it.Id, it.Description })
				.ToListAsync(ct))
				.Any(it => HasUserSessionExtensions.IsBteTorqueEnabled(HasUserSession, it.Description)))
			return;

		// Tasks are needed only by the transition and task-template paths, so the plain-update
		// path skips the query.
		var tasks = (model.SelectedTransitionName == null && model.SelectedTaskTemplateId == null)
			?
			[]
			: await GetDeviceTasksAsync(dc, model.DeviceTasks.Values.SelectMany(static it => it.Select(static task => task.Id)).ToHashSet(),
				ct);
		// These lookups are built at most once, and only if a path asks for them.
		// LazyThreadSafetyMode.None fits because all access happens on this single async flow.
		var tasksByDeviceId = new Lazy<ILookup<long, DeviceTask>>(() => tasks.ToLookup(static it => it.Device.Id),
			LazyThreadSafetyMode.None);
		var bulkDevicesById = new Lazy<IReadOnlyDictionary<long, Device>>(() =>
		{
			var devicesById = new Dictionary<long, Device>();

			foreach (var device in model.Devices)
			{
				// TryAdd keeps the first device for each id and ignores later duplicates.
				devicesById.TryAdd(device.Id, device);
			}

			return devicesById;
		}, LazyThreadSafetyMode.None);
		// This map is keyed by attribute id across all groups, so each attribute may appear in
		// only one group.
		var bulkFieldByAttributeId = new Lazy<IReadOnlyDictionary<long, CustomField>>(() =>
			model.CustomFieldsModel.GroupTypeMap.SelectMany(it => it.Value)
				.ToDictionary(it => it.TypeAttributeModel.Attribute.Id), LazyThreadSafetyMode.None);

		var updatesActionData = new List<UpdateActionData>();

		foreach (var device in devices)
		{
			// Progress is reported before the device's actions are queued, so the label names the
			// device being saved.
			progressContext.Report($"{AppResources.SavingUpdatesFor} {device.ResolveName}");

			// The transition takes priority; a selected task template is used only when no
			// transition is selected.
			if (model.SelectedTransitionName != null)
			{
				updatesActionData.AddRange(await CreateTransitionAsync(dc, model, device, tasksByDeviceId, selectedTaskPreconditionTaskTemplateIds, bulkDevicesById, bulkFieldByAttributeId, ct));
			}
			else if (model.SelectedTaskTemplateId != null)
			{
				updatesActionData.AddRange(await UpdateTasksAsync(dc, model, device, tasksByDeviceId, selectedTaskPreconditionTaskTemplateIds, bulkDevicesById, bulkFieldByAttributeId, ct));
			}
			else
			{
				updatesActionData.Add(await CreateUpdateAsync(dc, model, device, bulkDevicesById, bulkFieldByAttributeId, ct));
			}
		}

		// The event is posted once for the whole batch, and only if at least one entry was
		// collected.
		if (updatesActionData.Count > 0)
			await EventBus.Post(new UpdatesCreatedEvent(updatesActionData));
	}

	/// <summary>
	/// Includes state, last updates, the updating user and custom field values, which the local
	/// actions read from the Device instance.
	/// </summary>
	private static Task<List<Device>> GetDevicesAsync(DbContext dc, ICollection<long> deviceIds,
		CancellationToken ct) => dc.Set<Device>()
		.Include(it => it.State)
		.Include(it => it.LastUpdate)
		.Include(it => it.LastStateUpdate)
		.Include(it => it.UpdatedBy)
		.GetCustomFieldValues().Where(it => deviceIds.Contains(it.Id)).ToListAsync(ct);

	/// <summary>
	/// These includes load the permission-related graph. UpdateDeviceTasksAsync depends on it,
	/// because it marks each task with DeviceTaskIncludesPermissionDetails = true.
	/// </summary>
	private static IQueryable<DeviceTask> GetDeviceTasksWithPermissionDetails(DbContext dc) => dc.Set<DeviceTask>()
		.Include(it => it.Form.Current)
		.Include(it => it.FormData.Revision)
		.Include(it => it.FormImage.File)
		.Include(it => it.Sr.Assigned)
		.Include(it => it.Device.Contracts).ThenInclude(it => it.Contract)
		.Include(it => it.TaskTemplate.Permission)
		.Include(it => it.TaskSet.TaskSetTemplate.EntityStates);

	private static Task<List<DeviceTask>> GetDeviceTasksAsync(DbContext dc, ICollection<long> taskIds,
		CancellationToken ct) => GetDeviceTasksWithPermissionDetails(dc).Where(it => taskIds.Contains(it.Id)).ToListAsync(ct);

	/// <summary>
	/// Returns no entries when the device lacks the selected transition or a required field is
	/// empty. Otherwise it returns the updates for completed preceding tasks plus one device edit.
	/// </summary>
	private async Task<IEnumerable<UpdateActionData>> CreateTransitionAsync(DataContext dc, DeviceBulkActionModel model,
		Device device, Lazy<ILookup<long, DeviceTask>> tasksByDeviceId, HashSet<long> selectedPrecedingTaskTemplateIds,
		Lazy<IReadOnlyDictionary<long, Device>> bulkDevicesById, Lazy<IReadOnlyDictionary<long, CustomField>> bulkFieldByAttributeId, CancellationToken ct)
	{
		// The details model is disposable, so it is released when this method returns.
		using var transitionDetailsModel = GetTransitionDetailsModel(model, device.Id);
		if (transitionDetailsModel == null)
			return [];

		// Two field sets are built: the bulk values merged into this device's stored values, and
		// the fields that the transition itself defines.
		var customFields = GetCustomFieldModel(model, device.Id, bulkDevicesById, bulkFieldByAttributeId);
		var transitionCustomFields = await GetTransitionCustomFieldModelAsync(dc, device.Id, transitionDetailsModel.Transition, ct);

		// A device with a required field left empty is skipped silently, and no preceding tasks
		// are completed for it.
		if (HasEmptyRequiredTransitionFields(model, device, transitionDetailsModel.Transition, customFields, transitionCustomFields))
			return [];

		// Preceding tasks are queued before the transition, so their updates come first in the
		// queue.
		var updateActionData = await CompletePrecedingTasksAsync(dc, model, device, tasksByDeviceId, selectedPrecedingTaskTemplateIds, ct);

		var deviceUpdateModel = GetDeviceUpdateModel(model, device.Id);
		// The description uses the bulk comment when one is present and falls back to the
		// transition's description otherwise. A null result means nothing was queued.
		var result = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<CreateDeviceTransitServerAction, CreateDeviceTransitSnapshot>(
			dc,
			new CreateDeviceTransitLocalAction(HasUserSession, FileManager)
			{
				UserId = HasUserSession.UserSession.UserId,
				EntityId = device.Id,
				TransitionId = transitionDetailsModel.Transition.Id,
				CustomFields = customFields,
				DeviceUpdateModel = deviceUpdateModel,
				Description = deviceUpdateModel.Comment ?? transitionDetailsModel.Description,
				StateReasonId = transitionDetailsModel.StateReason?.Id,
				ExpectedReleaseDate = transitionDetailsModel.ExpectedReleaseDate,
				Device = device
			},
			ct: ct);

		if (result == null)
			return [];

		var updates = result.Snapshot.Updates;
		// Thumbnails are built from the updates in the returned snapshot.
		await CreateThumbnails(dc, updates, ct);

		updateActionData.Add(new UpdateActionData(device.Id, UpdateActionType.Edit, UpdateActionObject.Device));
		return updateActionData;
	}

	/// <summary>
	/// Completes or updates the device's open tasks made from the selected template. It may first
	/// create a task from an optional task set link, and it also completes the selected preceding
	/// tasks.
	/// </summary>
	private async Task<IEnumerable<UpdateActionData>> UpdateTasksAsync(DataContext dc, DeviceBulkActionModel model,
		Device device, Lazy<ILookup<long, DeviceTask>> tasksByDeviceId, HashSet<long> selectedPrecedingTaskTemplateIds,
		Lazy<IReadOnlyDictionary<long, Device>> bulkDevicesById, Lazy<IReadOnlyDictionary<long, CustomField>> bulkFieldByAttributeId, CancellationToken ct)
	{
		// A device that has no entry in DeviceTaskTemplates, or no template matching the
		// selection, gets no updates.
		if (model.SelectedTaskTemplateId == null ||
		    !model.DeviceTaskTemplates.TryGetValue(device.Id, out var taskTemplates))
			return [];

		var taskTemplate =
			taskTemplates.FirstOrDefault(it => it.Id == model.SelectedTaskTemplateId);
		if (taskTemplate == null)
			return [];

		var updatesActionData = new List<UpdateActionData>();

		var optionalTasks = new List<DeviceTask>();
		// An optional link for the selected template means a new task is created for this device
		// before updating, so the device gets a task even if it had none.
		if (model.DeviceOptionalTaskSetTemplateLinks.TryGetValue(device.Id,
			    out var taskSetTemplateLinks))
		{
			var taskSetTemplateLink =
				taskSetTemplateLinks.FirstOrDefault(it =>
					it.TaskTemplate.Id == model.SelectedTaskTemplateId);

			if (taskSetTemplateLink != null)
			{
				// CreateTaskAsync returns null when nothing is queued, so a task is added only
				// when one was created.
				var task = await CreateTaskAsync(dc, taskSetTemplateLink, device.Id, ct);

				if (task != null)
				{
					optionalTasks.Add(task);
					updatesActionData.Add(new UpdateActionData(task.Id, UpdateActionType.Create,
						UpdateActionObject.DeviceTask));
				}
			}
		}

		updatesActionData.AddRange(
			await CompletePrecedingTasksAsync(dc, model, device, tasksByDeviceId, selectedPrecedingTaskTemplateIds, ct));

		// The device's open tasks from the template are joined with any newly created task. Union
		// removes duplicates using the type's default equality.
		var tasks = tasksByDeviceId.Value[device.Id].Where(it => it.TaskTemplate.Id == taskTemplate.Id && !it.IsCompleted)
			.Union(optionalTasks);
		// Cancelled and TechnicianNotAuthorized results leave the tasks InProgress; every other
		// result marks them Completed.
		var status =
			model.TaskResult is BulkActionTaskResult.Cancelled
				or BulkActionTaskResult.TechnicianNotAuthorized
				? TaskStatus.InProgress
				: TaskStatus.Completed;
		var customFields = GetCustomFieldModel(model, device.Id, bulkDevicesById, bulkFieldByAttributeId);
		updatesActionData.AddRange(
			await UpdateDeviceTasksAsync(dc, device, tasks, description: model.TaskPreconditionsModel?.Description,
				status: status, customFields: customFields, ct: ct));

		return updatesActionData;
	}

	/// <summary>
	/// Plain update path. It returns null when the processor queues nothing, and that null is still
	/// added to the caller's list.
	/// </summary>
	private async Task<UpdateActionData> CreateUpdateAsync(DataContext dc, DeviceBulkActionModel model, Device device, Lazy<IReadOnlyDictionary<long, Device>> bulkDevicesById, Lazy<IReadOnlyDictionary<long, CustomField>> bulkFieldByAttributeId,
		CancellationToken ct)
	{
		var result = await ServerUpdateSnapshotProcessor
			.ExecuteAndEnqueue<CreateDeviceUpdateServerAction, CreateDeviceUpdateSnapshot>(dc,
				new CreateDeviceUpdateLocalAction(HasUserSession, FileManager)
				{
					UserId = HasUserSession.UserSession.UserId,
					EntityId = device.Id,
					DeviceUpdateModel = GetDeviceUpdateModel(model, device.Id),
					CustomFields = GetCustomFieldModel(model, device.Id, bulkDevicesById, bulkFieldByAttributeId),
					Device = device
				}, ct: ct);

		if (result == null)
			return null;

		var updates = result.Snapshot.Updates;
		await CreateThumbnails(dc, updates, ct);
		return new UpdateActionData(device.Id, UpdateActionType.Edit, UpdateActionObject.Device);
	}

	/// <summary>
	/// After queuing, the new task is re-read by Uuid with the permission includes, so it matches
	/// tasks loaded by GetDeviceTasksAsync. FirstAsync throws if no row has that Uuid.
	/// </summary>
	private async Task<DeviceTask> CreateTaskAsync(DataContext dc, TaskSetEntityStateTaskTemplateLink taskSetTemplateLink,
		long deviceId, CancellationToken ct)
	{
		var result = await ServerUpdateSnapshotProcessor
			.ExecuteAndEnqueue<CreateDeviceTaskServerAction, CreateDeviceTaskSnapshot>(dc,
				new CreateDeviceTaskLocalAction(HasUserSession, FileManager, userLocationService)
				{
					UserId = HasUserSession.UserSession.UserId,
					TaskTemplateId = taskSetTemplateLink.TaskTemplate.Id,
					TaskSetTemplateId = taskSetTemplateLink.TaskSetEntityState.TaskSetTemplate.Id,
					DeviceId = deviceId,
				},
				ct: ct);

		if (result == null)
			return null;

		return await GetDeviceTasksWithPermissionDetails(dc).FirstAsync(it => it.Uuid == result.Snapshot.Action.Entity.Uuid, ct);
	}

	/// <summary>
	/// Marks the device's open tasks whose template is among the selected preconditions as
	/// Completed, using the preconditions' description as the comment.
	/// </summary>
	private async Task<IList<UpdateActionData>> CompletePrecedingTasksAsync(DataContext dc,
		DeviceBulkActionModel model,
		Device device, Lazy<ILookup<long, DeviceTask>> tasksByDeviceId,
		HashSet<long> selectedPrecedingTaskTemplateIds, CancellationToken ct)
	{
		// Without a preconditions model or any selected template there is nothing to complete.
		if (model.TaskPreconditionsModel == null || selectedPrecedingTaskTemplateIds.Count == 0)
			return [];

		// Indexing an ILookup with a missing key gives an empty sequence, so a device with no
		// loaded tasks yields no updates.
		var tasks = tasksByDeviceId.Value[device.Id].Where(it =>
			selectedPrecedingTaskTemplateIds.Contains(it.TaskTemplate.Id) && !it.IsCompleted);
		return await UpdateDeviceTasksAsync(dc, device, tasks, model.TaskPreconditionsModel.Description,
			TaskStatus.Completed, ct: ct);
	}

	/// <summary>
	/// Queues one task update per task. Tasks whose action returns null are left out of the result
	/// rather than stopping the loop.
	/// </summary>
	private async Task<IList<UpdateActionData>> UpdateDeviceTasksAsync(DataContext dc, Device device,
		IEnumerable<DeviceTask> tasks, String description, TaskStatus status, EntityCustomFieldsModel customFields = null,
		CancellationToken ct = default)
	{
		var updatesActionData = new List<UpdateActionData>();

		foreach (var task in tasks)
		{
			var action = new CreateDeviceTaskUpdateLocalAction(HasUserSession, FileManager, userLocationService)
			{
				UserId = HasUserSession.UserSession.UserId,
				EntityId = task.Id,
				Status = status,
				TaskUpdateModel = new TaskUpdateModel
				{
					Comments = description
				},
				CustomFields = customFields,
				Device = device,
				DeviceTask = task,
				DeviceTaskIncludesPermissionDetails = true
			};

			var result =
				await ServerUpdateSnapshotProcessor
					.ExecuteAndEnqueue<CreateDeviceTaskUpdateServerAction, CreateDeviceTaskUpdateSnapshot>(
						dc, action, ct: ct);

			if (result == null)
				continue;

			updatesActionData.Add(new UpdateActionData(task.Id, UpdateActionType.Edit, UpdateActionObject.DeviceTask));
		}

		return updatesActionData;
	}

	/// <summary>
	/// Every device gets the same comment and the same bulk custom fields model; only DeviceId
	/// differs.
	/// </summary>
	private static DeviceUpdateModel GetDeviceUpdateModel(BaseBulkActionModel model, long deviceId) => new()
	{
		DeviceId = deviceId,
		Comment = model.UpdateDetailsModel?.Description,
		CustomFieldsModel = model.CustomFieldsModel
	};

	/// <summary>
	/// Returns null when no transition is selected or this device has no transition with the
	/// selected name. Transitions are matched by name because each device has its own transition
	/// objects.
	/// </summary>
	private static TransitionDetailsModel GetTransitionDetailsModel(DeviceBulkActionModel model, long deviceId)
	{
		if (model.SelectedTransitionName == null ||
		    !model.DeviceTransitions.TryGetValue(deviceId, out var transitions))
			return null;

		var transition = transitions.FirstOrDefault(it => it.Name == model.SelectedTransitionName);
		if (transition == null)
			return null;

		var transitionDetailsModel = new TransitionDetailsModel
		{
			Transition = transition,
		};

		// Without update details, only the transition is set, and the description, state reason
		// and release date stay unset.
		if (model.UpdateDetailsModel == null)
			return transitionDetailsModel;

		transitionDetailsModel.Description = model.UpdateDetailsModel.Description;
		// The state reason and expected release date are picked by the transition's target state
		// id; a target with no matching entry gives null.
		transitionDetailsModel.StateReason = model.UpdateDetailsModel.StateReasons.Items
			.FirstOrDefault(it => it.StateId == transition.Target.Id)?.StateReason;
		transitionDetailsModel.ExpectedReleaseDate = model.UpdateDetailsModel.ExpectedReleaseDates.Items
			.FirstOrDefault(it => it.StateId == transition.Target.Id)?.Date;

		return transitionDetailsModel;
	}

	/// <summary>
	/// Builds this device's own custom fields model from the shared bulk model. Fields whose
	/// attribute is not in the device's type are left out of their group.
	/// </summary>
	private EntityCustomFieldsModel GetCustomFieldModel(DeviceBulkActionModel model, long deviceId, Lazy<IReadOnlyDictionary<long, Device>> bulkDevicesById, Lazy<IReadOnlyDictionary<long, CustomField>> bulkFieldByAttributeId)
	{
		if (model.CustomFieldsModel == null)
			return null;

		// Stored values come from the matching device in model.Devices, not from the database
		// copy. A device missing from the model starts from an empty list.
		var values = bulkDevicesById.Value.GetValueOrDefault(deviceId)?.GetCustomFieldValues() ?? [];
		var customFieldsByGroup = new Dictionary<CustomFieldGroup, ICollection<CustomField>>();

		foreach (var (key, bulkCustomFields) in model.CustomFieldsModel.GroupTypeMap)
		{
			customFieldsByGroup[key] = bulkCustomFields
				.Select(bulkCustomField => CreateCustomField(model, deviceId, bulkCustomField, values, bulkFieldByAttributeId))
				.Where(customField => customField != null)
				.ToList();
		}

		// Groups are reused from the bulk model, while each group's field list is rebuilt for this
		// device.
		return new EntityCustomFieldsModel
		{
			Groups = model.CustomFieldsModel.Groups,
			GroupTypeMap = customFieldsByGroup
		};
	}

	private Task<EntityCustomFieldsModel> GetTransitionCustomFieldModelAsync(DataContext dc, long deviceId,
		MachineTransition transition, CancellationToken ct)
	{
		return new GetEntityCustomFieldsAction<DeviceCustomFieldsEntity>
		{
			Entity = new DeviceCustomFieldsEntity(HasUserSession, deviceId),
			UserSyncId = HasUserSession.UserSession.UserId,
			Transition = transition,
			FileManager = FileManager
		}.Execute(dc, ct);
	}

	/// <summary>
	/// Returns true when any required attribute for this transition lacks a value after the bulk
	/// edit would apply.
	/// </summary>
	private bool HasEmptyRequiredTransitionFields(DeviceBulkActionModel model, Device device,
		MachineTransition transition, EntityCustomFieldsModel customFields,
		EntityCustomFieldsModel transitionCustomFields)
	{
		// The model gives required ids per device and then per transition; a gap at either level
		// yields an empty list.
		var transitionRequiredAttributeIds = model.DeviceTransitionRequiredAttributeIds
				.GetValueOrDefault(device.Id)?
				.GetValueOrDefault(transition.Id)
			?? [];
		var bulkRequiredAttributeIds = transitionRequiredAttributeIds.ToHashSet();
		var transitionCustomFieldById = transitionCustomFields?.GetAllCustomFields()
			?? Enumerable.Empty<CustomField>();
		var bulkDeletePreviousAttributeIds = model.CustomFieldsModel?.GetAllCustomFields()
			.Where(static it => it.BulkDeletePreviousValues)
			.Select(static it => it.TypeAttributeModel.Attribute.Id).ToHashSet() ?? [];

		// Fields defined by the transition override the model's list. For example, a model list
		// {5, 9} where field 9 is not required and field 12 is required becomes {5, 12}.
		foreach (var transitionCustomField in transitionCustomFieldById)
		{
			var attributeId = transitionCustomField.TypeAttributeModel.Attribute.Id;
			// A hidden required field that holds values stays required when the bulk edit deletes
			// previous values, because the edit would empty it without the user seeing it.
			var hasBulkHiddenClear = transitionRequiredAttributeIds.Contains(attributeId)
				&& transitionCustomField.IsHidden
				&& transitionCustomField.NotDeletedValues.Count > 0
				&& bulkDeletePreviousAttributeIds.Contains(attributeId);

			if (transitionCustomField.IsRequired || hasBulkHiddenClear)
				bulkRequiredAttributeIds.Add(attributeId);
			else
				bulkRequiredAttributeIds.Remove(attributeId);
		}

		// Transition fields are overlaid by bulk fields that share an attribute id, so choice
		// conditions are judged on the values the edit would produce.
		var mergedFieldById = new Lazy<IReadOnlyDictionary<long, CustomField>>(() =>
		{
			var result = transitionCustomFields?.GetAllCustomFields()
				.ToDictionary(it => it.TypeAttributeModel.Attribute.Id) ?? new Dictionary<long, CustomField>();
			foreach (var customField in customFields?.GetAllCustomFields() ?? [])
			{
				result[customField.TypeAttributeModel.Attribute.Id] = customField;
			}

			return result;
		}, LazyThreadSafetyMode.None);
		var deviceValuesByAttributeId = new Lazy<ILookup<long?, IEavValue>>(() =>
			device.GetCustomFieldValues().ToLookup(it => (long?)it.AttributeId), LazyThreadSafetyMode.None);

		// Any stops at the first attribute without a value, so the lazy maps are built only if
		// some attribute needs them.
		return bulkRequiredAttributeIds.Any(attributeId => !HasRequiredTransitionFieldValue(model, device, attributeId, customFields, transitionCustomFields, mergedFieldById, deviceValuesByAttributeId));
	}

	/// <summary>
	/// Checks are ordered: first inapplicable fields, then restricted-empty flags, then bulk
	/// values, a bulk clear, transition values, and finally stored device values.
	/// </summary>
	private bool HasRequiredTransitionFieldValue(DeviceBulkActionModel model, Device device, long attributeId,
		EntityCustomFieldsModel customFields, EntityCustomFieldsModel transitionCustomFields, Lazy<IReadOnlyDictionary<long, CustomField>> mergedFieldById, Lazy<ILookup<long?, IEavValue>> deviceValuesByAttributeId)
	{
		var bulkCustomField = customFields?.GetAllCustomFields()
			.FirstOrDefault(it => it.TypeAttributeModel.Attribute.Id == attributeId);
		// A field hidden by its choice conditions counts as satisfied, even if it is empty.
		if (bulkCustomField != null && IsInapplicableByChoiceConditions(bulkCustomField, mergedFieldById.Value))
			return true;

		var transitionCustomField = transitionCustomFields?.GetAllCustomFields()
			.FirstOrDefault(it => it.TypeAttributeModel.Attribute.Id == attributeId);
		if (transitionCustomField != null && IsInapplicableByChoiceConditions(transitionCustomField, mergedFieldById.Value))
			return true;

		// A transition field flagged IsRestrictedEmptyRequired counts as missing, whatever its
		// values are.
		if (transitionCustomField?.IsRestrictedEmptyRequired == true)
			return false;

		if (bulkCustomField != null)
		{
			if (bulkCustomField.IsRestrictedEmptyRequired)
				return false;

			if (bulkCustomField.NotDeletedValues.Any(it => it.HasNotDeletedValue()))
				return true;
		}

		// Previous values are cleared by the bulk edit, so existing device values cannot satisfy
		// the requirement.
		if (model.CustomFieldsModel?.GetAllCustomFields().FirstOrDefault(it =>
					it.TypeAttributeModel.Attribute.Id == attributeId)?.BulkDeletePreviousValues == true)
			return false;

		var isExistingValue = HasExistingRequiredTransitionFieldValue(model, device, attributeId, deviceValuesByAttributeId);
		if (transitionCustomField == null)
			return isExistingValue;

		if (transitionCustomField.NotDeletedValues.Any(it => it.HasNotDeletedValue()))
			return true;

		// A hidden transition field can only be satisfied by a value the device already holds.
		if (!transitionCustomField.IsVisible)
			return isExistingValue;

		return !transitionCustomField.IsEmptyRequired && isExistingValue;
	}

	/// <summary>
	/// Each top-level check starts with a fresh visited set.
	/// </summary>
	private static bool IsInapplicableByChoiceConditions(CustomField customField,
		IReadOnlyDictionary<long, CustomField> fieldById) => GetChoiceConditionApplicability(customField, fieldById, [])
		== ChoiceConditionApplicability.Inapplicable;

	/// <summary>
	/// Resolves conditions recursively through source fields. For example, field B shown only for
	/// choice 7 of field A is Applicable when A's visible values include choice 7 and Inapplicable
	/// when they do not.
	/// </summary>
	private static ChoiceConditionApplicability GetChoiceConditionApplicability(CustomField customField,
		IReadOnlyDictionary<long, CustomField> fieldById, HashSet<long> visitedAttributeIds)
	{
		var choiceConditions = customField.TypeAttributeModel.ChoiceConditions;
		// A field without choice conditions is applicable.
		if (choiceConditions?.Count is not > 0)
			return ChoiceConditionApplicability.Applicable;

		var validConditions = choiceConditions
			.Where(static it => it.Choice != null && it.Choice.AttributeId != null)
			.ToArray();
		// A condition without a choice or a source attribute makes the whole field Invalid, and
		// Invalid is not treated as inapplicable.
		if (validConditions.Length != choiceConditions.Count)
			return ChoiceConditionApplicability.Invalid;

		var attributeId = customField.TypeAttributeModel.Attribute.Id;
		// Meeting an attribute again on the current path means the conditions form a cycle, such
		// as A depending on B and B on A, which yields Invalid.
		if (!visitedAttributeIds.Add(attributeId))
			return ChoiceConditionApplicability.Invalid;

		try
		{
			var conditionsByAttributeId = validConditions
				.GroupToLists(static it => it.Choice.AttributeId.GetValueOrDefault(), static it => it);
			var isFilteredOut = false;

			foreach (var conditions in conditionsByAttributeId)
			{
				// A source attribute missing from the merged fields gives Invalid.
				if (!fieldById.TryGetValue(conditions.Key, out var sourceField))
					return ChoiceConditionApplicability.Invalid;

				var sourceApplicability =
					GetChoiceConditionApplicability(sourceField, fieldById, visitedAttributeIds);
				if (sourceApplicability == ChoiceConditionApplicability.Invalid)
					return ChoiceConditionApplicability.Invalid;

				// If the source field is itself hidden, this field is filtered out too, but the
				// other groups are still checked for Invalid.
				if (sourceApplicability == ChoiceConditionApplicability.Inapplicable)
				{
					isFilteredOut = true;
					continue;
				}

				// When devices hold different values for the source field and the bulk edit keeps
				// them, the condition cannot be judged here and does not filter the field.
				if (sourceField.BulkHasDifferentValues && !sourceField.BulkDeletePreviousValues)
					continue;

				if (sourceField.VisibleValues.Select(static it => it.Value).OfType<AttributeChoice>().Any(choice =>
					    conditions.Value.Any(condition => condition.Choice?.Id == choice.Id)))
					continue;

				isFilteredOut = true;
			}

			// One failing source group is enough to make the field Inapplicable.
			return isFilteredOut
				? ChoiceConditionApplicability.Inapplicable
				: ChoiceConditionApplicability.Applicable;
		}
		finally
		{
			// The id is removed when leaving, so the set holds only the current path. A field
			// reached through two separate branches is then not taken for a cycle.
			visitedAttributeIds.Remove(attributeId);
		}
	}

	/// <summary>
	/// An attribute counts as present when either model set lists it for the device, or when a
	/// stored value still holds a non-deleted value.
	/// </summary>
	private bool HasExistingRequiredTransitionFieldValue(DeviceBulkActionModel model, Device device,
		long attributeId, Lazy<ILookup<long?, IEavValue>> deviceValuesByAttributeId)
	{
		if (model.DeviceNotPermittedAttributesWithValuesIds.GetValueOrDefault(device.Id)?.Contains(attributeId) == true)
			return true;

		if (model.DeviceExistingCustomFieldAttributeIds.GetValueOrDefault(device.Id)?.Contains(attributeId) == true)
			return true;

		// The lookup is keyed by long?, and a missing key gives an empty sequence, which means
		// false.
		return deviceValuesByAttributeId.Value[attributeId].Any(it =>
			it.ToCustomFieldValue(it.Attribute, FileManager, isCopy: false).HasNotDeletedValue());
	}

	private enum ChoiceConditionApplicability
	{
		Applicable,
		Inapplicable,
		Invalid
	}

	/// <summary>
	/// Merges one bulk field into a device's stored values. It returns null when the device's type
	/// has no such attribute, so the caller drops the field.
	/// </summary>
	private CustomField CreateCustomField(DeviceBulkActionModel model, long deviceId, CustomField bulkCustomField,
		ICollection<IEavValue> values, Lazy<IReadOnlyDictionary<long, CustomField>> bulkFieldByAttributeId)
	{
		var type = (model.DeviceTypeAttributes
			           .GetOrDefault(deviceId) ?? [])
			.FirstOrDefault(it => it.Attribute.Id == bulkCustomField.TypeAttributeModel.Attribute.Id);
		if (type == null)
			return null;

		// Values already stored for this attribute; leftovers after matching are handled by the
		// final loop.
		var currentValues = values.CustomFieldValues(type.Attribute, FileManager);
		var newValues = new List<CustomFieldValue>();
		// With CompareOnlyOldValue set, a bulk value matches the stored value it was edited from,
		// so edits update that stored value in place.
		var comparer = new CustomFieldValidator.CustomFieldValueEqualityComparer
		{
			CompareOnlyOldValue = true
		};
		// Stays true when there are no conditions or when no source field is in the bulk set.
		var areChoiceConditionsValid = true;
		var choiceConditions = bulkCustomField.TypeAttributeModel.ChoiceConditions;
		if (choiceConditions?.Count > 0)
		{
			var fieldById = bulkFieldByAttributeId.Value;
			var validChoiceConditions = choiceConditions
				.Where(static it => it.Choice != null && it.Choice.AttributeId != null);
			foreach (var conditions in validChoiceConditions.GroupToLists(static it =>
				         it.Choice.AttributeId.GetValueOrDefault(), static it => it))
			{
				var selectedSourceField = fieldById.GetValueOrDefault(conditions.Key);
				if (selectedSourceField == null)
					continue;

				// Each group overwrites the flag, and the loop breaks on the first group that
				// fails, so a true result means every group checked passed.
				areChoiceConditionsValid = selectedSourceField.IsVisible &&
				                           selectedSourceField.VisibleValues.Select(it => it.Value)
					                           .OfType<AttributeChoice>()
					                           .Any(it => conditions.Value.Any(condition =>
						                           condition.Choice?.Id == it.Id));

				// When devices differ on the source field and the bulk edit keeps their values,
				// this device's own stored choice decides the condition instead.
				if (!areChoiceConditionsValid && selectedSourceField.BulkHasDifferentValues &&
				    !selectedSourceField.BulkDeletePreviousValues)
				{
					areChoiceConditionsValid = values
						.CustomFieldValues(selectedSourceField.TypeAttributeModel.Attribute, FileManager)
						.Select(static it => it.Value)
						.OfType<AttributeChoice>().Any(it => conditions.Value.Any(condition => condition.Choice?.Id == it.Id));
				}

				if (!areChoiceConditionsValid)
					break;
			}
		}

		// When conditions fail, no bulk value is applied, but the stored values are still carried
		// through below.
		if (areChoiceConditionsValid)
		{
			foreach (var bulkValue in bulkCustomField.Values)
			{
				// A matched stored value is reused and removed from currentValues, so the final
				// loop does not process it twice.
				var customFieldValue = currentValues.FirstOrDefault(it => comparer.Equals(it, bulkValue));
				if (customFieldValue != null)
				{
					currentValues.Remove(customFieldValue);
					customFieldValue.Value = bulkValue.Value;
					customFieldValue.IsDeleted = bulkValue.IsDeleted;

					newValues.Add(customFieldValue);
					continue;
				}

				// An unmatched bulk value becomes a new value with a fresh Uuid. For example,
				// stored {A, B} with bulk {B', C}, where B' matches B, gives B updated from B' and
				// C new.
				newValues.Add(new CustomFieldValue
				{
					Attribute = type.Attribute,
					Uuid = Guid.NewGuid().ToString(),
					Value = bulkValue.Value,
					FileData = bulkValue.FileData,
					FileName = bulkValue.FileName
				});
			}
		}

		// Continuing that example, A is kept, and it is marked deleted only when
		// BulkDeletePreviousValues is set.
		foreach (var customFieldValue in currentValues)
		{
			customFieldValue.IsDeleted = bulkCustomField.BulkDeletePreviousValues;
			newValues.Add(customFieldValue);
		}

		// The type attribute model is rebuilt from this device's type, not copied from the bulk
		// field.
		return new CustomField
		{
			Type = bulkCustomField.Type,
			TypeAttributeModel = type.ToCustomFieldTypeAttributeModel(null, true),
			Values = new(newValues)
		};
	}
}
