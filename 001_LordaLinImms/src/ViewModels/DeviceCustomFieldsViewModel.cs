/*
 * Lets the user edit a device's custom fields, optionally as part of a device transition, and
 * hands the edited model back to the caller through the Result task. SetParameter stores the
 * device and transition ids, and Initialize then uses them to load the user, the device, edit
 * permission, the custom fields, the backdating effective time and any transition dependency
 * message into Model. Saving sanitizes and validates the model, then asks for confirmation when
 * bound attributes differ from the asset's values. It completes Result with the model or null and
 * closes the view, recording each save step as diagnostic activity.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using DynamicData;
using Microsoft.EntityFrameworkCore;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Presents an editable collection of device details
/// </summary>
[SuppressMessage("Reliability", "CA2007:Consider calling ConfigureAwait on the awaited task", Justification = "<Pending>", Scope = "module")]
public sealed partial class DeviceCustomFieldsViewModel : FormViewModelWithLockableSaveButton<DeviceCustomFieldsViewModel.Parameter>, IViewModel<DeviceCustomFieldsViewModel.Parameter, DeviceUpdateModel>
{
	private readonly IDataActionExecutor dataActionExecutor;
	/// <summary>
	/// RunContinuationsAsynchronously keeps a caller awaiting Result from running inline inside
	/// TrySetResult, so DoSaveAsync can finish closing the window before that caller's code runs.
	/// </summary>
	private readonly TaskCompletionSource<DeviceUpdateModel?> result = new(TaskCreationOptions.RunContinuationsAsynchronously);
	private readonly IHasUserSession hasUserSession;
	public readonly IFormFileManager FormFileManager;
	private long deviceId;
	/// <summary>
	/// Known only after Initialize has loaded the device, so analytics and diagnostics recorded
	/// earlier carry null or an empty value.
	/// </summary>
	private long? deviceSyncId;
	private long? transitionId;

	public DeviceCustomFieldsViewModel(
		IDataActionExecutor dataActionExecutor,
		IViewModelNavigator navigator,
		ICustomFieldFileManager customFieldFileManager,
		ITimeZoneOffsetProvider timeZoneOffsetProvider,
		IAutoCompleteProvider autoCompleteProvider,
		IHasUserSession hasUserSession,
		IFormFileManager formFileManager,
		IAnalyticsManager analyticsManager,
		IMessagePresenter messagePresenter,
		IEventBus eventBus) : base(navigator, analyticsManager, messagePresenter, eventBus)
	{
		this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
		CustomFieldFileManager = customFieldFileManager ?? throw new ArgumentNullException(nameof(customFieldFileManager));
		TimeZoneOffsetProvider = timeZoneOffsetProvider ?? throw new ArgumentNullException(nameof(timeZoneOffsetProvider));
		AutoCompleteProvider = autoCompleteProvider ?? throw new ArgumentNullException(nameof(autoCompleteProvider));
		this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
		FormFileManager = formFileManager ?? throw new ArgumentNullException(nameof(formFileManager));
		DeleteEffectiveTimeCommand = ReactiveCommand.Create(DoDeleteEffectiveTime);
		SaveCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoSaveAsync));
		EventBus.Post(new LogMemoryEvent()).RunAndForget();
	}

	/// <summary>
	/// Gets result value
	/// </summary>
	public Task<DeviceUpdateModel?> Result => result.Task;

	public ICustomFieldFileManager CustomFieldFileManager { get; }

	public ITimeZoneOffsetProvider TimeZoneOffsetProvider { get; }

	public IAutoCompleteProvider AutoCompleteProvider { get; }

	public SourceList<string> ErrorMessages { get; } = new();

	[Reactive] public partial DeviceUpdateModel Model { get; set; }

	[Reactive] public partial bool HasRestrictedFields { get; set; }

	public string RestrictedFieldsText => string.Format(AppResources.EntityCannotBeUpdated, AppResources.SystemElement.ToLowerInvariant());
	[Reactive] public partial bool HideFilesSection { get; set; }
	[Reactive] public partial bool HasBlockingTransitionMessage { get; set; }
	[Reactive] public partial string BlockingTransitionMessage { get; set; }

	public ReactiveCommand<Unit, Unit> DeleteEffectiveTimeCommand { get; }
	public ReactiveCommand<Unit, Unit> SaveCommand { get; }
	protected override void OnActivated(CompositeDisposable disposables)
	{
		base.OnActivated(disposables);

		Model.Activate();
	}

	/// <summary>
	/// Must run before Initialize, which reads deviceId and transitionId to load data.
	/// </summary>
	public override void SetParameter(Parameter parameter)
	{
		base.SetParameter(parameter);

		deviceId = parameter.DeviceId;
		transitionId = parameter.TransitionId;
	}

	public override async Task Initialize(CancellationToken ct = default)
	{
		await dataActionExecutor.Run(async (dc, ct2) =>
		{
			// A missing user or device throws and aborts the whole run, leaving Model unset.
			var user = await UserQueries.GetUserForSyncIdAsync(dc, hasUserSession.UserSession.UserId, ct2) ?? throw new InvalidOperationException("user");
			var device = await DeviceQueries.GetDeviceAsync(dc, deviceId, ct2) ?? throw new InvalidOperationException("device");
			// This one permission check drives three things: the read-only flag on the custom
			// fields, the save lock, and whether the files section is hidden.
			var canUpdateDevice = user.CanUpdateDevice(device.GetActiveContractIds());
			deviceSyncId = device.SyncId;
			var action = new GetEntityCustomFieldsAction<DeviceCustomFieldsEntity>()
			{
				Entity = new(hasUserSession, deviceId),
				UserSyncId = hasUserSession.UserSession.UserId,
				Transition = transitionId switch
				{
					null => null,
					var it => await GetTransitionAsync(dc, ct2)
				},
				FileManager = FormFileManager.FileManager,
				IsReadOnly = !canUpdateDevice
			};
			var customFieldEditingModel = await action.Execute(dc, ct2)
				.WithProgressMessage(Navigator, AppResources.LoadingDetailsAndUpdates, null, 1000, null, null, ct2);
			// The last effective time is queried only when backdating is enabled; otherwise
			// GetLastUsedEffectiveTime receives null.
			var effectiveTime = hasUserSession.IsBackdatingEnabled()
				? await DeviceQueries.GetLastDeviceUpdateEffectiveTimeAsync(dc, deviceId, ct2)
				: null;
			var transitionStatusDependencyMessage = transitionId == null
				? null
				: await new GetDeviceTransitionStatusDependencyMessageAction
				{
					DeviceId = deviceId,
					TransitionId = transitionId.Value
				}.Execute(dc, ct2);
			Model = new()
			{
				DeviceId = deviceId,
				TransitionId = transitionId,
				TransitionStatusDependencyMessage = transitionStatusDependencyMessage,
				AssetId = device.AssetId,
				TypeName = device.Type?.Name ?? string.Empty,
				CustomFieldsModel = customFieldEditingModel,
				IsBackdatingEnabled = hasUserSession.IsBackdatingEnabled(),
				EffectiveTime = hasUserSession.GetLastUsedEffectiveTime(effectiveTime)
			};
			// Must be assigned before SetBlockingTransitionMessage, which reads
			// HasRestrictedFields to build its text.
			HasRestrictedFields = customFieldEditingModel?.HasRestrictedFields ?? false;
			SetBlockingTransitionMessage();
			SetCanSave(canUpdateDevice);
			HideFilesSection = !canUpdateDevice;
		}, ct);
	}

	public override void Dispose()
	{
		// If the view is disposed without a save, Result is completed with null so an awaiting
		// caller is not left pending.
		if (!result.Task.IsCompleted)
		{
			result.TrySetResult(null);
		}

		base.Dispose();
	}

	protected override Task DoCloseWindow(CancellationToken ct = default)
	{
		// When the view cannot go back, the base class closes the window; otherwise the back
		// command is invoked and the returned task is already complete.
		if (!CanGoBack)
		{
			return base.DoCloseWindow(ct);
		}
		GoBackCommand.InvokeCommand(Unit.Default);
		return Task.CompletedTask;
	}

	/// <summary>
	/// Dirty state comes only from the model, so this needs Model to have been set by Initialize.
	/// </summary>
	protected override bool IsFormDirty() => Model.IsModified;

	private void DoDeleteEffectiveTime()
	{
		// The effective time is captured for analytics before it is cleared on the next line.
		AnalyticsManager.Add(GetType(), "DeviceCustomFieldsViewDeleteEffectiveTime", nameof(DoDeleteEffectiveTime),
			AnalyticsEventProperties.WithId(deviceSyncId).WithProperty("EffectiveTime", Model.EffectiveTime?.ToString())).RunAndForget();
		Model.EffectiveTime = null;
	}

	private void SetBlockingTransitionMessage()
	{
		// Joins the non-blank parts with new lines. For example, restricted fields together with a
		// dependency message give two lines, and neither gives an empty string, which sets
		// HasBlockingTransitionMessage to false. Model may still be unset, hence the
		// null-conditional access.
		BlockingTransitionMessage = string.Join(Environment.NewLine, new string?[]
		{
			HasRestrictedFields ? RestrictedFieldsText : null,
			Model?.TransitionStatusDependencyMessage
		}.Where(it => !string.IsNullOrWhiteSpace(it)));
		HasBlockingTransitionMessage = !string.IsNullOrWhiteSpace(BlockingTransitionMessage);
		Model?.SetNeedsUiRefresh();
	}

	private async Task DoSaveAsync(CancellationToken ct = default)
	{
		RecordSaveActivity("DeviceCustomFieldsViewModel.Save.Start");
		AnalyticsManager.Add(GetType(), "DeviceCustomFieldsViewSave", nameof(DoSaveAsync),
			AnalyticsEventProperties.WithId(deviceSyncId)).RunAndForget();
		Model.Sanitize();
		// Validation runs through the data action executor. Any message stops the save, shows the
		// errors and refreshes the UI while the window stays open.
		var errorMessages = (await dataActionExecutor.Run(
			Model.ValidateModelAsync, ct)).ToArray();
		if (errorMessages.Length > 0)
		{
			RecordSaveActivity("DeviceCustomFieldsViewModel.Save.ValidationFailed", new Dictionary<string, string>
			{
				["ErrorCount"] = errorMessages.Length.ToString()
			});
			ErrorMessages.Set(errorMessages);
			// return failures
			Model.SetNeedsUiRefresh(true);
			return;
		}
		RecordSaveActivity("DeviceCustomFieldsViewModel.Save.ValidationCompleted", persistence: AppRunActivityPersistence.Throttled);

		// process for lost bound attribute values
		RecordSaveActivity("DeviceCustomFieldsViewModel.Save.BeforeBoundAttributes");
		// Loads the device's bound attributes together with asset data. A missing AssetId is
		// passed as 0 through GetValueOrDefault.
		var boundAttributesModel = await dataActionExecutor.Run(new GetDeviceBoundAttributesModelAction
		{
			DeviceId = deviceId,
			AssetId = Model.AssetId.GetValueOrDefault(),
			IncludeAssetData = true
		}, ct);
		// Flattens the fields of every group into one list, so the bound-attribute comparison and
		// a possible revert work on the same field objects.
		var customFields = Model.CustomFieldsModel.GroupTypeMap.SelectMany(it => it.Value).ToList();
		var boundAttributesWithDifferentValues = boundAttributesModel.AttributesWithDifferentValues(customFields);
		RecordSaveActivity("DeviceCustomFieldsViewModel.Save.BoundAttributesResolved", new Dictionary<string, string>
		{
			["HasDifferentValues"] = (boundAttributesWithDifferentValues != null).ToString()
		});
		// A non-null result means some bound attribute values differ, so the user is asked to
		// confirm before the save continues.
		if (boundAttributesWithDifferentValues != null)
		{
			var parameter = DeviceBoundAttributesModel.GetDeviceUpdateBoundValuesMessageParameter(string.Format(AppResources.YouAreAboutToUpdateBoundAttribute,
				Model.TypeName,
				boundAttributesWithDifferentValues.DeviceAttributeNames,
				boundAttributesWithDifferentValues.AssetAttributeNames));
			var response = await Navigator.NavigateMessage(parameter, ct: ct);
			// A null response means the prompt closed without an answer; the save stops and the
			// field values are left as edited.
			if (response is null)
			{
				RecordSaveActivity("DeviceCustomFieldsViewModel.Save.BoundAttributePromptClosed");
				return;
			}
			// When the user declines, the bound values are written back into the custom fields and
			// the UI is refreshed, so the user can review them before saving again.
			if (!await response.Result)
			{
				RecordSaveActivity("DeviceCustomFieldsViewModel.Save.BoundAttributeUpdateDeclined");
				// bounce back
				boundAttributesModel.UpdateDeviceCustomFields(customFields);
				Model.SetNeedsUiRefresh();
				return;
			}
		}

		// With a transition, the model is returned even if no field changed; without one, an
		// unmodified form completes Result with null. Suggestions, the last effective time and
		// FinalizeData are applied only on the update path.
		if (Model.TransitionId != null || Model.IsModified)
		{
			AutoCompleteProvider.PersistSuggestions(Model.CustomFieldsModel?.GroupTypeMap);
			hasUserSession.SetLastUsedEffectiveTime(Model.EffectiveTime);
			Model.FinalizeData();
			result.TrySetResult(Model);
			RecordSaveActivity("DeviceCustomFieldsViewModel.Save.ResultSet", new Dictionary<string, string>
			{
				["HasUpdate"] = bool.TrueString
			}, AppRunActivityPersistence.Throttled);
		}
		else
		{
			result.TrySetResult(null);
			RecordSaveActivity("DeviceCustomFieldsViewModel.Save.ResultSet", new Dictionary<string, string>
			{
				["HasUpdate"] = bool.FalseString
			}, AppRunActivityPersistence.Throttled);
		}
		ForceClose = true;
		RecordSaveActivity("DeviceCustomFieldsViewModel.Save.BeforeClose");
		await DoCloseWindow(ct);
		RecordSaveActivity("DeviceCustomFieldsViewModel.Save.Completed");
	}

	[SuppressMessage("Performance", "CA1873:Avoid potentially expensive logging (false positive)")]
	private void RecordSaveActivity(
		string name,
		IDictionary<string, string?>? properties = null,
		AppRunActivityPersistence persistence = AppRunActivityPersistence.Immediate)
	{
		// Base properties tag every activity with the device and transition. TryAdd leaves these
		// keys unchanged if caller properties repeat them, and any later duplicate key is ignored.
		var activityProperties = new Dictionary<string, string?>()
		{
			["DeviceId"] = deviceId.ToString(),
			["DeviceSyncId"] = deviceSyncId?.ToString() ?? string.Empty,
			["TransitionId"] = transitionId?.ToString() ?? string.Empty,
		};
		if (properties != null)
		{
			foreach (var it in properties)
			{
				activityProperties.TryAdd(it.Key, it.Value);
			}
		}
		AppRunDiagnosticsRecorder.RecordActivity("DeviceCustomFieldsSave", name, activityProperties, persistence);
	}

	/// <summary>
	/// FirstAsync throws when no transition has the stored id; Include loads the transition's
	/// Target along with it.
	/// </summary>
	private Task<DeviceMachineTransition> GetTransitionAsync(DataContext dc, CancellationToken ct = default) => dc.Set<DeviceMachineTransition>()
		.Include(it => it.Target)
		.FirstAsync(it => it.Id == transitionId, ct);

	/// <summary>
	/// Navigation parameter carrying the device to edit and an optional transition; SetParameter
	/// copies both values into fields.
	/// </summary>
	public sealed class Parameter : ViewModelBackStackParameter
	{
		public long DeviceId { get; init; }

		public long? TransitionId { get; init; }
	}
}
