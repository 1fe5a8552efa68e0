using System.Drawing;
using System.Reactive.Concurrency;
using DynamicData.PLinq;
using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Page for selecting an item from a list of items.
/// </summary>
public partial class ItemPickerListViewModel : ViewModelWithBackStack<ItemPickerListViewModel.Parameter, HashSet<long>>, IInfiniteScrollLoader
{
	private readonly IAnalyticsManager analyticsManager;

	private const int DisplaySearchBarCount = 15;

	/// <summary>
	/// Continuations run asynchronously so that code awaiting Result does not run inline inside
	/// TrySetResult, which is called from commands and Dispose.
	/// </summary>
	private readonly TaskCompletionSource<HashSet<long>> result = new(TaskCreationOptions.RunContinuationsAsynchronously);

	private HashSet<long> initialSelectedIds;
	private readonly SourceList<PickerItem> items = new();
	protected readonly SourceList<PickerItem> TopItemsSourceList = new();
	private readonly SourceList<long> selectedIdSource = new();

	private IPickerItemLoader itemLoader;
	private int currentPage;
	private int pageSize;

	private ItemPickerViewModel itemPickerViewModel;

	private HashSet<long> defaultIds;

	private List<PickerItem> topItems;
	private List<PickerItem> originalPickerItems;
	private bool isUsingShowMoreLess;
	private bool isShowingMore;
	/// <summary>
	/// Id of the synthetic show more/less row added to the top items. DoToggleSelectionAsync checks
	/// this id before any selection logic, so a real item must never use long.MinValue or tapping
	/// it would toggle the list instead of being selected.
	/// </summary>
	private const long ShowMoreLessPickerItemId = long.MinValue;

	[Reactive]
	private bool showSelectButtonIfItemPreselected;

	[Reactive]
	private bool showCloseButton;

	[Reactive]
	private bool showResetButton;

	[Reactive]
	private bool showClearButton;

	[Reactive]
	private bool showSelectButton;

	[Reactive]
	private bool canLoadMore;

	[Reactive]
	private bool isLoadingMore;

	[Reactive]
	private string searchText;

	[Reactive]
	private bool refreshUiToggle;

	/// <inheritdoc/>
	public override Task<HashSet<long>> Result => result.Task;

	/// <summary>
	/// Gets the items observable source list.
	/// </summary>
	public IObservableList<PickerItem> Items => items;

	/// <summary>
	/// Gets the top items observable source list.
	/// </summary>
	public IObservableList<PickerItem> TopItems => TopItemsSourceList;

	/// <summary>
	/// Gets the ids of the selected items as an observable list.
	/// </summary>
	public IObservableList<long> SelectedItemIds => selectedIdSource;

	/// <summary>
	/// Gets the page title.
	/// </summary>
	public string Title { get; private set; }

	/// <summary>
	/// Gets the section title for picker items.
	/// </summary>
	public string? ItemsTitle { get; protected set; }

	/// <summary>
	/// Gets the section title for top picker items.
	/// </summary>
	public string? TopItemsTitle { get; protected set; }

	/// <summary>
	/// Gets the description text indicating no items exist to select from.
	/// </summary>
	public string NoItemsText { get; private set; }

	/// <summary>
	/// Gets the ids of the selected items.
	/// </summary>
	public HashSet<long> SelectedIds { get; private set; }

	/// <summary>
	/// Gets if a search bar should be displayed.
	/// </summary>
	public bool ShowSearch { get; private set; }

	/// <summary>
	/// Gets if a single value instead of multiple values can be selected.
	/// </summary>
	public bool IsSingleValue { get; private set; }

	/// <summary>
	/// Gets if the selected item can be cleared.
	/// </summary>
	public bool CanClearValue { get; private set; }

	/// <summary>
	/// Gets if the page closes as an item is selected.
	/// </summary>
	public bool SelectOnClose { get; private set; }

	/// <summary>
	/// Gets the command to clear any selected items.
	/// </summary>
	public ReactiveCommand<Unit, Unit> ClearItemsCommand { get; }

	/// <summary>
	/// Gets the command to toggle the selection of an item.
	/// </summary>
	public ReactiveCommand<long, Unit> ToggleSelectionCommand { get; }

	/// <summary>
	/// Gets the command to confirm the items selected.
	/// </summary>
	public ReactiveCommand<Unit, Unit> ConfirmSelectionCommand { get; }

	/// <summary>
	/// Gets the command to reset the items to their defaults.
	/// </summary>
	public ReactiveCommand<Unit, Unit> ResetItemsCommand { get; }

	/// <summary>
	/// Initializes a new instance of the <see cref="ItemPickerListViewModel"/> class.
	/// </summary>
	/// <param name="navigator">The navigator to use.</param>
	/// <param name="analyticsManager">The analytics manager to use.</param>
	public ItemPickerListViewModel(IViewModelNavigator navigator, IAnalyticsManager analyticsManager) : base(navigator)
	{
		this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));

		ClearItemsCommand = ReactiveCommand.Create(DoClearSelection);
		ToggleSelectionCommand = ReactiveCommand.CreateFromTask<long>(DoToggleSelectionAsync);
		ConfirmSelectionCommand = ReactiveCommand.CreateFromTask(DoConfirmSelectionAsync);
		ResetItemsCommand = ReactiveCommand.Create(DoResetItems);
	}

	/// <inheritdoc/>
	public override void SetParameter(Parameter parameter)
	{
		base.SetParameter(parameter);

		Title = parameter.Title;
		ItemsTitle = parameter.ItemsTitle;
		TopItemsTitle = parameter.TopItemsTitle;
		NoItemsText = parameter.NoItemsText ?? AppResources.NoItemsAvailableForSelection;

		SelectedIds = new HashSet<long>(parameter.SelectedIds);

		defaultIds = parameter.DefaultIds?.ToHashSet();
		ShowResetButton = defaultIds is not null;

		// This is a separate copy from SelectedIds, so later edits to the selection leave the set
		// restored by Cancel and CloseWindow unchanged.
		initialSelectedIds = new HashSet<long>(parameter.SelectedIds);
		// Seeds the observable list to match SelectedIds. From here on the two are changed
		// together through the SelectedIds helpers so they stay in step.
		selectedIdSource.AddRange(parameter.SelectedIds);

		isUsingShowMoreLess = parameter.IsUsingShowMoreLess;
		if (!isUsingShowMoreLess)
		{
			// A non-positive page size means no paging, so every item is shown at once; otherwise
			// only the first page is shown and later pages come through LoadMoreAsync. With show
			// more/less on, the list is filled by UpdateItemLists instead.
			items.Set((parameter.PageSize <= 0) ? parameter.Items ?? [] : (parameter.Items ?? []).Take(parameter.PageSize));
		}
		TopItemsSourceList.Set(parameter.TopItems ?? []);
		// The search bar depends on the full item count, not on the first page, so a paged list of
		// 100 items shows search even when only 20 are loaded. More than 15 items are needed.
		ShowSearch = parameter.Items?.Count > DisplaySearchBarCount;

		IsSingleValue = parameter.IsSingleValue;
		CanClearValue = parameter.CanClearValue;
		// Closing on selection only applies off phones. On a phone the close button is always
		// shown, as the next line ensures.
		SelectOnClose = parameter.SelectOnClose && AppDeviceIdiom.IsNotPhone;
		ShowSelectButtonIfItemPreselected = parameter.ShowSelectButtonIfItemPreselected;
		ShowCloseButton = parameter.SelectOnClose is false || AppDeviceIdiom.IsPhone;

		itemPickerViewModel = parameter.ItemPickerViewModel;

		currentPage = parameter.Page;
		pageSize = parameter.PageSize;
		// Without a loader, the given items are searched and paged in memory, so Items must be
		// non-null in that case.
		itemLoader = parameter.ItemLoader ?? new DefaultPickerItemLoader(parameter.Items);
		// A full first page is taken to mean more may follow. With a page size of 20 and 20 items
		// shown, loading more is offered; with 12 shown it is not. A zero page size never loads
		// more.
		CanLoadMore = parameter.PageSize > 0 && items.Count == parameter.PageSize;

		originalPickerItems = parameter.Items ?? [];
		topItems = parameter.TopItems ?? [];

		// The branches are exclusive and checked in order: clear takes priority when closing on
		// selection, then the select button for multi-select or a preselected single value, then a
		// phone-only clear for single values.
		if (SelectOnClose && CanClearValue)
		{
			ShowClearButton = true;
		}
		else if (IsSingleValue is false || (ShowSelectButtonIfItemPreselected && SelectedIds.Any()))
		{
			ShowSelectButton = true;
		}
		else if (AppDeviceIdiom.IsPhone && IsSingleValue && CanClearValue)
		{
			ShowClearButton = true;
		}

		// This runs after topItems, originalPickerItems and pageSize are set, because
		// UpdateItemLists reads all three.
		UpdateItemLists(needsUiRefresh: false);
	}

	/// <inheritdoc/>
	protected override void OnActivated(CompositeDisposable disposables)
	{
		// Null is filtered out so the initial unset search text does not trigger a load. An empty
		// string still reloads, which restores the full list after a search is cleared.
		this.WhenAnyValue(vm => vm.SearchText)
			.Where(vm => vm is not null)
			.ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(_ =>
			{
				UpdateItemList(DisposeToken).RunAndForget();
			}).DisposeWith(disposables);
	}

	/// <inheritdoc/>
	public override void Dispose()
	{
		// Disposing before a result has been given cancels the awaited task, so callers see
		// cancellation rather than waiting forever.
		if (result.Task.IsCompleted is false)
		{
			result.TrySetCanceled();

			// Cancels the preceding item picker
			if (AppDeviceIdiom.IsApple)
			{
				itemPickerViewModel?.Cancel();
			}
		}

		base.Dispose();
	}

	/// <summary>
	/// Returns a null result to the caller.
	/// </summary>
	protected void ReturnNullResult()
	{
		result.TrySetResult(null);
	}

	/// <summary>
	/// Closes the window.
	/// </summary>
	public virtual void CloseWindow()
	{
		if (AppDeviceIdiom.IsAndroidPhone)
		{
			_ = Navigator.Close(this).RunAndForget();
		}

		// On a phone, closing keeps the initial selection if there was one. Otherwise null is
		// returned, meaning nothing was chosen.
		result.TrySetResult(AppDeviceIdiom.IsPhone && initialSelectedIds.Any() ? initialSelectedIds : null);
	}

	/// <summary>
	/// Cancels the page and restores the selection.
	/// </summary>
	public void Cancel()
	{
		// This restores the initial selection to SelectedIds only; selectedIdSource is not updated
		// here.
		SelectedIds = initialSelectedIds;

		if (itemPickerViewModel is null)
		{
			return;
		}

		_ = Navigator.Close(itemPickerViewModel).RunAndForget();
	}

	/// <summary>
	/// Gets more items.
	/// </summary>
	/// <param name="ct">Cancellation token.</param>
	/// <returns>The task representing performing the action.</returns>
	public async Task LoadMoreAsync(CancellationToken ct = default)
	{
		// Guards against overlapping loads from repeated scroll triggers, which would otherwise
		// request the same page twice.
		if (CanLoadMore is false || IsLoadingMore)
		{
			return;
		}

		IsLoadingMore = true;

		// With no paging, page 0 is requested again. In practice this does not happen, because
		// CanLoadMore is never true when the page size is zero.
		int nextPage = (pageSize > 0) ? currentPage + 1 : 0;

		try
		{
			var pageResult = await itemLoader.LoadItemsAsync(nextPage, pageSize, SearchText, ct);
			items.AddRange(pageResult);

			// The page counter moves forward only after a successful load, so a failed or
			// cancelled load asks for the same page next time.
			currentPage = nextPage;
			CanLoadMore = (pageSize > 0) && pageResult.Count == pageSize;

			SetNeedsUiRefresh();
		}
		finally
		{
			IsLoadingMore = false;
		}
	}

	private async Task UpdateItemList(CancellationToken ct)
	{
		// In show more/less mode with no search text, the list comes from the in-memory original
		// items rather than the loader.
		if (string.IsNullOrWhiteSpace(SearchText) && isUsingShowMoreLess)
		{
			UpdateItemLists(needsUiRefresh: true);
			return;
		}

		// search or refresh
		var query = SearchText;
		var filtered = await itemLoader.LoadItemsAsync(0, pageSize, query, ct);

		// Results for search text that has since changed are dropped.
		if (query != SearchText)
		{
			return;
		}

		// Update observable
		items.Set(filtered);

		// Set up for incremental loading
		currentPage = 0;
		CanLoadMore = (pageSize > 0) && filtered.Count == pageSize;

		SetNeedsUiRefresh();
	}

	private void ReturnResult()
	{
		if (AppDeviceIdiom.IsAndroidPhone)
		{
			_ = Navigator.Close(this).RunAndForget();
		}

		// TrySetResult makes later attempts to return a result do nothing once one has been given.
		result.TrySetResult(SelectedIds);
	}

	private void SelectedIdsAdd(long id)
	{
		// Only ids that were actually added or removed are passed to the observable list, so it
		// never holds duplicates and no change is sent for an id that was not there.
		if (SelectedIds.Add(id))
		{
			selectedIdSource.Add(id);
		}
	}

	private void SelectedIdsRemove(long id)
	{
		if (SelectedIds.Remove(id))
		{
			selectedIdSource.Remove(id);
		}
	}

	private void SelectedIdsClear()
	{
		SelectedIds.Clear();
		selectedIdSource.Clear();
	}

	private void SetNeedsUiRefresh()
	{
		// Flipping the flag raises a property change so the view redraws even when no bound value
		// actually changed.
		RefreshUiToggle = RefreshUiToggle is false;
	}

	private async Task DoConfirmSelectionAsync(CancellationToken ct = default)
	{
		await analyticsManager.Add(GetType(), "ItemPickerListViewConfirmSelection", nameof(DoConfirmSelectionAsync), null);

		ReturnResult();

		if (SelectOnClose is false || itemPickerViewModel is null)
		{
			return;
		}

		await Navigator.Close(itemPickerViewModel, null, ct);
	}

	private async Task DoToggleSelectionAsync(long id, CancellationToken ct = default)
	{
		_ = analyticsManager.Add(GetType(), "ItemPickerListViewToggleSelection", nameof(DoToggleSelectionAsync), null).RunAndForget();

		if (id == ShowMoreLessPickerItemId)
		{
			DoHandleShowMoreLessPickerItemSelection();
			return;
		}

		if (IsSingleValue)
		{
			// A single-value picker replaces the selection with the tapped id and confirms right
			// away, so one tap closes the picker.
			SelectedIdsClear();
			SelectedIdsAdd(id);
			await DoConfirmSelectionAsync(ct);
		}
		else if (SelectedIds.Contains(id))
		{
			SelectedIdsRemove(id);
		}
		else
		{
			SelectedIdsAdd(id);
		}
	}

	private void DoClearSelection()
	{
		_ = analyticsManager.Add(GetType(), "ItemPickerListViewClearItems", nameof(DoClearSelection), null).RunAndForget();

		SelectedIdsClear();
		ResetDatePickerItems();

		if (AppDeviceIdiom.IsPhone)
		{
			ReturnResult();
		}
	}

	private void DoResetItems()
	{
		_ = analyticsManager.Add(GetType(), "ItemPickerListViewResetItems", nameof(DoResetItems), null).RunAndForget();

		SelectedIdsClear();

		if (defaultIds is not null && defaultIds.Any())
		{
			// A fresh copy is used so that later toggles do not change defaultIds.
			SelectedIds = defaultIds.ToHashSet();
			selectedIdSource.Set(defaultIds);
		}

		ResetDatePickerItems();

		if (AppDeviceIdiom.IsPhone)
		{
			ReturnResult();
		}
	}

	private void ResetDatePickerItems()
	{
		foreach (var item in items.Items)
		{
			if (item is DatePickerItem datePickerItem)
			{
				// Date entries keep their own value outside SelectedIds, so clearing or resetting
				// must also clear their dates.
				datePickerItem.CurrentDate = null;
			}
		}
	}

	private void DoHandleShowMoreLessPickerItemSelection()
	{
		isShowingMore = isShowingMore is false;
		UpdateItemLists(needsUiRefresh: true);
	}

	private void UpdateItemLists(bool needsUiRefresh)
	{
		// Without show more/less the list is left as it is. With no top items the toggle row is
		// never added and every original item is shown.
		if (isUsingShowMoreLess is false)
		{
			return;
		}

		if (topItems.Count == 0)
		{
			items.Set(originalPickerItems);
			if (needsUiRefresh)
			{
				SetNeedsUiRefresh();
			}

			return;
		}

		var updatedTopItems = topItems.ToList();
		// The toggle row is always appended last, and its label reflects the current state.
		updatedTopItems.Add(new PickerItem(ShowMoreLessPickerItemId, isShowingMore ? AppResources.ShowLess : AppResources.ShowMore));
		TopItemsSourceList.Set(updatedTopItems);

		// When collapsed, only the top items are visible. When expanded, all the original items
		// are shown, as paging does not apply in this mode.
		IEnumerable<PickerItem> visibleItems = isShowingMore is false
			? Array.Empty<PickerItem>()
			: originalPickerItems;
		items.Set(visibleItems);

		// An active search replaces the expanded list with the loader's results. That path does
		// its own UI refresh, so this one returns early.
		if (string.IsNullOrWhiteSpace(SearchText) is false)
		{
			_ = UpdateItemList(DisposeToken).RunAndForget();
			return;
		}

		if (needsUiRefresh)
		{
			SetNeedsUiRefresh();
		}
	}

	/// <summary>
	/// Selection picker item.
	/// </summary>
	/// <param name="id">The identifier.</param>
	/// <param name="name">The name of the item.</param>
	/// <param name="description">The description of the item.</param>
	/// <param name="statusArgbColor">The item status color in Argb format.</param>
	public class PickerItem(long id, string name, string? description, int? statusArgbColor)
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PickerItem"/> class.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <param name="name">The name of the item.</param>
		/// <param name="description">The description of the item.</param>
		public PickerItem(long id, string name, string? description)
			: this(id, name, description, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PickerItem"/> class.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <param name="name">The name of the item.</param>
		public PickerItem(long id, string name)
			: this(id, name, null, null)
		{
		}

		/// <summary>
		/// Gets the identifier.
		/// </summary>
		public long Id { get; } = id;

		/// <summary>
		/// Gets the name of the item.
		/// </summary>
		public string Name { get; } = name;

		/// <summary>
		/// Gets the description of the item.
		/// </summary>
		public string? Description { get; } = description;

		/// <summary>
		/// Gets the item status color in Argb format.
		/// </summary>
		public int? StatusArgbColor { get; } = statusArgbColor;

		/// <summary>
		/// Selects the picker items from the source collection using the specified selectors.
		/// </summary>
		/// <typeparam name="T">The type of elements in the source collection.</typeparam>
		/// <param name="source">The collection of items to transform into picker items.</param>
		/// <param name="idSelector">A function to select the unique identifier for each item.</param>
		/// <param name="nameSelector">A function to select the name for each item.</param>
		/// <param name="statusArgbColorSelector">An optional function to select the status color for each item.</param>
		/// <returns>
		/// A list of <see cref="PickerItem"/> objects created from the source collection.
		/// </returns>
		public static List<PickerItem> From<T>(IEnumerable<T> source, Func<T, long> idSelector, Func<T, string> nameSelector, Func<T, int?>? statusArgbColorSelector = null)
		{
			return source.Select(item => new PickerItem(idSelector(item), nameSelector(item), null, statusArgbColorSelector?.Invoke(item))).ToList();
		}
	}

	/// <summary>
	/// Picker item for dates.
	/// </summary>
	/// <remarks>
	/// The setter after construction is for allowing the page to reset the picker, specifically for iOS.
	/// </remarks>
	/// <param name="id">The identifier.</param>
	/// <param name="name">The name of the item.</param>
	/// <param name="description">The description of the item.</param>
	/// <param name="currentDate">The current datetime value.</param>
	/// <param name="dateSelectedAction">The action to perform when the date is selected.</param>
	public sealed class DatePickerItem(long id, string name, string? description, DateTime? currentDate, Action<DateTime?>? dateSelectedAction)
		: PickerItem(id, name, description)
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DatePickerItem"/> class.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <param name="name">The name of the item.</param>
		/// <param name="currentDate">The current datetime value.</param>
		/// <param name="dateSelectedAction">The action to perform when the date is selected.</param>
		public DatePickerItem(long id, string name, DateTime? currentDate, Action<DateTime?>? dateSelectedAction)
			: this(id, name, null, currentDate, dateSelectedAction)
		{
		}

		/// <summary>
		/// Gets or sets the current datetime value.
		/// </summary>
		public DateTime? CurrentDate { get; set; } = currentDate;

		/// <summary>
		/// Gets the action to perform when the date is selected.
		/// </summary>
		public Action<DateTime?>? DateSelectedAction { get; } = dateSelectedAction;
	}

	private sealed class DefaultPickerItemLoader : IPickerItemLoader
	{
		private readonly ICollection<PickerItem> items;

		public DefaultPickerItemLoader(ICollection<PickerItem> items)
		{
			this.items = items ?? throw new ArgumentNullException(nameof(items));
		}

		public Task<ICollection<PickerItem>> LoadItemsAsync(int page, int pageSize, string? query, CancellationToken ct = default)
		{
			ct.ThrowIfCancellationRequested();

			IEnumerable<PickerItem> result = items.AsEnumerable();
			if (string.IsNullOrEmpty(query) is false)
			{
				// Matching ignores case and checks the name only. Items with a null name never
				// match a non-empty query.
				result = result.Where(it => it.Name is not null && it.Name.Contains(query, StringComparison.OrdinalIgnoreCase));
			}

			if (page >= 0 && pageSize > 0)
			{
				// Page and size give a window: page 2 with size 20 skips 40 items and takes the
				// next 20. A zero page size returns all matches.
				result = result.Skip(page * pageSize).Take(pageSize);
			}

			// The result is copied to an array, so later changes to the source list do not affect
			// pages already returned.
			return Task.FromResult<ICollection<PickerItem>>(result.ToArray());
		}
	}

	/// <summary>
	/// Parameter for going to the <see cref="ItemPickerListViewModel"/>.
	/// </summary>
	public sealed class Parameter : ViewModelBackStackParameter, IPageable
	{
		/// <summary>
		/// Gets the page title.
		/// </summary>
		public string Title { get; init; }

		/// <summary>
		/// Gets the section title for picker items.
		/// </summary>
		public string? ItemsTitle { get; init; }

		/// <summary>
		/// Gets the section title for top picker items.
		/// </summary>
		public string? TopItemsTitle { get; init; }

		/// <summary>
		/// Gets the description text indicating no items exist to select from.
		/// </summary>
		public string NoItemsText { get; init; }

		/// <summary>
		/// Gets the ids of the selected items.
		/// </summary>
		public HashSet<long> SelectedIds { get; init; }

		/// <summary>
		/// Gets the ids of the default items.
		/// </summary>
		public HashSet<long>? DefaultIds { get; init; }

		/// <summary>
		/// Gets the items to select from. 
		/// </summary>
		/// <remarks>
		/// Required when <see cref="ItemLoader"/> is null.
		/// </remarks>
		public List<PickerItem> Items { get; init; }

		/// <summary>
		/// Gets the common top items to select from. 
		/// </summary>
		public List<PickerItem> TopItems { get; init; }

		/// <summary>
		/// Gets if a single value instead of multiple values can be selected.
		/// </summary>
		public bool IsSingleValue { get; init; }

		/// <summary>
		/// Gets if the selected item can be cleared.
		/// </summary>
		public bool CanClearValue { get; init; }

		/// <summary>
		/// Gets if the page closes as an item is selected.
		/// </summary>
		public bool SelectOnClose { get; init; }

		/// <summary>
		/// Gets if the select button should be displayed if an item is preselected.
		/// </summary>
		public bool ShowSelectButtonIfItemPreselected { get; init; }

		/// <summary>
		/// Gets or sets the item picker view model.
		/// </summary>
		/// <remarks>
		/// Allows this view model to close or cancel the preceding <see cref="ItemPickerViewModel"/> after making a selection.
		/// </remarks>
		public ItemPickerViewModel ItemPickerViewModel { get; set; }

		/// <summary>
		/// Gets the location of the button used to pop up the modal item picker.
		/// </summary>
		/// <remarks>
		/// This is used by iOS.
		/// </remarks>
		public Point PickerButtonLocation { get; init; }

		/// <summary>
		/// Gets or sets the page number for incremental loading.
		/// </summary>
		/// <remarks>
		/// This is zero-based.
		/// </remarks>
		public int Page { get; set; }

		/// <summary>
		/// Gets the page size for incremental loading.
		/// </summary>
		/// <remarks>
		/// If using <see cref="ItemLoader"/>, then pageSize will be passed to the LoadItemsAsync method.
		/// This value will be ignored if IsUsingShowMoreLess is true.
		/// </remarks>
		public int PageSize { get; init; }

		/// <summary>
		/// Gets or sets the item picker loader for incremental loading.
		/// </summary>
		/// <remarks>
		/// If null, then all list items will simply be searched through on the device.
		/// This value will be ignored if IsUsingShowMoreLess is true.
		/// </remarks>
		public IPickerItemLoader? ItemLoader { get; set; }

		/// <summary>
		/// Gets if the show more/less getaround is being used for picker items selection.
		/// </summary>
		public bool IsUsingShowMoreLess { get; init; }
	}

	/// <summary>
	/// Contract for an incremental loading source that can fetch a page of <see cref="PickerItem"/> items.
	/// </summary>
	public interface IPickerItemLoader
	{
		/// <summary>
		/// Asynchronously loads a page of picker items using a zero-based <paramref name="page"/> index.
		/// Implementations should return up to <paramref name="pageSize"/> items for the given <paramref name="query"/>;
		/// when the returned collection's count is less than <paramref name="pageSize"/>, the caller may treat it as the end of the data.
		/// </summary>
		/// <param name="page">The zero-based page number to load.</param>
		/// <param name="pageSize">The number of items to request for the page. If 0, then all items are expected to be returned.</param>
		/// <param name="query">The optional search query to filter items by name (implementation-defined).</param>
		/// <param name="ct">A cancellation token for canceling the load.</param>
		/// <returns>A task producing a collection of <see cref="PickerItem"/> containing the requested page.</returns>
		Task<ICollection<PickerItem>> LoadItemsAsync(int page, int pageSize, string? query, CancellationToken ct = default);
	}
}
