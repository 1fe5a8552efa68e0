/*
 * Extends the shared case list with a category filter and per-category synchronization. Filter
 * results fill a reactive category list, and after each filter pass the selection is restored from
 * the screen parameter's CategoryId. A category pick goes through CategoryFilterCommand, which
 * sets SelectedCategory, saves it to recent-screen data, clears shouldUpdateCategories so the list
 * is kept, and starts a new filter pass without awaiting it. Synchronizing asks the user to choose
 * contracts unless exactly one applies, then looks up the category's sync id and starts a
 * category-scoped data load.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using DynamicData;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Microsoft.Maui.ApplicationModel;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BasePerCategoryCaseListViewModel<TParameter> : BaseCaseListViewModel<TParameter>
	where TParameter : BaseCaseListParameter, new()
{
	[Reactive]
	private bool isCategoryListAvailable;

	[Reactive]
	private CaseCategoryListModel? selectedCategory;

	public IObservableList<CaseCategoryListModel> Categories => categories;

	public ReactiveCommand<int, Unit> CategoryFilterCommand { get; }

	public ReactiveCommand<Unit, Unit> SynchronizeByCategoryCommand { get; }

	public virtual bool ShowCategoryFilter => false;

	public bool ShowSymptomsFilter => CategoryTypes.Contains(MaintenanceCategoryType.Problem);

	private readonly SourceList<CaseCategoryListModel> categories = new();

	private bool shouldUpdateCategories = true;

	protected BasePerCategoryCaseListViewModel(
		IHasUserSession hasUserSession,
		IDataActionExecutor dataActionExecutor,
		IViewModelNavigator navigator,
		IEventBus eventBus,
		IRecentScreenManager recentScreenManager,
		IFavoriteScreenManager favoriteScreenManager,
		ITimeZoneOffsetProvider timeZoneOffsetProvider,
		IDrawingSnapshotProvider drawingSnapshotProvider,
		IDataLoadExecutor dataLoadExecutor,
		IObjectSelectionManager objectSelectionManager,
		IVersionTracking versionTracking)
		: base(
			hasUserSession, dataActionExecutor, navigator, eventBus, recentScreenManager, favoriteScreenManager,
			timeZoneOffsetProvider, drawingSnapshotProvider, dataLoadExecutor, objectSelectionManager, versionTracking
		)
	{
		// The command argument is a position in the categories list, not a category id.
		CategoryFilterCommand = ReactiveCommand.CreateFromTask<int>(DoUpdateCategorySelectionAsync);
		// Runs only while CanExecuteCommands allows it, through the lockable command wrapper.
		SynchronizeByCategoryCommand = LockableReactiveCommand.CreateFromLockableTask(DoSynchronizeByCategoryAsync, CanExecuteCommands);
	}

	protected override void OnActivated(CompositeDisposable disposables)
	{
		base.OnActivated(disposables);

		// Keeps the refresh-by-category button in step with the selection, on the main thread
		// because it drives UI state.
		this.WhenAnyValue(vm => vm.SelectedCategory)
			.ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(selectedCategoryValue => {
				ShouldDisplayRefreshCategoryCaseButton = CanSynchronizeByCategory(selectedCategoryValue);
			}).DisposeWith(disposables);
	}

	protected override void OnViewAppeared(ViewStateFlags flags)
	{
		base.OnViewAppeared(flags);
		// Collapses the navigation menu each time the view appears, without awaiting the post.
		Utilities.TaskExtensions.RunAndForget(EventBus.Post(new NavigationMenuExpandedEvent(false)));
	}

	protected override async Task<CaseListDataModel?> DoFilterListAsync(DataContext dc, CancellationToken ct = default)
	{
		var result = await base.DoFilterListAsync(dc, ct);

		// shouldUpdateCategories is false only for the pass started by a user category pick, so
		// that pass keeps the current list and the position the user tapped still matches.
		if (shouldUpdateCategories && result?.Categories != null) {
			categories.Set(result.Categories);
		}

		// Clearing first makes the next assignment raise a change even when the restored model is
		// the same one already selected.
		SelectedCategory = null;

		SelectedCategory = RestoreSelectedCategory();
		// Re-arms list refreshing so that later filter passes replace the categories again.
		shouldUpdateCategories = true;

		return result;
	}

	protected override async Task<CaseListDataModel> LoadCaseListAsync(DataContext dc, int page, ExportConfiguration? config, CancellationToken ct)
	{
		IsLoadingMore = true;

		try {
			var result = await (await CreateCaseListModelsActionAsync(dc, page, config, null, ct)).Execute(dc, ct);
			// A negative page is a lookup outside paging, so CurrentPage and CanLoadMore are left
			// as they were.
			if (page < 0) return result!;
			CurrentPage = page;
			// More pages are assumed only after a full page: with PageSize 20, 20 models give true
			// and 13 give false, and a null result gives false.
			CanLoadMore = result?.Models.Count == PageSize;

			return result!;
		} finally {
			IsLoadingMore = false;
		}
	}

	protected override async Task<ICollection<CaseListModel>> LoadCaseListModelsByIdsAsync(DataContext dc, ISet<long> caseIds, CancellationToken ct)
	{
		// Page -1 together with the id set limits the query to those cases; a null result becomes
		// an empty collection.
		var result = await (await CreateCaseListModelsActionAsync(dc, -1, null, caseIds, ct)).Execute(dc, ct);
		return result?.Models ?? [];
	}

	private async Task<GetCaseListModelsAction> CreateCaseListModelsActionAsync(DataContext dc, int page, ExportConfiguration? config, ISet<long>? caseIds, CancellationToken ct)
	{
		// Contract scope comes from an overridable hook, which by default returns the effective
		// contract ids.
		var caseListContractIds = await GetCaseListContractIdsAsync(dc, ct);

		// The query takes a snapshot of the current category list, and a null id set becomes an
		// empty set.
		return new GetCaseListModelsAction(TimeZoneOffsetProvider, Logging.GetLogger<GetCaseListModelsAction>()) {
			HasUserSession = HasUserSession,

			Grouping = Grouping,

			ProductionCellTaskTemplateIds = ProductionCellTaskTemplateIds,
			SystemIds = SystemIds,
			LocationIds = LocationIds,
			SrCategoryIds = SrCategoryIds,
			IncludedSrCategoryIds = IncludedSrCategoryIds,
			ExcludedSrCategoryIds = ExcludedSrCategoryIds,
			SymptomIds = SymptomIds,
			CreatedDays = CreatedDays,
			CreatedDaysCustomDate = CreatedDaysCustomDate,
			UpdatedOnDays = UpdatedOnDays,
			UpdatedOnDaysCustomDate = UpdatedDaysCustomDate,
			ContractIds = caseListContractIds,
			SrStateIds = SrStateIds,
			PriorityIds = PriorityIds,
			AssigneeIds = AssigneeIds,
			CategoryTypes = CategoryTypes,
			HasCategories = true,

			CategoryId = ((BaseCaseListParameter?) ScreenParameter)?.CategoryId,
			Categories = Categories.Items.ToList(),
			DueDate = DueDate,
			SortItem = SortItem,
			SortAscending = SortAscending,
			SearchQuery = SearchQuery,
			Page = page,
			PageSize = PageSize,
			ExportConfig = config,
			FilterByCurrentUserUpdates = ((BaseCaseListParameter?) ScreenParameter)?.FilterByCurrentUserUpdates ?? false,
			LotoMyCaseOwnership = LotoMyCaseOwnership,
			ScopeTotalCountToContractIds = ScopeTotalCountToCaseListContractIds,

			CaseIds = caseIds?.ToHashSet() ?? []
		};
	}

	protected virtual Task<HashSet<long>?> GetCaseListContractIdsAsync(DataContext dc, CancellationToken ct)
		=> Task.FromResult(GetEffectiveContractIds());

	protected virtual bool ScopeTotalCountToCaseListContractIds => false;

	protected override async Task DoDisplayCaseCreationForm(CancellationToken ct = default)
	{
		await EventBus.PostAnalyticsEvent(GetType(), "BaseCaseListViewShowCaseCreationForm");

		// ReturnExisting reuses an already open creation view instead of stacking a second one.
		var options = ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.ReturnExisting);

		// The current category is preselected, and the category chooser is forced open only when
		// nothing is selected.
		await Navigator.Navigate<CaseUpdateViewModel, BaseUpdateViewModel.Parameter>(new BaseUpdateViewModel.Parameter {
			BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty,
			CategoryId = SelectedCategory?.Id,
			ForceShowCategoriesIfPreselected = SelectedCategory == null,
			AllowedManualCaseCategoryIds = AllowedManualCaseCategoryIds,
			ExcludedManualCaseCategoryIds = ExcludedManualCaseCategoryIds
		}, options, ct).AwaitInitialization();
	}

	protected override async Task<ICollection<CaseExportableItemModel>> GetExportableCasesAsync(DataContext dc, ExportConfiguration config, CancellationToken ct)
	{
		var exportableCases = await base.GetExportableCasesAsync(dc, config, ct);

		// Matching is by name, and the entry named AllCategories means no category filter.
		return SelectedCategory is not null && SelectedCategory.Name != AppResources.AllCategories
			? exportableCases.Where(it => it.CategoryName == SelectedCategory.Name).ToList()
			: exportableCases;
	}

	protected override async Task UpdateRecentScreenDataAsync(CancellationToken ct)
	{
		// Before initialization and loading, SelectedCategory is not yet restored, so saving would
		// overwrite the stored category with stale data.
		if (!Initialized || !Loaded) {
			return;
		}

		// Storing the id lets RestoreSelectedCategory reopen the same category next time.
		ScreenParameter!.CategoryId = SelectedCategory?.Id;
		await base.UpdateRecentScreenDataAsync(ct);
	}

	private async Task DoSynchronizeByCategoryAsync(CancellationToken ct = default)
	{
		// The guard is checked again because the session's contracts can change after the button
		// was shown.
		if (!CanSynchronizeByCategory(SelectedCategory)) {

			ShouldDisplayRefreshCategoryCaseButton = false;

			return;
		}

		await EventBus.PostAnalyticsEvent(GetType(), "SynchronizeCasesByCategory");

		var contractSyncIdsToSynchronize = GetSynchronizedContractSyncIdsForCategorySync();

		// With exactly one contract the sync starts directly; otherwise the user picks contracts
		// on a chooser screen.
		if (contractSyncIdsToSynchronize.Count != 1) {
			var result = await Navigator.Navigate<NewContractListViewModel, NewContractListViewModel.Parameter>(
				new NewContractListViewModel.Parameter {
					NewContractSyncIds = contractSyncIdsToSynchronize,
					Title = AppResources.ChooseContractToSynchronize,
					BackStack = ToBackStack()
				},
				ViewPresenterOptionsProvider.GetOptions(), ct);

			// A null navigation result or an empty choice ends the sync without loading.
			if (result is null) {
				return;
			}

			contractSyncIdsToSynchronize = await result.Result;

			if (contractSyncIdsToSynchronize is null || contractSyncIdsToSynchronize.Count == 0) {
				return;
			}
		}

		// FirstOrDefaultAsync yields 0 when the category is missing or has no sync id.
		var behaviorCategoryId = await DataActionExecutor.Run(async (dc, ct) =>
			await dc.Set<SRCategory>()
				.Where(it => it.Id == SelectedCategory!.Id && it.SyncId.HasValue)
				.Select(it => it.SyncId!.Value)
				.FirstOrDefaultAsync(ct), ct);

		// Zero means the category is not known on the server side, so there is nothing to load.
		if (behaviorCategoryId == 0) {
			return;
		}

		var dataLoadConfiguration = new DataLoadConfiguration {
			HasUserSession = HasUserSession,
			DataLoaderType = Utilities.DataLoader.DataLoaderType.ByCategory,
			ContractSyncIdsToLoad = contractSyncIdsToSynchronize,
			CategoryIds = new HashSet<long> { behaviorCategoryId }
		};

		await DataLoadExecutor.RunWithAuthenticationHandler(dataLoadConfiguration, ct);
	}

	private bool CanSynchronizeByCategory(CaseCategoryListModel? category)
		=> category != null
			&& category.Id > 0
			&& GetSynchronizedContractSyncIdsForCategorySync().Count > 0;

	private ISet<long> GetSynchronizedContractSyncIdsForCategorySync()
		=> HasUserSession.UserSession is { } userSession
			? HasUserSession.GetContractSyncIdsForDataLoaderType(userSession.DataLoaderType)
			: new HashSet<long>();

	protected void FilterByCategory()
		=> Utilities.TaskExtensions.RunAndForget(FilterByCategoryAsync());

	private async Task FilterByCategoryAsync(CancellationToken ct = default)
	{
		// Runs a full filter pass through the data action executor; DoFilterListAsync then
		// restores the selection.
		await DataActionExecutor.Run(DoFilterListAsync, ct);
	}

	private async Task DoUpdateCategorySelectionAsync(int position, CancellationToken ct = default)
	{
		// The analytics event is posted even when the position is later rejected.
		EventBus.PostAnalyticsEvent(GetType(), "BasePerCategoryCaseListViewCategoryFilter").RunAndForget();

		if (position < 0 || position >= categories.Count) {
			return;
		}

		var selectedModel = categories.Items.ElementAt(position);

		// Picking the already selected category does nothing, which avoids a redundant reload.
		if (SelectedCategory == selectedModel) {
			return;
		}

		SelectedCategory = selectedModel;
		await UpdateRecentScreenDataAsync(ct);

		// This must be set before FilterByCategory starts, or that pass would replace the list.
		shouldUpdateCategories = false;

		FilterByCategory();
	}

	private CaseCategoryListModel? RestoreSelectedCategory()
	{
		// Falls back to the last category when the stored id is absent or unmatched: stored 7 with
		// ids [1, 2, 3] returns the model with id 3, and an empty list gives null.
		var models = categories.Items.ToList();

		return ScreenParameter?.CategoryId is not null
			? models.FirstOrDefault(model => model.Id == ScreenParameter!.CategoryId!.Value)
				?? models.LastOrDefault()
			: models.LastOrDefault();
	}
}
