#nullable enable

using System.Collections.Immutable;
using System.Globalization;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Maui.ApplicationModel;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using SkiaSharp;

#if MOBILE
using LordaLin.Imms.Views.Controls;
#endif

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseCaseListViewModel<TParameter>
	: ScreenViewModelWithContractFilter<TParameter>, IViewModelWithEntityDetails, IInfiniteScrollLoader, IExportableListViewModel
	where TParameter : BaseCaseListParameter, new()
{
	private readonly SourceList<CaseListModel> cachedAllCases = new();
	private readonly SourceList<CaseListModel> filteredCases = new();
	private readonly CaseListViewportIndex caseViewportIndex = new();
	private readonly CaseDetailsInitialRefreshCoordinator caseDetailsInitialRefreshCoordinator = new();
	private readonly DetailSelectionRequestLifecycle caseDetailsRequestLifecycle = new();
	protected readonly IDataLoadExecutor DataLoadExecutor;
	private readonly IObjectSelectionManager objectSelectionManager;
	private readonly IDrawingSnapshotProvider drawingSnapshotProvider;
	private readonly IVersionTracking versionTracking;
	protected readonly ITimeZoneOffsetProvider TimeZoneOffsetProvider;
	private string? systemName;
	private CancellationTokenSource? filterCancellationTokenSource;
	private SKRect? lastAppliedViewport;
	private int lastAppliedViewportIndexGeneration = -1;
	private readonly Lock viewportApplicationLock = new();

	protected readonly BehaviorSubject<bool> CanExecuteCommands = new(true);

	protected abstract HashSet<MaintenanceCategoryType> CategoryTypes { get; }

	protected abstract Task<CaseListDataModel> LoadCaseListAsync(
		DataContext dc,
		int page,
		ExportConfiguration? config,
		CancellationToken ct);

	protected abstract Task<ICollection<CaseListModel>> LoadCaseListModelsByIdsAsync(DataContext dc, ISet<long> caseIds, CancellationToken ct);

	protected virtual HashSet<long> IncludedSrCategoryIds => [];

	protected virtual HashSet<long> ExcludedSrCategoryIds => [];

	protected virtual LotoMyCaseOwnershipMode LotoMyCaseOwnership => LotoMyCaseOwnershipMode.AssignedOnly;

	protected virtual bool PersistGroupingSelection => ScreenParameter is not { IsTransientScreenParameter: true };

	protected virtual ICollection<long>? AllowedManualCaseCategoryIds => null;

	protected virtual ICollection<long> ExcludedManualCaseCategoryIds => ExcludedSrCategoryIds;

	#region Filter States

	protected EntityGrouping Grouping;
	protected HashSet<long> SrCategoryIds = [];
	protected HashSet<long> SrStateIds = [];
	protected HashSet<long> PriorityIds = [];
	protected HashSet<long> SymptomIds = [];
	protected HashSet<long> SystemIds = [];
	protected HashSet<long> LocationIds = [];
	protected HashSet<long> AssigneeIds = [];
	protected long CreatedDays;
	protected DateTime? CreatedDaysCustomDate;
	protected DateTime? UpdatedDaysCustomDate;
	protected long UpdatedOnDays;
	protected DueDate DueDate = DueDate.All;

	[Reactive]
	private bool sortAscending;

	#endregion

	#region Properties

	protected bool Initialized;
	protected string? SortItem { get; private set; }
	protected const int PageSize = 100;
	protected int CurrentPage;

	[Reactive]
	private EntityListSummaryBarModel summaryBarModel;

	[Reactive]
	private bool shouldDisplayRefreshCategoryCaseButton;

	protected DrawingModel? DrawingModel { get; set; }

	#endregion

	#region View Properties

	[Reactive]
	private bool hasNoCases;

	[Reactive]
	private string? noCasesText;

	[Reactive]
	private bool canCreateCase;

	[Reactive]
	private bool canRefreshCases;

	[Reactive]
	private SKRect? lastViewport;

	public bool IsSecondaryView => DrawingModel is not null;

	public IObservableList<CaseListModel> Cases => filteredCases;

	public int SelectedIndex => GetSelectedIndex(Cases.Items);

	public ExportListType ExportListType =>
		DrawingModel is not null
			? ExportListType.CaseListWithDrawing
			: ExportListType.CaseList;

	[Reactive]
	private string groupingButtonTitle;

	public ReactiveCommand<Unit, Unit> ShowGroupingPickerCommand { get; }

	[Reactive]
	private string contractButtonTitle;

	public ReactiveCommand<Unit, Unit> ShowContractPickerCommand { get; }

	[Reactive]
	private string stateButtonTitle;

	public ReactiveCommand<Unit, Unit> ShowStatePickerCommand { get; }

	[Reactive]
	private string categoryButtonTitle;

	public ReactiveCommand<Unit, Unit> ShowCategoryPickerCommand { get; }

	[Reactive]
	private string symptomButtonTitle;

	public ReactiveCommand<Unit, Unit> ShowSymptomPickerCommand { get; }

	[Reactive]
	private string assigneeButtonTitle;

	public ReactiveCommand<Unit, Unit> ShowAssigneePickerCommand { get; }

	[Reactive]
	private string priorityButtonTitle;

	public ReactiveCommand<Unit, Unit> ShowPriorityPickerCommand { get; }

	[Reactive]
	private string locationButtonTitle;

	public ReactiveCommand<Unit, Unit> ShowLocationPickerCommand { get; }

	[Reactive]
	private string createdButtonTitle;

	public ReactiveCommand<Unit, Unit> ShowCreatedPickerCommand { get; }

	[Reactive]
	private string updatedOnButtonTitle;

	public ReactiveCommand<Unit, Unit> ShowUpdatedOnPickerCommand { get; }

	[Reactive]
	private string dueDateButtonTitle;

	public ReactiveCommand<Unit, Unit> ShowDueDatePickerCommand { get; }

	[Reactive]
	private string systemButtonTitle;

	public ReactiveCommand<Unit, Unit> ShowSystemPickerCommand { get; }

	public ReactiveCommand<Unit, Unit> ShowSortPickerCommand { get; }

	public ReactiveCommand<Unit, Unit> ShowCaseCreationFormCommand { get; }

	public ReactiveCommand<long, Unit> ShowEntityDetailsCommand { get; }

	public ReactiveCommand<Unit, Unit> ResetFiltersToDefaultCommand { get; }

	public ReactiveCommand<Unit, Unit> SynchronizeUserCasesCommand { get; }

	#endregion

	public int ScrollPosition => ScreenParameter.ScrollPosition;

	protected BaseCaseListViewModel(
		IHasUserSession hasUserSession,
		IDataActionExecutor dataActionExecutor,
		IViewModelNavigator navigator,
		IEventBus eventBus,
		IRecentScreenManager recentScreenManager,
		IFavoriteScreenManager favoriteScreenManager,
		ITimeZoneOffsetProvider? timeZoneOffsetProvider,
		IDrawingSnapshotProvider drawingSnapshotProvider,
		IDataLoadExecutor dataLoadExecutor,
		IObjectSelectionManager objectSelectionManager,
		IVersionTracking versionTracking)
		: base(navigator, recentScreenManager, dataActionExecutor, eventBus, favoriteScreenManager, hasUserSession)
	{
		ArgumentNullException.ThrowIfNull(dataLoadExecutor);
		ArgumentNullException.ThrowIfNull(objectSelectionManager);
		ArgumentNullException.ThrowIfNull(drawingSnapshotProvider);
		ArgumentNullException.ThrowIfNull(versionTracking);

		DataLoadExecutor = dataLoadExecutor;
		this.objectSelectionManager = objectSelectionManager;
		this.drawingSnapshotProvider = drawingSnapshotProvider;
		this.versionTracking = versionTracking;
		TimeZoneOffsetProvider = timeZoneOffsetProvider ?? throw new ArgumentNullException(nameof(timeZoneOffsetProvider));

		ShowGroupingPickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowGroupingPickerAsync, CanExecuteCommands);
		ShowContractPickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowContractPickerAsync, CanExecuteCommands);
		ShowStatePickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowStatePickerAsync, CanExecuteCommands);
		ShowCategoryPickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowCategoryPickerAsync, CanExecuteCommands);
		ShowSymptomPickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowSymptomPickerAsync, CanExecuteCommands);
		ShowAssigneePickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowAssigneePickerAsync, CanExecuteCommands);
		ShowPriorityPickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowPriorityPickerAsync, CanExecuteCommands);
		ShowLocationPickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowLocationPickerAsync, CanExecuteCommands);
		ShowCreatedPickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowCreatedPickerAsync, CanExecuteCommands);
		ShowUpdatedOnPickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowUpdatedOnPickerAsync, CanExecuteCommands);
		ShowDueDatePickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowDueDatePickerAsync, CanExecuteCommands);
		ShowSystemPickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowSystemPickerAsync, CanExecuteCommands);
		ShowSortPickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowSortPickerAsync, CanExecuteCommands);
		ShowCaseCreationFormCommand = LockableReactiveCommand.CreateFromLockableTask(DoDisplayCaseCreationForm, CanExecuteCommands);
		ShowEntityDetailsCommand = LockableReactiveCommand.Create<long>(
			entityId => ShowEntityDetails(entityId, DisposeToken).RunAndForget(),
			CanExecuteCommands);
		ResetFiltersToDefaultCommand = LockableReactiveCommand.CreateFromLockableTask(DoResetFiltersToDefaultAsync, CanExecuteCommands);
		SynchronizeUserCasesCommand = LockableReactiveCommand.CreateFromLockableTask(DoSynchronizeUserCasesAsync, CanExecuteCommands);

		GroupingButtonTitle = "Grouping";
		ContractButtonTitle = "Contract";
		StateButtonTitle = "Status";
		CategoryButtonTitle = "Category";
		SymptomButtonTitle = "Issue";
		AssigneeButtonTitle = "Assignee";
		PriorityButtonTitle = "Priority";
		LocationButtonTitle = "Location";
		CreatedButtonTitle = "Created";
		UpdatedOnButtonTitle = "Updated";
		DueDateButtonTitle = AppResources.All;
		SystemButtonTitle = "System";
		SortItem = "Due";
		SortAscending = true;
	}

	#region View Methods

	public override Task Initialize(CancellationToken ct = default) =>
		DataActionExecutor.Run(InitializeViewModelAsync, ct);

	protected override void OnViewAppeared(ViewStateFlags flags)
	{
		if (Initialized)
			return;

		base.OnViewAppeared(flags);

		if (CanUpdateEntityDetails())
			RefreshCaseDetailsAsync().RunAndForget();

		((IExportableListViewModel)this).OnDisplayExport(EventBus, true);
		Initialized = true;
	}

	protected override void OnViewDestroyed(ViewStateFlags flags)
	{
		((IExportableListViewModel)this).OnDisplayExport(EventBus, false);
		CancelAndDisposeFilterToken();
		caseDetailsRequestLifecycle.CancelActive();

		if (IsSecondaryView)
			return;

		base.OnViewDestroyed(flags);
	}

#if DETAIL_SELECTION_COPY // other version of the details selection (uses DetailSelectionRequestLifecycle members and sidebar helpers that are not declared); BaseCaseListViewModel.ShowEntityDetails.cs's ShowEntityDetails fits the declared API and is the one called
	/// <summary>
	/// Shows the details sidebar for this entity.
	/// </summary>
	protected virtual async Task ShowEntityDetailsAsync(long entityId, CancellationToken ct = default)
	{
		long? previouslySelectedEntityId = SelectedEntityId > 0 ? SelectedEntityId : default(long?);
		bool selectionChanged = previouslySelectedEntityId != entityId;
		ListLineLogger.LogDetailSelection(
			"selection-requested",
			entityId,
			previouslySelectedEntityId,
			selectionChanged,
			GetMainViewSideBarConstraint());

		var selectionRequest = caseDetailsRequestLifecycle.Begin(entityId);
		var selectionToken = ct;

		try
		{
			await DataActionExecutor.Run(async (dc, performanceContext, ctx) =>
			{
				selectionToken = ctx;
				var entity = await CaseQueries.GetCaseAsync(dc, entityId, ctx);
				var detailsContext = new CaseDetailsContext(
					entity.Id,
					entity.Contract?.Customer?.CountryId ?? long.MaxValue,
					ctx);
				var supportedDetailsViewModels = GetSupportedDetailsViewModels(entity);
				var detailsViewModel = GetDetailsViewModelFromContext(detailsContext, supportedDetailsViewModels);
				var sourceCaseListBackStack = GetSourceCaseListBackStackForDetails();
				long? previousDetailSelectedEntityId = SelectedEntityId > 0 ? SelectedEntityId : default(long?);
				bool detailSelectionChanged = previousDetailSelectedEntityId != entityId;
				bool blockBeforeNavigation = IsSidebarRequestBlocked
					&& selectionRequest.IsActive
					&& selectionRequest.ShouldSelectSkeleton;
				bool pendingBeforeNavigation = !blockBeforeNavigation
					&& IsSidebarRequestPending
					&& selectionRequest.IsActive
					&& selectionRequest.ShouldSelectSkeleton;
				ListLineLogger.LogDetailSelectionActivation(
					"before-navigation",
					entityId,
					previousDetailSelectedEntityId,
					detailSelectionChanged,
					GetMainViewSideBarConstraint(),
					selectionRequest.RequestVersion,
					selectionRequest.DetailsBehavior,
					blockBeforeNavigation,
					pendingBeforeNavigation,
					IsLoadingEntityDetails);
				if (blockBeforeNavigation)
					ListLineLogger.LogActivationBlocked(entityId, previousDetailSelectedEntityId, GetMainViewSideBarConstraint());

				await Navigator.ShowDetailsAsync(
					ViewType,
					detailsViewModel,
					supportedDetailsViewModels,
					sourceCaseListBackStack,
					ctx);

				List<SkeletonDetailsViewModel>? skeletonDetailsViewModels = null;
				SkeletonDetailsViewModel? skeletonDetailsViewModel = null;
				bool shouldEagerlyDisplayPendingSkeleton = IsSidebarRequestPending;

				if (shouldEagerlyDisplayPendingSkeleton)
				{
					skeletonDetailsViewModels = GetSkeletonDetailsViewModels(detailsContext);
					skeletonDetailsViewModel = GetSkeletonDetailsViewModelFromContext(
						detailsContext,
						skeletonDetailsViewModels);
				}

				ListLineLogger.LogDetailSelection(
					"navigation-returned",
					entityId,
					previousDetailSelectedEntityId,
					detailSelectionChanged,
					GetMainViewSideBarConstraint());

				var detailSelectionApplied = await SelectCurrentEntityDetailsAsync(
					entityId,
					previouslySelectedEntityId,
					selectionChanged,
					shouldBlockSideBarRequest: blockBeforeNavigation || shouldEagerlyDisplayPendingSkeleton,
					skeletonDetailsViewModel: skeletonDetailsViewModel,
					selectionRequest: selectionRequest,
					cancellationToken: ctx);

				if (!detailSelectionApplied)
				{
					ListLineLogger.LogActivationReturn("skipped-detail-selection-not-applied", entityId, previousDetailSelectedEntityId);
					CaseDetailsViewModel.DisposeNonSelectedDetailsViewModels(
						detailsViewModel,
						supportedDetailsViewModels.GetViewModels(HasUserSession, Navigator, EventBus, RecentScreenManager, FavoriteScreenManager));
					return;
				}

				await OnSidebarActivatedAsync(
					ctx,
					blockIfAlreadyDisplayed: blockBeforeNavigation || shouldEagerlyDisplayPendingSkeleton,
					blockContentRequest: blockBeforeNavigation,
					refreshContentDuringMaximize: false);

				OnCurrentEntityDetailsShown(entityId);

				CaseDetailsViewModel.DisposeNonSelectedDetailsViewModels(
					detailsViewModel,
					supportedDetailsViewModels.GetViewModels(HasUserSession, Navigator, EventBus, RecentScreenManager, FavoriteScreenManager));

				if (!UpdateBreadCrumbs)
					return;

				long? currentSelectedEntityId = SelectedEntityId > 0 ? SelectedEntityId : default(long?);
				bool shouldRestoreBreadCrumbsDetail =
					currentSelectedEntityId != entityId
					|| LastActiveBreadCrumbListingModel is null
					|| LastActiveBreadCrumbListingModel.Id != entityId;

				ListLineLogger.LogBreadCrumbRestoreDecision(
					entityId,
					currentSelectedEntityId,
					LastActiveBreadCrumbListingModel?.Id,
					shouldRestoreBreadCrumbsDetail);

				if (shouldRestoreBreadCrumbsDetail)
					treeMenuManager.UpdateShowDetailEntity(entity, false);
			}, ct, versionTracking.GetParsedCurrentVersion());
		}
		catch (OperationCanceledException) when (
			selectionToken.IsCancellationRequested
			|| !caseDetailsRequestLifecycle.IsCurrent(selectionRequest))
		{
			if (selectionRequest.IsActive)
				ClearSidebarRequestPending(selectionRequest);
		}
		catch (Exception e)
		{
			if (selectionRequest.IsActive)
				ClearSidebarRequestPending(selectionRequest);

			CrashTracker.CaptureException(e);
		}
	}

#endif

	protected virtual void OnCurrentEntityDetailsShown(long entityId)
	{
	}

	public override async Task LoadMoreAsync(CancellationToken ct = default)
	{
		if (!CanLoadMore || IsLoadingMore)
			return;

		var list = await DataActionExecutor.Run(
			(dc, ctx) => LoadCaseListAsync(dc, CurrentPage + 1, null, ctx), ct);

		filteredCases.Edit(it => it.AddRange(list?.Models ?? []));
	}

	public void UpdateScrollPosition(int scrollPosition)
	{
		if (ScreenParameter.ScrollPosition == scrollPosition)
			return;

		ScreenParameter.ScrollPosition = scrollPosition;
	}

	#endregion

	#region Initialize Methods

	protected override async Task InitializeViewModelAsync(DataContext dc, CancellationToken ct = default)
	{
		ct.ThrowIfCancellationRequested();
		var contractIds = await ContractQueries.GetVisibleContractIdsAsync(dc, ct);
		var user = await UserQueries.GetUserAsync(dc, HasUserSession, ct);

		if (contractIds is null || contractIds.Count == 0 || user is null)
			return;

		await UpdateContractButton(dc, ct);
		await ResolveCaseCategoryScopeAsync(dc, ct);
		HasUserSessionExtensions.ResetEntityListingsGroupingIfNeeded(HasUserSession, user);

		if (IsGroupingSet())
		{
			RestoreGrouping();
		}
		else
		{
			Grouping = GetDefaultGrouping(user);
			SaveGroupingIfPersistent(Grouping);
		}

		CanCreateCase = await CanCreateManualCaseAsync(dc, user, contractIds, ct);
		CanRefreshCases = user.MobileSustainmentLoadType();

		await UpdateProductionCellFilter(dc, null, ct);
		await RestoreFiltersFromParameterAsync(dc, ct);

		if (!IsSecondaryView)
			SetupScreen();

		await DoFilterListAsync(dc, ct);
	}

	protected virtual Task ResolveCaseCategoryScopeAsync(DataContext dc, CancellationToken ct)
	{
		return Task.CompletedTask;
	}

	protected virtual async Task<bool> CanCreateManualCaseAsync(
		DataContext dc,
		User user,
		ISet<long> contractIds,
		CancellationToken ct)
	{
		var allowedIds = AllowedManualCaseCategoryIds;
		if (allowedIds is not null && allowedIds.Count == 0)
			return false;

#if CASE_QUERY_COPY // other version: SR.SystemCategoryId/SystemStateId, Contract.AllowCaseCreation, GetBaseCaseQuery, FilterForUser and SrStateQueries are in no entity or query here; CaseCategoryAvailabilityQuery below answers the same question
		var query = dc.GetBaseCaseQuery(contractIds)
			.Where(it =>
				it.SystemCategoryId != null &&
				it.Contract!.AllowCaseCreation &&
				it.Contract.Customer!.IsEnabled);

		query = user.FilterForUser(query, LotoMyCaseOwnership);

		if (allowedIds is not null)
			query = query.Where(it => allowedIds.Contains(it.SystemCategoryId!.Value));

		query = query.Where(it =>
			!SrStateQueries.ClosedSrStateIds.Contains(it.SystemStateId!.Value) &&
			!ExcludedManualCaseCategoryIds.Contains(it.SystemCategoryId!.Value));

		return await query.AnyAsync(ct);
#else
		return (await CaseCategoryAvailabilityQuery.GetAvailableManualCaseCategoryIdsAsync(
			dc, user, contractIds, CategoryTypes, allowedIds?.ToHashSet(), ExcludedManualCaseCategoryIds.ToHashSet(), ct)).Count > 0;
#endif
	}

	protected virtual EntityGrouping GetDefaultGrouping(User user)
	{
		return user.GetDefaultEntityGrouping();
	}

#if LOTO_CATEGORY_COPY // other version (maintenance-action guides and special contexts the data model does not hold); BaseCaseListViewModel.Pickers.cs holds the one the subclasses call, matching categories by the instance's LOTO names as GetNavigationPermissionModelAction does
	protected static async Task<HashSet<long>> GetLotoSrCategoryIdsAsync(
		DataContext dc,
		CancellationToken ct)
	{
		var lotoContextId = await SpecialContextQueries.GetContextIdAsync(dc, SpecialContext.Loto, ct);
		var endpoints = await dc.GetEndpointsAsync(HierarchyQueries.StandardRelationId.GetEntity, ct);

		var contextTypeId = await dc.MaintenanceActionTypes.AsNoTracking()
			.Where(it =>
				it.SpecialSortId == SpecialActionType.Technician.ToString() &&
				it.Contract!.ContractSourceId == 2)
			.Select(it => it.Id)
			.FirstOrDefaultAsync(ct);

		return await dc.MaintenanceActionGuides.AsNoTracking()
			.Where(it => it.MaintenanceSchedule!.Endpoints.Any(ep =>
				ep.ContextId == lotoContextId &&
				ep.GetEntityType(endpoints) == CaseQueries.TypeOfCase &&
				ep.EntityId == it.MaintenanceActionId &&
				ep.IsActive(false)) &&
				it.MaintenanceActionTypeId == contextTypeId &&
				it.MaintenanceAction!.SystemCategoryId != null)
			.Select(it => it.MaintenanceAction!.SystemCategoryId!.Value)
			.Distinct()
			.ToHashSetAsync(ct);
	}
#endif

	protected virtual async Task<ICollection<CaseExportableItemModel>> GetExportableCasesAsync(
		DataContext dc,
		ExportConfiguration config,
		CancellationToken ct)
	{
		return (await LoadCaseListAsync(dc, -1, config, ct))?.ExportableModels ?? new List<CaseExportableItemModel>();
	}

	protected override async Task<bool> RefreshIfParentSystemIsValidAsync(CancellationToken ct = default)
	{
		var result = await base.RefreshIfParentSystemIsValidAsync(ct);

		if (!ScreenParameter.DeviceContainer.IsValidSystem)
			SystemIds.Clear();

		return result;
	}

	#endregion

	#region Tasks

	protected override void UpdateSearchFilter(string? query)
	{
		if (SearchQuery == query)
			return;

		base.UpdateSearchFilter(query);
		DataActionExecutor.Run(DoFilterListAsync, DisposeToken).RunAndForget();
	}

	private async Task UpdateCaseStateFilterAsync(DataContext dc, CancellationToken ct)
	{
		SrStateIds = GetDefaultSelectedStateIds(await GetStatesAsync(dc, ct));
	}

	private static HashSet<long> GetDefaultSelectedStateIds(ICollection<SRState> states)
	{
		var pendingStates = states.Where(it => it.IsPendingMaintenance).ToList();

		if (states.Count == pendingStates.Count)
			return [];

		return pendingStates.GetIds().ToHashSet();
	}

	private async Task RefreshCaseDetailsAsync(CancellationToken ct = default)
	{
		if (AppDeviceIdiom.IsPhone || IsSecondaryView)
			return;

		if (ScreenParameter.ShouldOpenSidebar && SelectedEntityId > 0)
		{
			await ShowEntityDetails(SelectedEntityId, ct);
		}
		else
		{
			await Navigator.ViewPresenter.CloseViewModelByTagAsync("RightFrame", ct);
			await EventBus.Post(new DisplaySideBarEvent(false, null));
		}
	}

	private IImmutableStack<ViewModelBackStackEntry> GetSourceCaseListBackStackForDetails()
	{
		if (IsSecondaryView)
			return ImmutableStack<ViewModelBackStackEntry>.Empty;

		return ToBackStack();
	}

	#endregion Tasks

	#region Export (From ExportManager)

#if CASE_EXPORT_COPY // other version of DoExportItemsAsync (concrete BaseExportModel, ProcessSummaryData); BaseCaseListViewModel.ExportCreationAndPickers.cs holds the one ExportManager calls through IExportableListViewModel
	public async Task<BaseExportModel> DoExportItemsAsync(
		DataContext dc,
		ExportConfiguration config,
		CancellationToken ct = default)
	{
		var exportableItems = await GetExportableCasesAsync(dc, config, ct);
		var exportedModels = new List<CaseExportModel>();

		exportableItems.ForEach(c => dc.Attach(c.SourceEntity));
		var exportableCases = exportableItems.GroupBy(it => it.SourceEntity, DataEntity.IdComparer)
			.Select(it => it.Key)
			.Cast<Case>()
			.ToHashSet(DataEntity.IdComparer);

		var questionnaireData = new Dictionary<string, StringBuilder?>();

		if (config.IncludeQuestionnaireData)
		{
			var schedules = exportableCases.SelectMany(it =>
				it.Schedules.Where(p => p.MaintenanceAction is not null)).ToHashSet(DataEntity.IdComparer);

			await System.Threading.Tasks.Parallel.ForEachAsync(
				schedules,
				new System.Threading.Tasks.ParallelOptions { MaxDegreeOfParallelism = 1, CancellationToken = ct },
				(schedule, _) => schedule.LoadScheduleQuestionnaireDataAync(ct, dc));

			foreach (var exportable in exportableItems)
			{
				var @case = (exportable.SourceEntity as Case)!;

				if (@case.Schedules is null)
					continue;

				if (!questionnaireData.TryGetValue(@case.CaseId!, out var value))
				{
					value = new StringBuilder();
					questionnaireData.Add(@case.CaseId!, value);
				}

				var processSummaryData = config.CaseListModels.ToDictionary(
					it => it.SourceEntity.Id, it => it.ProcessSummaryData);

				@case.Schedules.ForEach(schedule =>
				{
					schedule.QuestionnaireData.ForEach(item =>
					{
						if (item.IsAnSetHeaderWithNoValues())
							return;

						if (config.IsAnExportWithFilter && schedule.ProcessSummaryData != processSummaryData[schedule.Id])
							return;

						value?.Append(string.Join(' ', item.ExportString, Environment.NewLine));
					});
				});
			}
		}

		exportableCases.ForEach(@case =>
		{
			var exportableForCase = exportableItems.Where(it => it.SourceEntity.Id == @case.Id).ToHashSet(ExportableItemModel.IdComparer);

			if (!config.IsAnExportWithFilter)
			{
				exportedModels.Add(new CaseExportModel(
					@case,
					exportableForCase,
					ExportableItemModel.NullModel,
					string.Empty,
					questionnaireData.GetValueOrDefault(@case.CaseId!)?.ToString()));

				return;
			}

			exportableForCase.ForEach(item =>
			{
				exportedModels.Add(
					new CaseExportModel(
						@case,
						exportableForCase,
						item,
						label: string.Empty,
						questionnaireData.GetValueOrDefault(@case.CaseId!)?.ToString()));
			});
		});

		var exporter = new CaseListExporter(
			exportableItems,
			exportedModels,
			TimeZoneOffsetProvider.GetMinutes(),
			timeFormat: config.TimeFormat,
			format: config.ExportType);

		var result = new BaseExportModel(BaseExportModel.DefaultFileName, Array.Empty<byte>(), BaseExportModel.DefaultExtension);
		await exporter.ExportAsync(component => result = component, Preferences.Language.DefaultLanguage.IsNullOrWhiteSpace() ? CultureInfo.CurrentCulture.Name : Preferences.Language.DefaultLanguage, ct);
		return result;
	}

#endif
	#endregion // From ExportManager
}
