/*
 * Saves and resets the forms attached to PM, device, case-form and work-ticket-form tasks. The two
 * public entry points run inside DataActionExecutor and pick a per-type method from the runtime
 * type of the entity's task. Each per-type method enqueues a local action and its snapshot through
 * ServerUpdateSnapshotProcessor. To each snapshot it adds transitive dependencies on the task's
 * case, device and work ticket. For PDF forms, exported field values and the exported PDF file are
 * first written into the device and case custom-field models, which then become separate device or
 * case updates. Interactive submits can first show a task-update dialog, and completing a device
 * task can trigger a torque write and an automatic asset transition.
 */
using System.Collections.Immutable;
using System.Globalization;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Most constructor parameters are null-checked into private fields. The base EntityActionManager
/// receives the executor, file manager, session, snapshot processor and event bus, which the
/// methods below use as DataActionExecutor, FileManager, HasUserSession,
/// ServerUpdateSnapshotProcessor and EventBus. Some methods pass the raw navigator and
/// userLocationService parameters directly instead of the matching fields.
/// </summary>
public sealed class FormActionManager(
	IDataActionExecutor dataActionExecutor,
	IFileManager fileManager,
	IEventBus eventBus,
	IViewModelNavigator navigator,
	IHasUserSession hasUserSession,
	IUserLocationService userLocationService,
	IServerUpdateSnapshotProcessor serverUpdateSnapshotProcessor,
	IDeviceActionManager deviceActionManager,
	ICaseActionManager caseActionManager,
	IActivityActionDataProvider activityActionDataProvider,
	IFormAutoSaveManager formAutoSaveManager,
	IBteTorqueCustomFieldWriter bteTorqueCustomFieldWriter)
	: EntityActionManager(dataActionExecutor, fileManager, hasUserSession, serverUpdateSnapshotProcessor, eventBus),
		IFormActionManager
{
	/// <summary>
	/// Used as the case update description and as the device update comment whenever exported form
	/// fields or an exported PDF are pushed into custom fields.
	/// </summary>
	private const string FormFieldsExportedComment = "Form Fields Exported";
	private readonly IViewModelNavigator _navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));

	private readonly IUserLocationService _userLocationService =
		userLocationService ?? throw new ArgumentNullException(nameof(userLocationService));

	private readonly IDeviceActionManager _deviceActionManager =
		deviceActionManager ?? throw new ArgumentNullException(nameof(deviceActionManager));

	private readonly ICaseActionManager _caseActionManager =
		caseActionManager ?? throw new ArgumentNullException(nameof(caseActionManager));

	private readonly IActivityActionDataProvider _activityActionDataProvider =
		activityActionDataProvider ?? throw new ArgumentNullException(nameof(activityActionDataProvider));

	private readonly IFormAutoSaveManager _formAutoSaveManager =
		formAutoSaveManager ?? throw new ArgumentNullException(nameof(formAutoSaveManager));

	private readonly IBteTorqueCustomFieldWriter _bteTorqueCustomFieldWriter = bteTorqueCustomFieldWriter ?? throw new ArgumentNullException(nameof(bteTorqueCustomFieldWriter));

	/// <summary>
	/// Writes the exported field values into the case custom-field model first. It returns null,
	/// and no case update is made, in any of these cases: nothing changed, the form entity has no
	/// case, the case cannot be loaded, there is no current user, or that user may not create a
	/// case update. Otherwise it builds a case update model, gives it the already-modified custom
	/// fields and hands it to the case action manager, along with the caller's progress context and
	/// presenter options.
	/// </summary>
	private async Task<UpdateActionData?> CreateCaseUpdateIfNeeded(DataContext dc, EntityPdfFormModel model, ProgressContext? pc, IViewPresenterOptions options, CancellationToken ct)
	{
		if (!AddFormFieldsToCaseCustomFields(model)) return null;

		// The model's Entity is cast to IBaseFormEntity here; an entity that does not implement it
		// throws InvalidCastException.
		var caseId = (await ((IBaseFormEntity)model.Entity).GetCaseAsync(dc, ct))?.Id;
		if (caseId == null) return null;

		// The case is reloaded by id through the cached, fully included query below rather than by
		// using the entity returned above.
		var caseEntity = await GetCaseAsync(dc, caseId.Value, ct);
		if (caseEntity == null) return null;

		var user = await UserQueries.GetUserAsync(dc, HasUserSession, ct);
		if (user == null || !user.CanCreateCaseUpdate(caseEntity)) return null;

		var caseUpdateModel = await CaseUpdateViewModel.GetCaseUpdateModelAsync(dc, FileManager, caseEntity, null, user, HasUserSession, _userLocationService, null, null, ct);
		// The custom fields are assigned after the model is built, so the case update carries
		// exactly the values written by AddFormFieldsToCaseCustomFields.
		caseUpdateModel.CustomFieldsModel = model.FormSaveData.CaseCustomFieldsModel;
		caseUpdateModel.Description = FormFieldsExportedComment;

		return await _caseActionManager.CreateEntityUpdate(caseUpdateModel, pc, options, ct);
	}

	/// <summary>
	/// Copies exported PDF form field values into case custom fields. A value is written only when
	/// all three checks pass: a custom field exists whose attribute name equals the form field
	/// name; the user passes CanUpdate if the attribute has an update permission; and a save
	/// configuration of entity type Sr names the field. It returns true if at least one value
	/// parsed and was stored. Missing models or no exported fields return false. Example: exported
	/// {"Hours", "4"}, a Long attribute named Hours, and an Sr configuration for Hours stores 4L
	/// and returns true.
	/// </summary>
	private static bool AddFormFieldsToCaseCustomFields(EntityPdfFormModel model)
	{
		if (model.FormSaveData?.CaseCustomFieldsModel == null
			|| model.ExportedFormFields == null
			|| !model.ExportedFormFields.Any()) return false;

		// All groups are flattened into one list. Because the lookup below uses FirstOrDefault,
		// when two groups hold attributes with the same name only the first one is written.
		var customFields = model.FormSaveData.CaseCustomFieldsModel.GroupTypeMap.SelectMany(x => x.Value).ToList();
		if (!customFields.Any()) return false;

		var updated = false;

		foreach (var (formFieldName, fieldValue) in model.ExportedFormFields)
		{
			var customField = customFields.FirstOrDefault(it => it.TypeAttributeModel.Attribute.Name == formFieldName);
			if (customField is null) continue;

			if (customField.TypeAttributeModel.Attribute.UpdatePermissionId is not null && !customField.TypeAttributeModel.CanUpdate) continue;
			// Without a matching Sr save configuration the field is skipped, even when a custom
			// field of that name exists and is updatable.
			if (model.FormSaveData.FieldSaveConfigurations.FirstOrDefault(it => it.EntityType == CustomFieldEntityType.Sr && it.CustomFieldName == formFieldName) is null) continue;

			// The |= keeps every earlier success, so one unparseable value does not turn the
			// overall result back to false, and the loop still visits every exported field.
			updated |= AddToCustomField(customField, fieldValue);
		}

		return updated;
	}

	/// <summary>
	/// Loads a case and its contract, category, priority, state, location, job number, creator,
	/// symptoms, devices, assignees and notification subscribers. The query does not track the
	/// entity, so changes to it are not saved through dc. The pending task is stored in
	/// SessionMemoryCache under a key built from this type, this method's name and the id. A later
	/// call with the same id can therefore get the cached case back instead of querying again.
	/// </summary>
	private static Task<SR?> GetCaseAsync(DbContext dc, long id, CancellationToken ct)
	{
		return SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For(typeof(FormActionManager), nameof(GetCaseAsync), id), entry =>
		{
			entry.WithProlongedExpiration();

			return dc.Set<SR>()
				.Include(it => it.Contract)
				.Include(it => it.Category)
				.Include(it => it.Priority)
				.Include(it => it.State)
				.Include(it => it.Location)
				.Include(it => it.JobNumber)
				.Include(it => it.CreatedBy)
				.Include(it => it.Symptoms).ThenInclude(it => it.Symptom)
				.Include(it => it.Devices).ThenInclude(it => it.Device)
				.Include(it => it.Assigned).ThenInclude(it => it.User)
				.Include(it => it.PersonNotificationSubscribers).ThenInclude(it => it.Person)
				.AsNoTracking()
				.FirstOrDefaultAsync(it => it.Id == id, ct);
		});
	}

	/// <summary>
	/// Submits a form. It runs DoUpdateFormDataAsync inside DataActionExecutor.Run and returns the
	/// list of update descriptors. It returns null in these cases: the task is missing or already
	/// completed, the dialog is cancelled, the snapshot is rejected, or a local failure is handled.
	/// Handled failures are logged, tracked and shown as an error message, and the method waits for
	/// that message to be dismissed before returning. Exceptions that IsHandledLocalUpdateFailure
	/// does not accept propagate to the caller.
	/// </summary>
	public async Task<List<UpdateActionData>?> UpdateFormData(EntityBaseFormModel model, TaskStatus taskStatus, ProgressContext? pc, CancellationToken ct)
	{
		ArgumentNullException.ThrowIfNull(model);
		// Cancellation is checked before any database work starts.
		ct.ThrowIfCancellationRequested();

		try
		{
			return await DataActionExecutor.Run(async (dc, ct2) =>
				await DoUpdateFormDataAsync(dc, model, taskStatus, pc, ct2), ct);
		}
		catch (ServerUpdateSnapshotRejectedException)
		{
			// A rejected snapshot ends the submit quietly: there is no log entry and no message to
			// the user.
			return null;
		}
		catch (Exception exception) when (exception.IsHandledLocalUpdateFailure())
		{
			Logger.LogError(exception, "Failed to update form data -- Entity: {Entity}, Id: {Id}", model.BaseEntity.GetType().Name, model.Id);
			CrashHelper.TrackError(exception);

			var result = await _navigator.NavigateMessage(
				AppConstants.Strings.ErrorOccurredWhileTryingToCreateAnUpdate,
				ct: ct);

			// If the message could not be shown, nothing is awaited and the method returns at
			// once.
			if (result == null) return null;

			await result.Result;
			return null;
		}
	}

	/// <summary>
	/// Resets a form to its unsubmitted state. There is no null check and no exception handling
	/// here, so failures propagate. It returns false when the entity reports that it cannot be
	/// reset. The taskStatus argument does not reach the reset actions, because
	/// DoResetFormDataAsync derives its own status.
	/// </summary>
	public async Task<bool> ResetFormData(EntityBaseFormModel model, TaskStatus taskStatus, CancellationToken ct = default)
	{
		return await DataActionExecutor.Run(async (dc, ct2) =>
			await DoResetFormDataAsync(dc, model, taskStatus, ct2), ct);
	}

	private async Task<List<UpdateActionData>?> DoUpdateFormDataAsync(DataContext dc, EntityBaseFormModel model, TaskStatus taskStatus, ProgressContext? pc, CancellationToken ct)
	{
		// The task type decides the path. A task of any type other than the four below throws
		// NotImplementedException.
		var task = await model.BaseEntity.GetTaskAsync(dc, ct);

		return task switch
		{
			PMTask => await CreatePmTaskUpdateAsync(dc, model, taskStatus, pc, ct),
			DeviceTask => await CreateDeviceTaskUpdateAsync(dc, model, taskStatus, pc, ct),
			SRFormTask => await CreateCaseFormTaskUpdateAsync(dc, model, taskStatus, pc, ct),
			WTFormTask => await CreateWorkTicketFormTaskUpdateAsync(dc, model, taskStatus, pc, ct),
			_ => throw new NotImplementedException()
		};
	}

	private async Task<bool> DoResetFormDataAsync(DataContext dc, EntityBaseFormModel model, TaskStatus taskStatus, CancellationToken ct)
	{
		// The entity's cache is invalidated before the reset check and the task lookup that
		// follow.
		model.BaseEntity.InvalidateCache();

		if (!await model.BaseEntity.CanResetFormAsync(dc, ct)) return false;

		var task = await model.BaseEntity.GetTaskAsync(dc, ct);
		// The caller's status is replaced. A completed task keeps Completed unless its status is
		// UnableToPerform; every other task goes back to Open. Example: IsCompleted true with
		// status UnableToPerform gives Open; IsCompleted true with status Completed gives
		// Completed.
		taskStatus = task.IsCompleted && task.Status != TaskStatus.UnableToPerform ? TaskStatus.Completed : TaskStatus.Open;

		switch (task)
		{
			case PMTask:
				await ResetPmTaskAsync(dc, model, taskStatus, ct);
				return true;
			case DeviceTask:
				await ResetDeviceTaskAsync(dc, model, taskStatus, ct);
				return true;
			case SRFormTask:
				await ResetCaseFormTaskAsync(dc, model, taskStatus, ct);
				return true;
			case WTFormTask:
				await ResetWorkTicketFormTaskAsync(dc, model, taskStatus, ct);
				return true;
			default:
				throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Loads the PM task. A missing or already Completed task returns null, so a finished task is
	/// not submitted again. For PDF forms, device and case custom-field updates are created first,
	/// and each is added to the result only when one was produced. The form submit then runs under
	/// progress, and a Local Edit PmTask descriptor is appended last. Example: a PDF form that
	/// changes a device field but no case field gives [device update, PmTask edit].
	/// </summary>
	private async Task<List<UpdateActionData>?> CreatePmTaskUpdateAsync(DataContext dc, EntityBaseFormModel model, TaskStatus taskStatus, ProgressContext? pc, CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();

		var pmTask = await dc.Set<PMTask>().FirstOrDefaultAsync(it => it.Id == model.BaseEntity.EntityId, ct);
		if (pmTask == null || pmTask.Status == TaskStatus.Completed) return null;

		// A caller that supplies a progress context gets no dialog, and the model is submitted as
		// it is. Without one, canSkip is false, so a PM task always goes on to
		// ShowTaskUpdateAsync.
		if (pc == null) model = await ShowTaskUpdateIfNeededAsync(dc, model, taskStatus, false, ct);
		// A cancelled or dismissed dialog returns null before anything is saved.
		if (model == null) return null;

		var updatesActionData = new List<UpdateActionData>();
		// These options are shared by the device update, the case update and the progress display
		// of the form submit.
		var options = ViewPresenterOptionsProvider.GetOptions("TaskFormViewModel", null, DuplicateViewModelPolicy.Allow);

		if (model is EntityPdfFormModel pdfFormModel)
		{
			var deviceUpdateActionData = await CreateDeviceUpdateIfNeeded(dc, pdfFormModel, pc, options, ct);
			if (deviceUpdateActionData != null) updatesActionData.Add(deviceUpdateActionData);

			var caseUpdateActionData = await CreateCaseUpdateIfNeeded(dc, pdfFormModel, pc, options, ct);
			if (caseUpdateActionData != null) updatesActionData.Add(caseUpdateActionData);
		}

		var formTitle = await model.BaseEntity.GetFormTitleAsync(dc, ct);
		await CreateUpdate(pc, options, () => DoCreatePmTaskUpdateAsync(dc, model, taskStatus, ct), formTitle, ct);
		// This descriptor is appended once CreateUpdate returns, whether or not the inner submit
		// stopped early because its execution came back null.
		updatesActionData.Add(new UpdateActionData(model.BaseEntity.EntityId, UpdateActionType.Edit, UpdateActionObject.PmTask, UpdateActionKind.Local));

		return updatesActionData;
	}

	/// <summary>
	/// Submits the form and, as a second snapshot, the activities and resource usage collected in
	/// the dialog. Both lists are taken off the model before the form submit, so the form action
	/// receives a model whose lists are null. They are put back only for the follow-up
	/// CreatePmTaskUpdate action.
	/// </summary>
	private async Task DoCreatePmTaskUpdateAsync(DataContext dc, EntityBaseFormModel model, TaskStatus taskStatus, CancellationToken ct)
	{
		var hasActivities = model.HasActivities;
		var hasResourceUsage = model.HasResourceUsage;
		var activityUpdateModels = model.ActivityUpdateModels;
		var resourceUsageUpdateModels = model.ResourceUsageUpdateModels;

		if (hasActivities || hasResourceUsage)
		{
			model.ActivityUpdateModels = null;
			model.ResourceUsageUpdateModels = null;
		}

		// Computed once and added to every snapshot's own dependencies through the callbacks
		// below.
		var transitiveDependencies = await GetTransitiveDependenciesAsync(dc, model, ct);
		switch (model)
		{
			case EntityNativeFormModel nativeFormModel:
				var nativeExecution = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<SubmitPmTaskNativeFormServerAction, SubmitPmTaskNativeFormSnapshot>(dc, new SubmitPmTaskNativeFormLocalAction(HasUserSession, FileManager, userLocationService)
				{
					UserId = HasUserSession.UserSession.UserId,
					EntityId = nativeFormModel.BaseEntity.EntityId,
					Model = nativeFormModel,
					Status = taskStatus
				}, (snapshot, _, _) => Task.FromResult(snapshot.GetDependencies().Concat(transitiveDependencies)), ct: ct);
				// An early return here also skips putting the lists back and skips the follow-up
				// update at the end.
				if (nativeExecution is null) return;

				var pmActions = nativeExecution.Snapshot.Updates;
				// Only native-form submits create thumbnails, taken from the updates in the
				// snapshot. The PDF branch creates none.
				await CreateThumbnails(dc, pmActions, ct);
				break;
			case EntityPdfFormModel pdfFormModel:
				var pdfExecution = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<SubmitPmTaskPdfFormServerAction, SubmitPmTaskPdfFormSnapshot>(dc, new SubmitPmTaskPdfFormLocalAction(HasUserSession, FileManager, userLocationService)
				{
					UserId = HasUserSession.UserSession.UserId,
					EntityId = pdfFormModel.BaseEntity.EntityId,
					Model = pdfFormModel,
					Status = taskStatus
				}, (snapshot, _, _) => Task.FromResult(snapshot.GetDependencies().Concat(transitiveDependencies)), ct: ct);
				if (pdfExecution is null) return;

				break;
		}

		// The follow-up update runs only when the dialog supplied activities or resource usage.
		if (hasActivities || hasResourceUsage)
		{
			model.ActivityUpdateModels = activityUpdateModels;
			model.ResourceUsageUpdateModels = resourceUsageUpdateModels;

			await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<CreatePmTaskUpdateServerAction, CreatePmTaskUpdateSnapshot>(dc, new CreatePmTaskUpdateLocalAction(HasUserSession, FileManager, userLocationService)
			{
				UserId = HasUserSession.UserSession.UserId,
				EntityId = model.BaseEntity.EntityId,
				Model = model,
				Status = taskStatus
			}, (snapshot, _, _) => Task.FromResult(snapshot.GetDependencies().Concat(transitiveDependencies)), ct: ct);
		}
	}

	/// <summary>
	/// Loads the device task with its details. A missing or Completed task returns null. The dialog
	/// uses canSkip true, so it appears only for UnableToPerform or when the template asks for
	/// percent complete. After the submit, a Completed task with torque enabled gets torque values
	/// written. When there is no progress context and the device state is unchanged, an automatic
	/// asset transition is looked up and created.
	/// </summary>
	private async Task<List<UpdateActionData>?> CreateDeviceTaskUpdateAsync(DataContext dc, EntityBaseFormModel model, TaskStatus taskStatus, ProgressContext? pc, CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();

		var task = await dc.Set<DeviceTask>().GetDeviceTaskDetails().FirstOrDefaultAsync(it => it.Id == model.BaseEntity.EntityId, ct);
		if (task == null || task.Status == TaskStatus.Completed) return null;

		// Captured before the submit and compared after it. A different value means the submit
		// itself already moved the device to another state.
		var initialDeviceStateId = task.Device.StateId;

		if (pc == null) model = await ShowTaskUpdateIfNeededAsync(dc, model, taskStatus, true, ct);
		if (model == null) return null;

		var updatesActionData = new List<UpdateActionData>();
		var options = ViewPresenterOptionsProvider.GetOptions("TaskFormViewModel", null, DuplicateViewModelPolicy.Allow);

		if (model is EntityPdfFormModel pdfFormModel)
		{
			var deviceUpdateActionData = await CreateDeviceUpdateIfNeeded(dc, pdfFormModel, pc, options, ct);
			if (deviceUpdateActionData != null) updatesActionData.Add(deviceUpdateActionData);

			var caseUpdateActionData = await CreateCaseUpdateIfNeeded(dc, pdfFormModel, pc, options, ct);
			if (caseUpdateActionData != null) updatesActionData.Add(caseUpdateActionData);
		}

		var formTitle = await model.BaseEntity.GetFormTitleAsync(dc, ct);
		await CreateUpdate(pc, options, () => DoCreateDeviceTaskUpdateAsync(dc, model, taskStatus, ct), formTitle, ct);
		updatesActionData.Add(new UpdateActionData(model.BaseEntity.EntityId, UpdateActionType.Edit, UpdateActionObject.DeviceTask, UpdateActionKind.Local));

		// The torque write needs all three conditions: a Completed status, torque enabled for the
		// template description, and a device on the task.
		if (taskStatus == TaskStatus.Completed
			&& HasUserSession.IsBteTorqueEnabled(task.TaskTemplate?.Description)
			&& task.DeviceId is { } completedDeviceId)
		{
			// When a progress context is already held, write inline; otherwise show progress here.
			// A torque failure is only logged and does not fail the task submit.
			try
			{
				if (pc != null)
				{
					await _bteTorqueCustomFieldWriter.WriteAsync(task.Id, completedDeviceId, pc, ct);
				}
				else
				{
					// This progress display lives only for the torque write and is disposed when
					// the block ends.
					await using var torquePc = await navigator.DisplayProgressAsync(ct: ct);
					torquePc.Report(AppResources.SavingDeviceUpdate);
					await _bteTorqueCustomFieldWriter.WriteAsync(task.Id, completedDeviceId, torquePc, ct);
				}
			}
			catch (Exception exception)
			{
				Logger.LogWarning(exception,
					"BTE torque write after form task completion failed for task {TaskId}", task.Id);
			}
		}

		// Callers that supply a progress context get no automatic asset transition lookup.
		if (pc != null) return updatesActionData;
		if (task.Device.StateId != initialDeviceStateId)
		{
			Logger.LogInformation(
				"Skipping asset auto-transition lookup for device {DeviceId} because task completion changed its state from {InitialStateId} to {CurrentStateId}",
				task.Device.Id,
				initialDeviceStateId,
				task.Device.StateId);

			return updatesActionData;
		}

		// The action is given the loaded task and requires an asset. A returned transition is
		// applied through the device action manager, using the same presenter options.
		var action = new GetDeviceAutomaticTransitionAction(FileManager, HasUserSession)
		{
			DeviceId = task.Device.Id,
			DeviceTaskId = task.Id,
			RequiresAsset = true,
			DeviceTask = task,
			UserId = HasUserSession.UserSession.UserId
		};

		var assetStateTransition = await action.Execute(dc, ct);
		if (assetStateTransition == null) return updatesActionData;

		await _deviceActionManager.CreateDeviceAssetTransition(task.Device.Id, assetStateTransition.Id, options, ct);

		return updatesActionData;
	}

	/// <summary>
	/// Same shape as the PM submit, but with no separate activity or resource-usage snapshot. The
	/// native branch returns before the thumbnails when its execution is null; the PDF branch
	/// ignores the execution result.
	/// </summary>
	private async Task DoCreateDeviceTaskUpdateAsync(DataContext dc, EntityBaseFormModel model, TaskStatus taskStatus, CancellationToken ct)
	{
		var transitiveDependencies = await GetTransitiveDependenciesAsync(dc, model, ct);
		switch (model)
		{
			case EntityNativeFormModel nativeFormModel:
				var deviceNativeExecution = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<SubmitDeviceTaskNativeFormServerAction, SubmitDeviceTaskNativeFormSnapshot>(dc, new SubmitDeviceTaskNativeFormLocalAction(HasUserSession, FileManager, userLocationService)
				{
					UserId = HasUserSession.UserSession.UserId,
					EntityId = nativeFormModel.BaseEntity.EntityId,
					Model = nativeFormModel,
					Status = taskStatus
				}, (snapshot, _, _) => Task.FromResult(snapshot.GetDependencies().Concat(transitiveDependencies)), ct: ct);
				if (deviceNativeExecution is null) return;

				var deviceActions = deviceNativeExecution.Snapshot.Updates;
				await CreateThumbnails(dc, deviceActions, ct);
				break;
			case EntityPdfFormModel pdfFormModel:
				await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<SubmitDeviceTaskPdfFormServerAction, SubmitDeviceTaskPdfFormSnapshot>(dc, new SubmitDeviceTaskPdfFormLocalAction(HasUserSession, FileManager, userLocationService)
				{
					UserId = HasUserSession.UserSession.UserId,
					EntityId = pdfFormModel.BaseEntity.EntityId,
					Model = pdfFormModel,
					Status = taskStatus
				}, (snapshot, _, _) => Task.FromResult(snapshot.GetDependencies().Concat(transitiveDependencies)), ct: ct);

				break;
		}
	}

	/// <summary>
	/// Case form tasks never show the task-update dialog and create no device update. Only a PDF
	/// form can add a case custom-field update, which is listed before the CaseFormTask edit
	/// descriptor.
	/// </summary>
	private async Task<List<UpdateActionData>?> CreateCaseFormTaskUpdateAsync(DataContext dc, EntityBaseFormModel model, TaskStatus taskStatus, ProgressContext? pc, CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();

		var caseFormTask = await dc.Set<SRFormTask>().FirstOrDefaultAsync(it => it.Id == model.BaseEntity.EntityId, ct);
		if (caseFormTask == null || caseFormTask.Status == TaskStatus.Completed) return null;

		var updatesActionData = new List<UpdateActionData>();
		// These are plain options carrying only the tag, unlike the provider options used for PM
		// and device tasks.
		var options = new ViewPresenterOptions { Tag = "TaskFormViewModel" };

		if (model is EntityPdfFormModel pdfFormModel)
		{
			var caseUpdateActionData = await CreateCaseUpdateIfNeeded(dc, pdfFormModel, pc, options, ct);
			if (caseUpdateActionData != null) updatesActionData.Add(caseUpdateActionData);
		}

		var formTitle = await model.BaseEntity.GetFormTitleAsync(dc, ct);
		await CreateUpdate(pc, options, () => DoCreateCaseFormTaskUpdateAsync(dc, model, taskStatus, ct), formTitle, ct);
		updatesActionData.Add(new UpdateActionData(model.BaseEntity.EntityId, UpdateActionType.Edit, UpdateActionObject.CaseFormTask, UpdateActionKind.Local));

		return updatesActionData;
	}

	/// <summary>
	/// The local actions on this path are built without the user location service.
	/// </summary>
	private async Task DoCreateCaseFormTaskUpdateAsync(DataContext dc, EntityBaseFormModel model, TaskStatus taskStatus, CancellationToken ct)
	{
		var transitiveDependencies = await GetTransitiveDependenciesAsync(dc, model, ct);
		switch (model)
		{
			case EntityNativeFormModel nativeFormModel:
				var srNativeExecution = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<SubmitCaseFormTaskNativeFormServerAction, SubmitCaseFormTaskNativeFormSnapshot>(dc, new SubmitCaseFormTaskNativeFormLocalAction(HasUserSession, FileManager)
				{
					UserId = HasUserSession.UserSession.UserId,
					EntityId = nativeFormModel.BaseEntity.EntityId,
					Model = nativeFormModel,
					Status = taskStatus
				}, (snapshot, _, _) => Task.FromResult(snapshot.GetDependencies().Concat(transitiveDependencies)), ct: ct);
				if (srNativeExecution is null) return;

				var srActions = srNativeExecution.Snapshot.Updates;
				await CreateThumbnails(dc, srActions, ct);
				break;
			case EntityPdfFormModel pdfFormModel:
				await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<SubmitCaseFormTaskPdfFormServerAction, SubmitCaseFormTaskPdfFormSnapshot>(dc, new SubmitCaseFormTaskPdfFormLocalAction(HasUserSession, FileManager)
				{
					UserId = HasUserSession.UserSession.UserId,
					EntityId = pdfFormModel.BaseEntity.EntityId,
					Model = pdfFormModel,
					Status = taskStatus
				}, (snapshot, _, _) => Task.FromResult(snapshot.GetDependencies().Concat(transitiveDependencies)), ct: ct);

				break;
		}
	}

	/// <summary>
	/// Mirrors the case form task path: there is no dialog, and for PDF forms there is only a case
	/// custom-field update, before the WorkTicketFormTask edit descriptor.
	/// </summary>
	private async Task<List<UpdateActionData>?> CreateWorkTicketFormTaskUpdateAsync(DataContext dc, EntityBaseFormModel model, TaskStatus taskStatus, ProgressContext? pc, CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();

		var wtFormTask = await dc.Set<WTFormTask>().FirstOrDefaultAsync(it => it.Id == model.BaseEntity.EntityId, ct);
		if (wtFormTask == null || wtFormTask.Status == TaskStatus.Completed) return null;

		var updatesActionData = new List<UpdateActionData>();
		var options = new ViewPresenterOptions { Tag = "TaskFormViewModel" };

		if (model is EntityPdfFormModel pdfFormModel)
		{
			var caseUpdateActionData = await CreateCaseUpdateIfNeeded(dc, pdfFormModel, pc, options, ct);
			if (caseUpdateActionData != null) updatesActionData.Add(caseUpdateActionData);
		}

		var formTitle = await model.BaseEntity.GetFormTitleAsync(dc, ct);
		await CreateUpdate(pc, options, () => DoCreateWorkTicketFormTaskUpdateAsync(dc, model, taskStatus, ct), formTitle, ct);
		updatesActionData.Add(new UpdateActionData(model.BaseEntity.EntityId, UpdateActionType.Edit, UpdateActionObject.WorkTicketFormTask, UpdateActionKind.Local));

		return updatesActionData;
	}

	/// <summary>
	/// Same structure as the case form submit, using the work ticket action and snapshot types. The
	/// WT dependency is added by GetTransitiveDependenciesAsync when WtId is set.
	/// </summary>
	private async Task DoCreateWorkTicketFormTaskUpdateAsync(DataContext dc, EntityBaseFormModel model, TaskStatus taskStatus, CancellationToken ct)
	{
		var transitiveDependencies = await GetTransitiveDependenciesAsync(dc, model, ct);
		switch (model)
		{
			case EntityNativeFormModel nativeFormModel:
				var wtNativeExecution = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<SubmitWorkTicketFormTaskNativeFormServerAction, SubmitWorkTicketFormTaskNativeFormSnapshot>(dc, new SubmitWorkTicketFormTaskNativeFormLocalAction(HasUserSession, FileManager)
				{
					UserId = HasUserSession.UserSession.UserId,
					EntityId = nativeFormModel.BaseEntity.EntityId,
					Model = nativeFormModel,
					Status = taskStatus
				}, (snapshot, _, _) => Task.FromResult(snapshot.GetDependencies().Concat(transitiveDependencies)), ct: ct);
				if (wtNativeExecution is null) return;

				var wtActions = wtNativeExecution.Snapshot.Updates;
				await CreateThumbnails(dc, wtActions, ct);
				break;
			case EntityPdfFormModel pdfFormModel:
				await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<SubmitWorkTicketFormTaskPdfFormServerAction, SubmitWorkTicketFormTaskPdfFormSnapshot>(dc, new SubmitWorkTicketFormTaskPdfFormLocalAction(HasUserSession, FileManager)
				{
					UserId = HasUserSession.UserSession.UserId,
					EntityId = pdfFormModel.BaseEntity.EntityId,
					Model = pdfFormModel,
					Status = taskStatus
				}, (snapshot, _, _) => Task.FromResult(snapshot.GetDependencies().Concat(transitiveDependencies)), ct: ct);

				break;
		}
	}

	/// <summary>
	/// Runs the submit delegate while reporting the saving-form text followed by the form title. It
	/// reuses the caller's progress context when one is given. Otherwise it opens one with the
	/// given options, and await using disposes it after the delegate finishes or throws.
	/// </summary>
	private async Task CreateUpdate(ProgressContext? progressContext, IViewPresenterOptions options, Func<Task> updateAction, string formName, CancellationToken ct)
	{
		if (progressContext != null)
		{
			progressContext.Report(AppResources.SavingForm + " " + formName);
			await updateAction();
		}
		else
		{
			await using var pc = await navigator.DisplayProgressAsync(options, ct);
			pc.Report(AppResources.SavingForm + " " + formName);
			await updateAction();
		}
	}

	/// <summary>
	/// Each reset opens its own progress display and keeps it until the method ends. Its
	/// dependencies are built inside the callback, using the context and token the processor passes
	/// in. An event with a single Local Edit descriptor is posted only when the execution is not
	/// null.
	/// </summary>
	private async Task ResetPmTaskAsync(DataContext dc, EntityBaseFormModel model, TaskStatus taskStatus, CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();

		var formName = await model.BaseEntity.GetFormTitleAsync(dc, ct);
		await using var pc = await navigator.DisplayProgressAsync(ct: ct);

		pc.Report(AppResources.ResettingForm + " " + formName);

		var execution = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<ResetPmTaskServerAction, ResetPmTaskSnapshot>(dc, new ResetPmTaskLocalAction(HasUserSession, FileManager, userLocationService)
		{
			UserId = HasUserSession.UserSession.UserId,
			EntityId = model.BaseEntity.EntityId,
			Model = model,
			Status = taskStatus
		}, async (snapshot, dc2, ct2) =>
		{
			var dependencies = snapshot.GetDependencies();
			var transitiveDependencies = await GetTransitiveDependenciesAsync(dc2, model, ct2);
			return dependencies.Concat(transitiveDependencies);
		}, ct: ct);
		if (execution is null) return;

		await EventBus.Post(new UpdatesCreatedEvent(new UpdateActionData(
			model.BaseEntity.EntityId,
			UpdateActionType.Edit,
			UpdateActionObject.PmTask,
			UpdateActionKind.Local).AsCollection()));
	}

	/// <summary>
	/// Like the other resets, but after a successful reset it reloads the device task with its
	/// details. It then clears the torque fields when torque is enabled for the template
	/// description and the task has a device, and it posts the event last.
	/// </summary>
	private async Task ResetDeviceTaskAsync(DataContext dc, EntityBaseFormModel model, TaskStatus taskStatus, CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();

		var formName = await model.BaseEntity.GetFormTitleAsync(dc, ct);
		await using var pc = await navigator.DisplayProgressAsync(ct: ct);

		pc.Report(AppResources.ResettingForm + " " + formName);

		var execution = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<ResetDeviceTaskServerAction, ResetDeviceTaskSnapshot>(dc, new ResetDeviceTaskLocalAction(HasUserSession, FileManager, userLocationService)
		{
			UserId = HasUserSession.UserSession.UserId,
			EntityId = model.BaseEntity.EntityId,
			Model = model,
			Status = taskStatus
		}, async (snapshot, dc2, ct2) =>
		{
			var dependencies = snapshot.GetDependencies();
			var transitiveDependencies = await GetTransitiveDependenciesAsync(dc2, model, ct2);
			return dependencies.Concat(transitiveDependencies);
		}, ct: ct);
		if (execution is null) return;

		// Clearing the torque fields is non-fatal: a failure is only logged.
		var task = await dc.Set<DeviceTask>().GetDeviceTaskDetails()
			.FirstOrDefaultAsync(it => it.Id == model.BaseEntity.EntityId, ct);
		if (task is not null
			&& TorqueManagementConfiguration.IsBteTorqueEnabled(task.TaskTemplate?.Description)
			&& task.DeviceId is { } resetDeviceId)
		{
			try
			{
				// Uses the reset's progress display. A failure here is logged as a warning, and
				// the event below is still posted.
				await _bteTorqueCustomFieldWriter.ClearTorqueFieldsAsync(task.Id, resetDeviceId, pc, ct);
			}
			catch (Exception exception)
			{
				Logger.LogWarning(exception,
					"BTE torque clear after form task reset failed for task {TaskId}", task.Id);
			}
		}

		await EventBus.Post(new UpdatesCreatedEvent(new UpdateActionData(
			model.BaseEntity.EntityId,
			UpdateActionType.Edit,
			UpdateActionObject.DeviceTask,
			UpdateActionKind.Local).AsCollection()));
	}

	/// <summary>
	/// Reset for case form tasks. The local action takes no location service.
	/// </summary>
	private async Task ResetCaseFormTaskAsync(DataContext dc, EntityBaseFormModel model, TaskStatus taskStatus, CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();

		var formName = await model.BaseEntity.GetFormTitleAsync(dc, ct);
		await using var pc = await navigator.DisplayProgressAsync(ct: ct);

		pc.Report(AppResources.ResettingForm + " " + formName);

		var execution = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<ResetCaseFormTaskServerAction, ResetCaseFormTaskSnapshot>(dc, new ResetCaseFormTaskLocalAction(HasUserSession, FileManager)
		{
			UserId = HasUserSession.UserSession.UserId,
			EntityId = model.BaseEntity.EntityId,
			Model = model,
			Status = taskStatus
		}, async (snapshot, dc2, ct2) =>
		{
			var dependencies = snapshot.GetDependencies();
			var transitiveDependencies = await GetTransitiveDependenciesAsync(dc2, model, ct2);
			return dependencies.Concat(transitiveDependencies);
		}, ct: ct);
		if (execution is null) return;

		await EventBus.Post(new UpdatesCreatedEvent(new UpdateActionData(
			model.BaseEntity.EntityId,
			UpdateActionType.Edit,
			UpdateActionObject.CaseFormTask,
			UpdateActionKind.Local).AsCollection()));
	}

	/// <summary>
	/// Reset for work ticket form tasks, with the same structure as the case form reset.
	/// </summary>
	private async Task ResetWorkTicketFormTaskAsync(DataContext dc, EntityBaseFormModel model, TaskStatus taskStatus, CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();

		var formName = await model.BaseEntity.GetFormTitleAsync(dc, ct);
		await using var pc = await navigator.DisplayProgressAsync(ct: ct);

		pc.Report(AppResources.ResettingForm + " " + formName);

		var execution = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<ResetWorkTicketFormTaskServerAction, ResetWorkTicketFormTaskSnapshot>(dc, new ResetWorkTicketFormTaskLocalAction(HasUserSession, FileManager)
		{
			UserId = HasUserSession.UserSession.UserId,
			EntityId = model.BaseEntity.EntityId,
			Model = model,
			Status = taskStatus
		}, async (snapshot, dc2, ct2) =>
		{
			var dependencies = snapshot.GetDependencies();
			var transitiveDependencies = await GetTransitiveDependenciesAsync(dc2, model, ct2);
			return dependencies.Concat(transitiveDependencies);
		}, ct: ct);
		if (execution is null) return;

		await EventBus.Post(new UpdatesCreatedEvent(new UpdateActionData(
			model.BaseEntity.EntityId,
			UpdateActionType.Edit,
			UpdateActionObject.WorkTicketFormTask,
			UpdateActionKind.Local).AsCollection()));
	}

	/// <summary>
	/// Decides whether the task-update dialog is needed. A status reason is shown only for
	/// UnableToPerform. For device tasks submitted as Completed or Open, progress is required when
	/// the template allows percent complete, and the current progress is prefilled. With canSkip
	/// set and neither needed, the model comes back unchanged. Example: a device task submitted
	/// Completed whose template allows percent complete shows the dialog with progress required.
	/// </summary>
	private async Task<EntityBaseFormModel?> ShowTaskUpdateIfNeededAsync(DataContext dc, EntityBaseFormModel model, TaskStatus taskStatus, bool canSkip, CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();

		var instanceSetting = await GetInstanceSettingAsync(dc, ct);

		var isStatusReasonVisible = taskStatus == TaskStatus.UnableToPerform;
		var isProgressRequired = false;
		int? progress = null;

		var task = await model.BaseEntity.GetTaskAsync(dc, ct);
		if (task is DeviceTask deviceTask)
		{
			if (taskStatus is TaskStatus.Completed or TaskStatus.Open)
			{
				isProgressRequired = deviceTask.TaskTemplate?.AllowPercentComplete == true;
				progress = deviceTask.Progress;
			}
		}

		if (canSkip && !isStatusReasonVisible && !isProgressRequired) return model;

		// Reasons are loaded only when they will be shown; otherwise an empty list is passed.
		var statusReasons = isStatusReasonVisible
			? await GetUtpTaskStatusReasonsAsync(dc, ct)
			: [];

		// A missing instance setting counts as not requiring a status reason.
		return await ShowTaskUpdateAsync(dc, model, statusReasons, isStatusReasonVisible, instanceSetting?.RequireTaskStatusReason ?? false,
			isProgressRequired, progress, ct);
	}

	/// <summary>
	/// Builds the dialog model and, when anything needs asking, navigates to it. On confirm it
	/// copies comments, reason, progress, effective time, activities and resource usage onto the
	/// form model and returns the same instance. A null navigation or a null result returns null,
	/// which means cancel.
	/// </summary>
	private async Task<EntityBaseFormModel?> ShowTaskUpdateAsync(DataContext dc, EntityBaseFormModel model, IList<TaskStatusReason> statusReasons,
		bool isStatusReasonVisible, bool isStatusReasonRequired, bool isProgressRequired, int? progress, CancellationToken ct)
	{
		var caseEntity = await model.BaseEntity.GetCaseAsync(dc, ct);
		// A missing case is only logged. Every time-and-material permission then stays false.
		if (caseEntity == null)
		{
			Logger.LogWarning("Case not found for entity {Entity} with Id {Id}", model.BaseEntity.GetType().Name, model.BaseEntity.EntityId);
		}

		TimeAndMaterialPermissions? caseTimeAndMaterialPermissions = null;

		if (_activityActionDataProvider != null && caseEntity != null)
		{
			var action = new GetTimeAndMaterialPermissionsAction(_activityActionDataProvider)
			{
				UserId = HasUserSession.UserSession.UserId,
				CaseId = caseEntity.Id
			};

			caseTimeAndMaterialPermissions = await action.Execute(dc, ct);
		}

		var canCreateBillableActivity = caseTimeAndMaterialPermissions?.CanCreateBillableActivity ?? false;

		// Material usage needs both tracking and update permission. The ?? false short-circuits
		// the &&, so the second operand is read only when permissions exist.
		var canCreateMaterialUsage = (caseTimeAndMaterialPermissions?.TracksMaterialUsage ?? false) &&
									 caseTimeAndMaterialPermissions.CanUpdateMaterialUsage;

		var canCreateMiscUsage = (caseTimeAndMaterialPermissions?.TracksMiscellaneousExpenses ?? false) &&
								 caseTimeAndMaterialPermissions.CanUpdateMiscellaneousExpenses;

		// Comments are required when a reason is visible but none are configured. A reason is
		// required when any reasons exist or the instance setting demands one. The model is
		// disposed when the method returns, after its values have been copied.
		using var taskUpdateModel = new TaskUpdateModel
		{
			IsCommentsRequired = isStatusReasonVisible && !statusReasons.Any(),
			StatusReasons = statusReasons,
			IsStatusReasonVisible = isStatusReasonVisible,
			IsStatusReasonRequired = statusReasons.Any() || isStatusReasonRequired,
			IsProgressRequired = isProgressRequired,
			Progress = progress,
			IsBackdatingEnabled = HasUserSession.IsBackdatingEnabled(),
			CanCreateBillableLabor = canCreateBillableActivity,
			CanCreateMaterialUsage = canCreateMaterialUsage,
			CanCreateMiscellaneousUsage = canCreateMiscUsage,
			ContractId = (await model.BaseEntity.GetCaseAsync(dc, ct))?.ContractId
		};

		var task = await model.BaseEntity.GetTaskAsync(dc, ct);
		// Uses the device already loaded on a device task, and otherwise asks the form entity for
		// its device.
		var device = task is DeviceTask { Device: not null } deviceTask ? deviceTask.Device : await model.BaseEntity.GetDeviceAsync(dc, ct);

		taskUpdateModel.TaskModel = new EntityTaskListModel.Model((ImmsTask)task!, device, true);
		taskUpdateModel.Title = await model.BaseEntity.GetFormNameAsync(dc, ct);
		taskUpdateModel.EffectiveTime = HasUserSession.GetLastUsedEffectiveTime();
		taskUpdateModel.CanCreateActivity = caseTimeAndMaterialPermissions?.CanCreateActivity ?? false;

		// A PM task skips the dialog when nothing would be asked: no activity permission, no
		// backdating, no progress, and no required reason or comments.
		if (task is PMTask && taskUpdateModel is { CanCreateActivity: false, IsBackdatingEnabled: false, IsProgressRequired: false, IsStatusReasonRequired: false, IsCommentsRequired: false }) return model;

		var result = await _navigator.Navigate<TaskUpdateViewModel, TaskUpdateViewModel.Parameter>(new TaskUpdateViewModel.Parameter
		{
			TaskUpdateModel = taskUpdateModel,
			BackStack = _navigator.GetBackStack(false, () => ImmutableStack<ViewModelBackStackEntry>.Empty)
		}, ViewPresenterOptionsProvider.GetOptions("TaskFormViewModel", null, DuplicateViewModelPolicy.Allow), ct);

		if (result == null) return null;

		var updateModel = await result.Result;
		if (updateModel == null) return null;

		model.UpdateComments = updateModel.Comments;
		model.StatusReason = updateModel.StatusReason;
		model.Progress = updateModel.Progress;
		model.EffectiveTime = updateModel.EffectiveTime;
		model.ActivityUpdateModels = updateModel.ActivityUpdateModels;
		model.ResourceUsageUpdateModels = updateModel.ResourceUsageUpdateModels;

		return model;
	}

	/// <summary>
	/// Dependencies that are not aggregate children but must still move with the form-save snapshot.
	/// </summary>
	private static async Task<ICollection<IServerUpdateDependency>> GetTransitiveDependenciesAsync(
		DbContext dc,
		EntityBaseFormModel model,
		CancellationToken ct)
	{
		// Each dependency is added only when its entity is found, so an entity with no case,
		// device or work ticket yields an empty list. Ids are formatted with the invariant culture
		// so the reference text does not change with device locale. Example: case id 42 adds Name
		// = full name of SR, Reference = "42".
		var dependencies = new List<IServerUpdateDependency>();

		var caseEntity = await model.BaseEntity.GetCaseAsync(dc, ct);
		if (caseEntity != null)
		{
			dependencies.Add(new ServerUpdateDependency
			{
				Type = ServerUpdateDependencyType.Transitive,
				Name = typeof(SR).GetFullName(),
				Reference = caseEntity.Id.ToString(CultureInfo.InvariantCulture)
			});
		}

		var device = await model.BaseEntity.GetDeviceAsync(dc, ct);
		if (device != null)
		{
			dependencies.Add(new ServerUpdateDependency
			{
				Type = ServerUpdateDependencyType.Transitive,
				Name = typeof(Device).GetFullName(),
				Reference = device.Id.ToString(CultureInfo.InvariantCulture)
			});
		}

		var task = await model.BaseEntity.GetTaskAsync(dc, ct);
		// Only work ticket form tasks with a WtId add a WT dependency.
		if (task is WTFormTask { WtId: not null } formTask)
		{
			dependencies.Add(new ServerUpdateDependency
			{
				Type = ServerUpdateDependencyType.Transitive,
				Name = typeof(WT).GetFullName(),
				Reference = formTask.WtId.Value.ToString(CultureInfo.InvariantCulture)
			});
		}

		return dependencies;
	}

	private static Task<InstanceSetting?> GetInstanceSettingAsync(DbContext dc, CancellationToken ct)
	{
		return InstanceSettingQueries.GetInstanceSettingAsync(dc, ct);
	}

	/// <summary>
	/// Returns only the reasons for UnableToPerform, ordered by name, and these are the list handed
	/// to the dialog.
	/// </summary>
	private static Task<List<TaskStatusReason>> GetUtpTaskStatusReasonsAsync(DbContext dc, CancellationToken ct)
	{
		return dc.Set<TaskStatusReason>()
			.Where(it => it.Status == TaskStatus.UnableToPerform)
			.OrderBy(it => it.Name)
			.ToListAsync(ct);
	}

	/// <summary>
	/// Parses text according to the attribute datatype and stores the result. Choice, Boolean,
	/// File, Signature and a missing datatype are never written. Long, Double, Counter and dates
	/// use TryParse with the current culture, and a failed parse returns false without touching the
	/// field. An unlisted datatype value throws. Example: a Double attribute with "3.5" under a
	/// culture whose decimal separator is '.' stores 3.5; "abc" returns false.
	/// </summary>
	private static bool AddToCustomField(CustomField customField, string value)
	{
		var parsedValue = customField.TypeAttributeModel.Attribute?.Datatype switch
		{
			EavDatatype.Choice => null,
			EavDatatype.Boolean => null,
			EavDatatype.Long => long.TryParse(value, out var longResult) ? (object)longResult : null,
			EavDatatype.Datetime => DateTime.TryParse(value, out var dateTimeResult) ? (object)dateTimeResult : null,
			EavDatatype.Date => DateTime.TryParse(value, out var dateResult) ? (object)dateResult : null,
			EavDatatype.Double => double.TryParse(value, out var doubleResult) ? (object)doubleResult : null,
			EavDatatype.String => (object)value,
			EavDatatype.File => null,
			EavDatatype.Phone => (object)value,
			EavDatatype.Url => (object)value,
			EavDatatype.Email => (object)value,
			EavDatatype.Signature => null,
			EavDatatype.Counter => double.TryParse(value, out var counterResult) ? (object)counterResult : null,
			null => null,
			_ => throw new ArgumentOutOfRangeException()
		};

		if (parsedValue == null) return false;

		// Only the first existing value is overwritten, and any further values stay as they are.
		// With no values yet, a new one is added with a fresh Uuid.
		var customFieldValue = customField.Values.FirstOrDefault();
		if (customFieldValue != null)
		{
			customFieldValue.Value = parsedValue;
		}
		else
		{
			customField.Values.Add(new CustomFieldValue
			{
				Attribute = customField.TypeAttributeModel.Attribute!,
				Uuid = Guid.NewGuid().ToString(),
				Value = parsedValue
			});
		}

		return true;
	}

	/// <summary>
	/// Applies the exported PDF and the exported field values to the device custom-field model. It
	/// then creates a device update carrying that model, the session's backdating flag and last
	/// used effective time, and the exported-fields comment. It returns null when nothing changed,
	/// the entity has no device, there is no user, or CanUpdateDevice fails for the device's active
	/// contract ids.
	/// </summary>
	private async Task<UpdateActionData?> CreateDeviceUpdateIfNeeded(DbContext dc, EntityPdfFormModel model, ProgressContext? pc, IViewPresenterOptions options, CancellationToken ct)
	{
		var pdfCustomFieldSet = AddPdfToDeviceCustomFields(model);
		// Both helpers are called unconditionally before the check, so the PDF and the field
		// values are both applied. Combining them with || would skip the second whenever the first
		// succeeded.
		var formFieldsCustomFieldSet = AddFormFieldsToDeviceCustomFields(model);

		if (!pdfCustomFieldSet && !formFieldsCustomFieldSet) return null;

		var device = await ((IBaseFormEntity)model.Entity).GetDeviceAsync(dc, ct);
		if (device == null) return null;

		var user = await UserQueries.GetUserAsync(dc, HasUserSession, ct);
		if (user == null || !user.CanUpdateDevice(device.GetActiveContractIds())) return null;

		return await _deviceActionManager.CreateDeviceUpdate(new DeviceUpdateModel
			{
				DeviceId = device.Id,
				CustomFieldsModel = model.FormSaveData.DeviceCustomFieldsModel,
				IsBackdatingEnabled = HasUserSession.IsBackdatingEnabled(),
				EffectiveTime = HasUserSession.GetLastUsedEffectiveTime(),
				Comment = FormFieldsExportedComment
			}, pc, options, ct);
	}

	/// <summary>
	/// Attaches the exported PDF as a new file value on the device custom field named by the PDF
	/// save data. Any default value is removed from the collection outright. The file name is the
	/// attribute name, " - ", then the entity name. Single-instance attributes mark every old value
	/// deleted. For multi-instance attributes, Append marks none, Save marks all, and Replace marks
	/// only values with the same file name. Example: multi-instance "Inspection" on "Pump 3" with
	/// Replace replaces only "Inspection - Pump 3.pdf".
	/// </summary>
	private static bool AddPdfToDeviceCustomFields(EntityPdfFormModel model)
	{
		if (model.FormSaveData?.DeviceCustomFieldsModel == null
			|| model.FormSaveData?.PdfFormSaveData == null
			|| model.ExportedPdfFileMetaData is null) return false;

		var dynamicCustomField = model.FormSaveData.DeviceCustomFieldsModel.GroupTypeMap.SelectMany(x => x.Value)
			.FirstOrDefault(it => it.TypeAttributeModel.Attribute.Name == model.FormSaveData.PdfFormSaveData.AttributeName);

		if (dynamicCustomField == null) return false;

		var defaultCustomFieldValue = dynamicCustomField.Values.FirstOrDefault(it => it.IsDefault);
		if (defaultCustomFieldValue != null)
		{
			dynamicCustomField.Values.Remove(defaultCustomFieldValue);
		}

		var fileName = $"{dynamicCustomField.TypeAttributeModel.Attribute?.Name ?? AppResources.NotAvailable} - {model.FormSaveData.DeviceCustomFieldsModel.EntityDetails.Name}.pdf";
		var oldCustomFieldValues = new List<CustomFieldValue>();
		if (dynamicCustomField.TypeAttributeModel.Attribute?.MultiInstance ?? false)
		{
			switch (model.FormSaveData.PdfFormSaveData.FormSaveType)
			{
				case CustomFieldFormSaveType.Append:
					break;
				case CustomFieldFormSaveType.Save:
					oldCustomFieldValues = dynamicCustomField.Values.ToList();
					break;
				case CustomFieldFormSaveType.Replace:
					oldCustomFieldValues = dynamicCustomField.Values.Where(it => it.FileName == fileName).ToList();
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
		else
		{
			oldCustomFieldValues = dynamicCustomField.Values.ToList();
		}

		foreach (var customFieldValue in oldCustomFieldValues)
		{
			// Deleted values keep their file in OldFileData and drop FileData, so they stay in the
			// collection marked deleted rather than being removed.
			customFieldValue.IsDeleted = true;
			customFieldValue.OldFileData = customFieldValue.FileData;
			customFieldValue.FileData = null;
		}

		dynamicCustomField.Values.Add(new CustomFieldValue
		{
			Attribute = dynamicCustomField.TypeAttributeModel.Attribute!,
			Uuid = Guid.NewGuid().ToString(),
			FileData = model.ExportedPdfFileMetaData,
			FileName = fileName
		});

		return true;
	}

	/// <summary>
	/// Same rules as the case version, applied to the device custom-field model. Fields are written
	/// only when a save configuration of entity type Device names them. It returns true when at
	/// least one value was stored.
	/// </summary>
	private static bool AddFormFieldsToDeviceCustomFields(EntityPdfFormModel model)
	{
		if (model.FormSaveData?.DeviceCustomFieldsModel == null
			|| model.ExportedFormFields == null
			|| !model.ExportedFormFields.Any()) return false;

		var customFields = model.FormSaveData.DeviceCustomFieldsModel.GroupTypeMap.SelectMany(x => x.Value).ToList();
		if (!customFields.Any()) return false;

		var updated = false;

		foreach (var (formFieldName, fieldValue) in model.ExportedFormFields)
		{
			var customField = customFields.FirstOrDefault(it => it.TypeAttributeModel.Attribute.Name == formFieldName);
			if (customField is null) continue;

			if (customField.TypeAttributeModel.Attribute.UpdatePermissionId is not null && !customField.TypeAttributeModel.CanUpdate) continue;
			if (model.FormSaveData.FieldSaveConfigurations.FirstOrDefault(it => it.EntityType == CustomFieldEntityType.Device && it.CustomFieldName == formFieldName) is null) continue;

			updated |= AddToCustomField(customField, fieldValue);
		}

		return updated;
	}
}
