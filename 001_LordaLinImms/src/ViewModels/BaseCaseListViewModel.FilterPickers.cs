/*
 * Builds the filter pickers of a case list screen and the session-cached queries behind them: SR
 * states reachable through filtered categories and contracts, and the user list for pickers. Each
 * picker handler posts an analytics event, shows a picker seeded with the current selection, and
 * stores the chosen ids in a filter property. A fire-and-forget data action, bound to
 * DisposeToken, then recomputes the matching button title and calls DoFilterListAsync so the list
 * reflects the new filter. Cached results are keyed per session, so repeated calls with the same
 * filter sets reuse one query.
 */
using Microsoft.Extensions.Caching.Memory;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseCaseListViewModel<TParameter> : ScreenViewModelWithContractFilter<TParameter>, IViewModelWithEntityDetails, IInfiniteScrollLoader, IExportableListViewModel
	where TParameter : BaseCaseListParameter, new()
{
	protected static async Task<IList<SRState>> QueryStatesAsync(DataContext dc, ICollection<long> contractIds, ICollection<MaintenanceCategoryType> categoryTypes, ICollection<long> includedSrCategoryIds, ICollection<long> excludedSrCategoryIds, CancellationToken ct = default)
	{
		// Cache is session-lived because this state lookup is reused during the current Case UI workflow.
		ISessionMemoryCache cache = SessionMemoryCache.Default;
		// The key sorts each collection and joins it with ':', so the same sets in any order share
		// an entry, e.g. contract ids {5, 2} give "2:5". A null collection gives the same empty
		// segment as an empty one.
		return await cache.GetOrCreateAsync(CacheKey.For(typeof(BaseCaseListViewModel<TParameter>), nameof(QueryStatesAsync), string.Join(':', categoryTypes?.OrderBy(it => it).Select(it => (int)it) ?? []), string.Join(':', contractIds?.OrderBy(it => it) ?? Enumerable.Empty<long>()), string.Join(':', includedSrCategoryIds?.OrderBy(it => it) ?? Enumerable.Empty<long>()), string.Join(':', excludedSrCategoryIds?.OrderBy(it => it) ?? Enumerable.Empty<long>())), async entry =>
		{
			entry.WithProlongedExpiration();

			// Keyed by id so states found in several contract chunks merge into one entry;
			// Distinct only removes duplicates within a single chunk's query.
			Dictionary<long, SRState> statesById = [];
			// Each requested category SQL parameter also repeats once per contract chunk, so
			// reserve those fixed parameters before filling the remaining SQLite budget with
			// SR.ContractId values.
			int fixedParameterCount = (categoryTypes?.Count ?? 0) + (includedSrCategoryIds?.Count ?? 0) + (excludedSrCategoryIds?.Count ?? 0);
			// With no contract ids a single empty chunk runs the query once, and the SR filter
			// treats an empty chunk as no contract restriction. Passing the fixed count lets the
			// chunker keep each query within the parameter budget.
			foreach (var contractIdChunk in contractIds is { Count: > 0 }
				? SqliteParameterChunker.Chunk(contractIds, fixedParameterCount)
				: [[]])
			{
				// Checked before each chunk so a cancelled lookup stops issuing further queries.
				ct.ThrowIfCancellationRequested();

				// A null or empty type, include or exclude set disables that filter. Matching
				// categories are joined to SRs of this chunk, their non-null state ids are joined
				// to states with Logicals loaded, and the result is read without tracking.
				var states = await dc.Set<SRCategory>()
					.Where(category => categoryTypes == null || categoryTypes.Count == 0 || category.Type.HasValue && categoryTypes.Contains(category.Type.Value))
					.Where(category => includedSrCategoryIds == null || includedSrCategoryIds.Count == 0 || includedSrCategoryIds.Contains(category.Id))
					.Where(category => excludedSrCategoryIds == null || excludedSrCategoryIds.Count == 0 || !excludedSrCategoryIds.Contains(category.Id))
					.Join(
						dc.Set<SR>().Where(sr => contractIdChunk.Count == 0 || sr.ContractId.HasValue && contractIdChunk.Contains(sr.ContractId.Value)),
						category => category.Id,
						sr => sr.CategoryId,
						(_, sr) => sr.StateId
					)
					.Where(it => it.HasValue)
					.Join(
						dc.Set<SRState>().Include(it => it.Logicals),
						stateId => stateId,
						state => state.Id,
						(_, state) => state
					)
					.Distinct()
					.AsNoTracking()
					.ToListAsync(ct);

				foreach (var state in states)
				{
					// Session cache may contain detached instances from multiple cache keys; never overwrite
					// an already-seen state with a non-tracked duplicate.
					statesById.TryAdd(state.Id, state);
				}
			}

			// Sorting happens after merging because per-chunk order would not survive the
			// dictionary.
			return statesById.Values
				.OrderBy(it => it.Order)
				.ToList();
		});
	}

	private static async Task<List<ItemPickerListViewModel.PickerItem>> GetUsersAsync(
		DbContext dc,
		ICollection<long> contractIds,
		CancellationToken ct)
	{
		ISessionMemoryCache cache = SessionMemoryCache.Default;
		// The entry is stored under the sorted contract-id key, but the query itself receives only
		// the context and token.
		return await cache.GetOrCreateAsync(CacheKey.For(typeof(BaseCaseListViewModel<TParameter>), nameof(GetUsersAsync), string.Join(':', contractIds?.OrderBy(it => it) ?? Enumerable.Empty<long>())), async entry =>
		{
			entry.WithProlongedExpiration();

			return await dc.GetUsersForItemPickerListAsync(ct);
		});
	}

	private static string TimeSpanToString(long timeSpan)
	{
		// Only the day counts 1, 7 and 30 have labels; any other value yields an empty string.
		return timeSpan switch
		{
			1 => AppResources.Last24Hours,
			7 => AppResources.Last7Days,
			30 => AppResources.Last30Days,
			_ => string.Empty
		};
	}

	private async Task DoShowGroupingPickerAsync(CancellationToken ct)
	{
		await EventBus.PostAnalyticsEvent(GetType(), "CaseListViewShowGroupingPicker");

		// The label for My depends on whether My ownership also covers created or watched cases.
		List<ItemPickerListViewModel.PickerItem> pickerItems =
		[
			new((long)EntityGrouping.My, LotoMyCaseOwnership.IncludesCreatedOrWatchedCases() ? AppResources.My : AppResources.AssignedToMe),
			new((long)EntityGrouping.Initiated, AppResources.InitiatedByMe),
			new((long)EntityGrouping.Watching, AppResources.Watching),
			new((long)EntityGrouping.All, AppResources.All),
		];

		// Single-value and not clearable, so one id is expected; FirstOrDefault turns an empty
		// result into 0.
		long pickedValue = (await PickerFilterSelectionResolver.GetFilterSelectionsAsync(Navigator, new()
		{
			Title = AppResources.Grouping,
			SelectedIds = [(long)Grouping],
			Items = pickerItems,
			IsSingleValue = true,
			CanClearValue = false,
			AccessibilityIdentifier = AppConstants.CaseListGroupingFilterButtonIdentifier
		}, ct)).FirstOrDefault();

		// Any id that does not match one of the four groupings throws.
		Grouping = pickedValue switch
		{
			(long)EntityGrouping.My => EntityGrouping.My,
			(long)EntityGrouping.Initiated => EntityGrouping.Initiated,
			(long)EntityGrouping.Watching => EntityGrouping.Watching,
			(long)EntityGrouping.All => EntityGrouping.All,
			_ => throw new ArgumentOutOfRangeException()
		};

		// Saved before the refresh so the stored grouping matches the list being loaded.
		SaveGroupingIfPersistent(Grouping);

		// Runs on DisposeToken rather than ct, so the refresh is bound to the view model's
		// lifetime and not to the picker call. The title is updated before filtering.
		_ = DataActionExecutor.Run(async (dc, ct) =>
		{
			await UpdateGroupingButtonTitle(dc, ct);
			await DoFilterListAsync(dc, ct);
		}, DisposeToken).RunAndForget();
	}

	private async Task UpdateGroupingButtonTitle(DataContext dc, CancellationToken ct)
	{
		string button_title = Grouping.GroupingToReadableString();
		// An empty readable name keeps the previous title.
		GroupingButtonTitle = string.IsNullOrEmpty(button_title) ? GroupingButtonTitle : button_title;

		// Switching to My clears any assignee filter and resets the assignee button title to match
		// the empty selection.
		if (Grouping == EntityGrouping.My)
		{
			AssigneeIds = [];
			AssigneeButtonTitle = await PickerTitleResolver.GetButtonTitle<User>(dc, AssigneeIds, "Assignee", AppResources.Users, false, ct);
		}
	}

	private Task DoShowContractPickerAsync(CancellationToken ct)
	{
		// The shared helper handles the picker flow. Items come from DoGetContractsAsync sorted by
		// name, and DefaultContractIds is passed as the default selection.
		return this.ShowPickerWithDbQueryAsync<Contract>(
			analyticsEvent: "BaseCaseListViewShowContractPicker",
			titleKey: "Contract",
			pluralLabel: AppResources.Contracts,
			accessibilityId: AppConstants.CaseListContractFilterButtonIdentifier,
			currentSelection: ContractIds,
			getItems: async (dc, ct) =>
			{
				var allContracts = await DoGetContractsAsync(ct);

				// With no contracts the picker gets no items and a warning is logged.
				if (allContracts.Count == 0)
				{
					Logger.LogWarning("Contracts not found");
					return [];
				}

				return allContracts
					.OrderBy(it => it.Name)
					.Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name))
					.ToList();
			},
			updateSelection: ids => ContractIds = ids,
			updateButtonTitle: title => ContractButtonTitle = title,
			refreshList: DoFilterListAsync,
			defaultIds: DefaultContractIds,
			ct: ct);
	}


	private async Task DoShowSystemPickerAsync(CancellationToken ct)
	{
		await EventBus.PostAnalyticsEvent(GetType(), "BaseCaseListViewShowSystemPicker");

		var parameter = new ItemHierarchicalPickerListViewModel.Parameter
		{
			Title = "System",
			SelectedIds = SystemIds,
			SelectOnClose = true,
		};

		var options = ViewPresenterOptionsProvider.GetOptions(null, AppConstants.CaseListSystemFilterButtonIdentifier);
		var vm = await Navigator.Navigate<SystemPickerViewModel, ItemHierarchicalPickerListViewModel.Parameter>(parameter, options, ct);
		// Closing without a view model or without a result leaves the system filter untouched.
		if (vm == null) return;
		if (await vm.Result is not { } selectedIds) return;

		_ = DataActionExecutor.Run(async (dc, ct) =>
		{
			// The property is assigned inside the data action, so it changes only once that action
			// runs.
			SystemIds = selectedIds;

			var buttonTitle = await PickerTitleResolver.GetButtonTitle<Device>(dc, SystemIds, "System", AppResources.Systems, false, ct);
			SystemButtonTitle = buttonTitle;

			await DoFilterListAsync(dc, ct);
		}, DisposeToken).RunAndForget();
	}

	private async Task DoShowLocationPickerAsync(CancellationToken ct)
	{
		await EventBus.PostAnalyticsEvent(GetType(), "BaseCaseListViewShowLocationPicker");

		var parameter = new ItemHierarchicalPickerListViewModel.Parameter
		{
			Title = "Location",
			SelectedIds = LocationIds,
			Context = new LocationPickerContext() { Category = LocationCategory.Service },
			SelectOnClose = true,
		};

		var options = ViewPresenterOptionsProvider.GetOptions(null, AppConstants.CaseListLocationFilterButtonIdentifier);
		var vm = await Navigator.Navigate<LocationPickerViewModel, ItemHierarchicalPickerListViewModel.Parameter>(parameter, options, ct);
		if (vm == null) return;
		// A missing view model or null result leaves the location filter unchanged.
		if (await vm.Result is not { } selectedIds) return;

		_ = DataActionExecutor.Run(async (dc, ct) =>
		{
			LocationIds = selectedIds;

			var buttonTitle = await PickerTitleResolver.GetButtonTitle<Location>(dc, LocationIds, "Location", AppResources.Locations, false, ct);
			LocationButtonTitle = buttonTitle;

			await DoFilterListAsync(dc, ct);
		}, DisposeToken).RunAndForget();
	}


	private async Task DoShowCategoryPickerAsync(CancellationToken ct)
	{
		await EventBus.PostAnalyticsEvent(GetType(), "BaseCaseListViewShowCategoryPicker");

		List<ItemPickerListViewModel.PickerItem> items = [];

		// Awaited with the caller's token, unlike the later refreshes, because the items must
		// exist before the picker opens.
		await DataActionExecutor.Run(async (dc, ct) =>
		{
			items = await GetSrCategoryPickerItemsAsync(dc, ct);
		}, ct);

		HashSet<long> selectedIds = await PickerFilterSelectionResolver.GetFilterSelectionsAsync(
			Navigator,
			new()
			{
				Title = "Category",
				SelectedIds = SrCategoryIds,
				Items = items,
				AccessibilityIdentifier = AppConstants.CaseListCategoryFilterButtonIdentifier
			},
			ct);

		// The returned set is stored directly, with no early return for a missing result.
		SrCategoryIds = selectedIds;

		_ = DataActionExecutor.Run(async (dc, ct) =>
		{
			string buttonTitle = await PickerTitleResolver.GetButtonTitle<SRCategory>(dc, SrCategoryIds, "Category", AppResources.Categories, false, ct);
			CategoryButtonTitle = buttonTitle;

			await DoFilterListAsync(dc, ct);
		}, DisposeToken).RunAndForget();
	}

	private async Task DoShowSymptomPickerAsync(CancellationToken ct)
	{
		await EventBus.PostAnalyticsEvent(GetType(), "BaseCaseListViewShowSymptomPicker");

		var parameter = new SymptomPickerListViewModel.Parameter
		{
			Title = "Issue",
			SelectedIds = SymptomIds,
			SelectOnClose = true,
			IsOnlyLeafItemSelectable = true,
			BeingUsedInFilter = true,
		};

		var options = ViewPresenterOptionsProvider.GetOptions(null, AppConstants.CaseListSymptomFilterButtonIdentifier);
		var vm = await Navigator.Navigate<SymptomPickerViewModel, SymptomPickerListViewModel.Parameter>(parameter, options, ct);
		if (vm == null) return;
		// A missing view model or null result leaves the symptom filter unchanged.
		if (await vm.Result is not { } selectedIds) return;

		_ = DataActionExecutor.Run(async (dc, ct) =>
		{
			SymptomIds = selectedIds;

			var buttonTitle = await PickerTitleResolver.GetButtonTitle<Symptom>(dc, SymptomIds, "Issue", AppResources.Issues, false, ct);
			SymptomButtonTitle = buttonTitle;

			await DoFilterListAsync(dc, ct);
		}, DisposeToken).RunAndForget();
	}

}
