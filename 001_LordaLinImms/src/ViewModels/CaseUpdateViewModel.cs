/*
 * Runs the screen that creates or updates a maintenance case and opens the case form with a model
 * built by CaseCreateModelBuilder. On view creation it starts either the update or the create flow
 * once. The create flow stops if custom fields are restricted. Otherwise it may offer recent cases
 * (not on Android), then a symptom picker for problem categories, then the form itself. The
 * `caseUpdateModel` field holds the built model for dirty checks and disposal. The pickers for
 * notified persons and problem causes write the user's choice back into that model, and
 * `Initialized` completes once the view has appeared.
 */
using System.Collections.Immutable;
using System.ComponentModel;
using System.Drawing;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using Sentry;
using SkiaSharp;

namespace LordaLin.Imms.ViewModels;

public sealed partial class CaseUpdateViewModel : BaseUpdateViewModel, IViewModelMarkInitialization
{
	/// <summary>
	/// Devices the case applies to; ResolveDevices returns these unless the category is LOTO and
	/// upstream devices exist.
	/// </summary>
	private List<Device> caseDevices = [];

	/// <summary>
	/// Devices used in place of caseDevices for LOTO categories; each must carry the chosen
	/// contract among its active contracts.
	/// </summary>
	private List<Device> upstreamDevices = [];

	private readonly ILogger logger = Logging.GetLogger<CaseUpdateViewModel>();

	/// <summary>
	/// RunContinuationsAsynchronously keeps code awaiting Initialized from running inline inside
	/// OnViewAppeared's TrySetResult call.
	/// </summary>
	private readonly TaskCompletionSource init = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

	public Task Initialized => init.Task;

	/// <summary>
	/// Only the three services this class keeps itself are null-checked here. The rest go to the
	/// base constructor, and the builder receives the base's session, data executor and time zone
	/// provider along with the file manager.
	/// </summary>
	public CaseUpdateViewModel(IHasUserSession hasUserSession, INetworkActionExecutor networkActionExecutor, INetworkStatusMonitor networkStatusMonitor, IDataActionExecutor dataActionExecutor, IViewModelNavigator navigator, IFileManager fileManager, IAnalyticsManager analyticsManager, IActivityActionDataProvider activityActionDataProvider, ITimeZoneOffsetProvider timeZoneOffsetProvider, IUserLocationService userLocationService, IMessagePresenter messagePresenter, IEventBus eventBus)
		: base(hasUserSession, dataActionExecutor, navigator, analyticsManager, activityActionDataProvider, timeZoneOffsetProvider, userLocationService, messagePresenter, eventBus)
	{
		this.networkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
		this.networkStatusMonitor = networkStatusMonitor ?? throw new ArgumentNullException(nameof(networkStatusMonitor));
		this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
		caseCreateModelBuilder = new CaseCreateModelBuilder(HasUserSession, DataActionExecutor, this.fileManager, TimeZoneOffsetProvider);
		EventBus.Post(new LogMemoryEvent()).RunAndForget(false);
	}

	/// <summary>
	/// Filters by CaseCategoryScope: LotoOnly keeps categories the resolver marks as LOTO,
	/// NonLotoOnly keeps the rest, and any other scope returns every category as a new list.
	/// </summary>
	private List<SRCategory> ApplyCaseCategoryScope(IEnumerable<SRCategory> categories)
	{
		return CaseCategoryScope switch
		{
			CaseCategoryScope.LotoOnly => categories.Where((SRCategory category) => LotoCategoryResolver.IsLotoCategory(category, instanceSetting)).ToList(),
			CaseCategoryScope.NonLotoOnly => categories.Where((SRCategory category) => !LotoCategoryResolver.IsLotoCategory(category, instanceSetting)).ToList(),
			_ => categories.ToList(),
		};
	}

	/// <summary>
	/// Returns false at the first upstream device whose active contracts have no Id matching the
	/// given contract. An empty upstream list yields true.
	/// </summary>
	private bool ValidateUpstreamDeviceContractsForLotoCategory(Contract contract)
	{
		foreach (Device upstreamDevice in upstreamDevices)
		{
			if (upstreamDevice.GetActiveContracts().All((Contract c) => c.Id != contract.Id))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Caches the LOTO decision that ResolveDevices reads, so it must run before the form model is
	/// built.
	/// </summary>
	private void UpdateIsLotoCategory(SRCategory category)
	{
		isLotoCategory = LotoCategoryResolver.IsLotoCategory(category, instanceSetting);
	}

	/// <summary>
	/// A case counts as open only when State and its Logicals are non-null and no logical kind is
	/// in the not-open set. Null Logicals gives null == true, which is false. An empty Logicals
	/// list makes All return true, so the case counts as open.
	/// </summary>
	private static bool IsCaseOpen(SR @case)
	{
		SRState state = @case.State;
		if (state == null)
		{
			return false;
		}
		return state.Logicals?.All((LogicalState logical) => !SRState.NotOpenStateLogicalSet.Contains(logical.Kind)) == true;
	}

	private async Task ShowRecentCasesIfNeededAsync(IImmutableStack<ViewModelBackStackEntry> backStack, Contract contract, SRCategory category, CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();
		EntityCustomFieldsModel customFieldsModel = await caseCreateModelBuilder.GetCustomFieldsModelAsync(contract, category, ct);
		List<SR> cases;
		// With restricted custom fields the case cannot be created: show the message, wait for it,
		// then close. If the message view could not be opened, it returns without closing.
		if (customFieldsModel != null && customFieldsModel.HasRestrictedFields)
		{
			MessageViewModel msgboxViewModel = await Navigator.NavigateMessage(string.Format(AppResources.EntityCannotBeCreated, AppResources.Case.ToLowerInvariant()), null, null, ct);
			if (msgboxViewModel == null)
			{
				return;
			}
			await msgboxViewModel.Result;
			await Close(this, ct);
		}
		else if (!AppDeviceIdiom.IsAndroid && HasUserSession.GetSuggestCasesFromRecentEnabled())
		{
			cases = await DataActionExecutor.Run(async (DataContext dc, CancellationToken ct2) =>
			{
				// A contract with no matching user aborts the data action with an exception.
				User user = await dc.GetUserForContractAsync(HasUserSession, contract.Id, ct2) ?? throw new InvalidOperationException("user");
				List<SR> recentCases = await GetRecentCasesAsync(dc, contract.Id, category.Id, user.Id, ct2);
				// Reordering applies only to problem categories opened from a related task.
				if (category.Type != MaintenanceCategoryType.Problem || !RelatedTaskId.HasValue)
				{
					return recentCases;
				}
				ImmsTask task = await GetTaskAsync(dc, RelatedTaskId.Value, ct2);
				if (task?.TaskTemplate != null)
				{
					// Sorting descending on a bool moves cases created from a task with the same
					// template type to the front. OrderBy is stable, so the earlier order holds
					// within each group.
					recentCases = recentCases.OrderByDescending((SR it) => it.CreatedFromTask?.TaskTemplate != null && it.CreatedFromTask.TaskTemplate.TypeId == task.TaskTemplate.TypeId).ToList();
				}
				return recentCases;
			}, ct);
			if (cases.Count == 0)
			{
				await ShowSymptomSelectionIfNeededAsync(backStack, contract, category, customFieldsModel, ct);
			}
			else
			{
				await DoShowRecentCasesAsync(backStack, contract, category, cases, customFieldsModel, ct);
			}
		}
		else
		{
			await ShowSymptomSelectionIfNeededAsync(backStack, contract, category, customFieldsModel, ct);
		}
	}

	/// <summary>
	/// The symptom picker is shown only for problem categories without a drawing pin when the
	/// Symptom field is visible. Otherwise it goes straight to the form, seeding notified persons
	/// from a previous case.
	/// </summary>
	private async Task ShowSymptomSelectionIfNeededAsync(IImmutableStack<ViewModelBackStackEntry> backStack, Contract contract, SRCategory category, EntityCustomFieldsModel customFieldsModel, CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();
		SRFieldBehaviorFormModel fieldBehaviorModel = await caseCreateModelBuilder.GetFieldBehaviorModelAsync(contract, category, ct);
		if (category.Type == MaintenanceCategoryType.Problem && DrawingPinModel == null && fieldBehaviorModel.IsVisibleFormBehavior(SRField.Symptom, true))
		{
			await DoShowSymptomSelectionAsync(backStack, contract, category, customFieldsModel, fieldBehaviorModel, ct);
		}
		else
		{
			await DataActionExecutor.Run(async (DataContext dc, CancellationToken ct2) => await DoShowCaseUpdateFormAsync(new CaseCreateModelBuilder.Configuration
			{
				Contract = contract,
				Category = category,
				NotifiedPersons = await GetNotifiedPersonsFromPreviousCaseAsync(dc, contract, category, null, ct2),
				FieldBehaviorModel = fieldBehaviorModel
			}, customFieldsModel, ct2), ct);
		}
	}

	private async Task DoShowCaseUpdateFormAsync(CaseCreateModelBuilder.Configuration config, EntityCustomFieldsModel customFieldsModel, CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();
		// Unlike the check in ShowRecentCasesIfNeededAsync, this one closes the screen even when
		// the message view could not be opened.
		if (customFieldsModel != null && customFieldsModel.HasRestrictedFields)
		{
			MessageViewModel msgboxViewModel = await Navigator.NavigateMessage(string.Format(AppResources.EntityCannotBeCreated, AppResources.Case.ToLowerInvariant()), null, null, ct);
			if (msgboxViewModel != null)
			{
				await msgboxViewModel.Result;
			}
			await Close(this, ct);
		}
		else
		{
			// The model is also stored in caseUpdateModel inside the initializer, so IsFormDirty
			// and Dispose see it.
			CaseUpdateFormViewModel.Parameter parameter = new CaseUpdateFormViewModel.Parameter
			{
				Model = (caseUpdateModel = await caseCreateModelBuilder.BuildAsync(config, new CaseCreateModelBuilder.Context
				{
					Devices = ResolveDevices(),
					FollowUpTaskId = FollowUpTaskId,
					RelatedTaskId = RelatedTaskId,
					RelatedFormFieldId = RelatedFormFieldId,
					Name = Name,
					ShouldNavigateToObject = ShouldNavigateToObject,
					DrawingPinModel = DrawingPinModel
				}, customFieldsModel, ct)),
				CaseUpdateViewModel = this
			};
			// A null model means the builder could not produce one. The message uses root
			// presenter options, and the screen closes only after the user dismisses it.
			if (caseUpdateModel == null)
			{
				MessageViewModel msgboxViewModel = await Navigator.NavigateMessage($"{AppResources.UnableToCreateCase} {AppResources.PleaseTrySynchronizingTheApplication} {AppResources.IfTheProblemPersistsPleaseContactYourSystemAdministrator}", null, GetRootViewPresenterOptions(), ct);
				if (msgboxViewModel == null)
				{
					return;
				}
				await msgboxViewModel.Result;
				await Close(this, ct);
				return;
			}
			Title = caseUpdateModel.Title;
			caseUpdateModel.TrackCustomFieldsApplicability(DataActionExecutor, null, ct);
			// Only Android phones hand the form this screen's back stack; other devices give it an
			// empty one.
			parameter.BackStack = (AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty);
			// DuplicateViewModelPolicy.Allow lets a form open even if another
			// CaseUpdateFormViewModel is already shown.
			await Navigator.Navigate<CaseUpdateFormViewModel, CaseUpdateFormViewModel.Parameter>(parameter, ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow), ct);
		}
	}

	private List<Device> ResolveDevices()
	{
		// Upstream devices replace the case devices only when the category is LOTO and at least
		// one upstream device exists.
		if (!isLotoCategory || upstreamDevices.Count == 0)
		{
			return caseDevices;
		}
		return upstreamDevices;
	}

	private async Task Close<TViewModel>(TViewModel viewModel, CancellationToken ct) where TViewModel : IViewModelWithBackStack
	{
		// Tablets and desktops close this view model directly. On Android phones the given view
		// model is closed first, and then, as on other phones, the back stack is popped if
		// possible or this view model is closed.
		if (AppDeviceIdiom.IsNotPhone)
		{
			await Navigator.Close(this, null, ct);
			return;
		}
		if (AppDeviceIdiom.IsAndroidPhone)
		{
			await Navigator.Close(viewModel, null, ct);
		}
		if (CanGoBack)
		{
			GoBackCommand.InvokeCommand();
		}
		else
		{
			await Navigator.Close(this, null, ct);
		}
	}

	private void InitializeView()
	{
		// The flag stops a repeated OnViewCreated from starting a second flow. An EntityId selects
		// update, and its absence selects create; both run fire-and-forget on DisposeToken.
		if (!initialized)
		{
			(EntityId.HasValue ? UpdateCaseAsync(DisposeToken) : CreateCaseAsync(DisposeToken)).RunAndForget(false);
			initialized = true;
		}
	}

	protected override Task DoCloseWindow(CancellationToken ct = default(CancellationToken))
	{
		// While the screen has its own back stack, closing the window steps back one entry
		// instead.
		if (!CanGoBack)
		{
			return base.DoCloseWindow(ct);
		}
		GoBackCommand.InvokeCommand();
		return Task.CompletedTask;
	}

	/// <summary>
	/// Offers every notifiable person for the model's contract, sorted by full name, with the
	/// current notified persons preselected. A null model contract throws before any query runs.
	/// </summary>
	public async Task ShowNotifiedSelectionAsync(Microsoft.EntityFrameworkCore.DbContext dc, CaseUpdateModel model, Point buttonLocation = default(Point), CancellationToken ct = default(CancellationToken))
	{
		ArgumentNullException.ThrowIfNull(dc, "dc");
		ArgumentNullException.ThrowIfNull(model, "model");
		_ = model.Contract ?? throw new InvalidOperationException("Contract");
		ct.ThrowIfCancellationRequested();
		Dictionary<long, UserPermission> userPermissionsMap = await CaseCreateQueries.GetCaseAssignableUserPermissionsAsync(dc, model.Contract.Id, ct);
		List<Person> personsList = await CaseCreateQueries.GetCasePersonsAsync(dc, ct);
		List<ItemPickerListViewModel.PickerItem> items = personsList.Where((Person person) => CaseCreateQueries.IsCaseNotifiablePerson(person, userPermissionsMap, model.Contract.Id))
			.OrderBy((Person it) => it.FullName)
			.Select((Person it) => new ItemPickerListViewModel.PickerItem(it.Id, it.FullName))
			.ToList();
		ItemPickerListViewModel.Parameter parameter = new ItemPickerListViewModel.Parameter
		{
			Title = AppResources.Persons,
			SelectedIds = model.NotifiedPersons.Items.GetIds().ToHashSet(),
			Items = items,
			PickerButtonLocation = buttonLocation
		};
		RecentUserPickerViewModel vm = await Navigator.Navigate<RecentUserPickerViewModel, ItemPickerListViewModel.Parameter>(parameter, GetViewPresenterOptions(), ct);
		if (vm == null)
		{
			return;
		}
		// A cancelled picker result is swallowed, leaving selectedIds null and the model
		// unchanged.
		ISet<long> selectedIds = null;
		try
		{
			selectedIds = await vm.Result;
		}
		catch (OperationCanceledException)
		{
		}
		if (selectedIds != null)
		{
			// Replaces the notified list with the picked persons in name order; picked ids missing
			// from personsList are dropped.
			model.UpdateNotifiedPersons(from it in personsList.Where((Person it) => selectedIds.Contains(it.Id))
				orderby it.FullName
				select it);
		}
	}

	public override async Task ShowProblemCauseSelectionAsync(Microsoft.EntityFrameworkCore.DbContext dc, BaseUpdateModel model, long? deviceModelId, Point buttonLocation = default(Point), CancellationToken ct = default(CancellationToken))
	{
		ArgumentNullException.ThrowIfNull(dc, "dc");
		ArgumentNullException.ThrowIfNull(model, "model");
		ct.ThrowIfCancellationRequested();
		// A cause is per device when deviceModelId matches a visible device. Otherwise, including
		// an id that matches nothing, the case-level cause is preselected and later written.
		BaseUpdateModel.DeviceModel deviceModel = (deviceModelId.HasValue ? model.VisibleDevices.FirstOrDefault((BaseUpdateModel.DeviceModel it) => it.Id == deviceModelId.Value) : null);
		HashSet<long> selectedIds = new HashSet<long>();
		if (deviceModel?.Cause != null)
		{
			selectedIds = [deviceModel.Cause.Id];
		}
		else if (deviceModel == null && model is CaseUpdateModel { Cause: not null } caseUpdateModel)
		{
			selectedIds = [caseUpdateModel.Cause.Id];
		}
		ItemHierarchicalPickerListViewModel.Parameter parameter = new ItemHierarchicalPickerListViewModel.Parameter
		{
			Title = AppResources.ProblemCauses,
			SelectedIds = selectedIds,
			IsSingleValue = true,
			PickerButtonLocation = new((int)buttonLocation.X, (int)buttonLocation.Y)
		};
		ProblemCausePickerViewModel vm = await Navigator.Navigate<ProblemCausePickerViewModel, ItemHierarchicalPickerListViewModel.Parameter>(parameter, GetViewPresenterOptions(), ct);
		if (vm == null)
		{
			return;
		}
		ISet<long> pickedIds = null;
		try
		{
			pickedIds = await vm.Result;
		}
		catch (OperationCanceledException)
		{
		}
		if (pickedIds != null)
		{
			ProblemCause problemCause = null;
			// An empty pick clears the cause to null. Otherwise the first picked id is loaded, and
			// a missing row throws.
			if (pickedIds.Any())
			{
				problemCause = await dc.Set<ProblemCause>().FirstOrDefaultAsync((ProblemCause it) => it.Id == pickedIds.First(), ct) ?? throw new InvalidOperationException("problemCause");
			}
			if (deviceModel != null)
			{
				deviceModel.Cause = problemCause;
				// Reassigning the same device items refreshes the model's device list after the
				// cause changed.
				model.UpdateDeviceModels(model.DeviceModels.Items);
			}
			else
			{
				((CaseUpdateModel)model).Cause = problemCause;
			}
		}
	}

	public override async Task Initialize(CancellationToken ct = default(CancellationToken))
	{
		await base.Initialize(ct);
		// Without an EntityId the create setup runs. With one, edit or update setup runs, and only
		// an InvalidOperationException is caught: it is logged, reported, the screen is closed and
		// a message shown. Other exceptions propagate.
		if (!EntityId.HasValue)
		{
			await InitializeForCreateAsync(ct);
			return;
		}
		try
		{
			if (IsEdit)
			{
				await InitializeForEditAsync(ct);
			}
			else
			{
				await InitializeForUpdateAsync(ct);
			}
		}
		catch (InvalidOperationException e)
		{
			logger.LogError(e, "Unable to update case with ID:{Id}", EntityId.Value);
			CrashHelper.TrackError(e);
			await Navigator.Close(this, null, ct);
			await Navigator.NavigateMessage($"{AppResources.UnableToUpdateCase} {AppResources.PleaseTrySynchronizingTheApplication} {AppResources.IfTheProblemPersistsPleaseContactYourSystemAdministrator}", null, null, ct);
		}
	}

	public override void Dispose()
	{
		// Cancelling the pending task stops code awaiting Initialized from waiting on a view that
		// will never appear.
		if (!init.Task.IsCompleted)
		{
			init.TrySetCanceled();
		}
		caseUpdateModel?.Dispose();
		base.Dispose();
	}

	protected override bool IsFormDirty()
	{
		CaseUpdateModel caseUpdateModel = this.caseUpdateModel;
		// The form counts as dirty only once a model exists and reports changes; before building,
		// closing never prompts.
		return caseUpdateModel != null && caseUpdateModel.IsModified;
	}

	protected override void OnViewCreated(ViewStateFlags flags)
	{
		base.OnViewCreated(flags);
		// The base handler runs first, then the create or update flow starts.
		InitializeView();
	}

	protected override void OnViewAppeared(ViewStateFlags flags)
	{
		base.OnViewAppeared(flags);
		// TrySetResult makes later appearances harmless, since only the first completes
		// Initialized.
		init.TrySetResult();
	}
}
