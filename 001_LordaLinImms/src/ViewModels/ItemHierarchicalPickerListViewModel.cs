/*
 * A base view-model for picking one or many ids from a hierarchy of items: it shows one level at a
 * time, drills into children, climbs back up, filters by search text and hands the chosen id set
 * back through an awaitable Result. Subclasses provide the items, names, parent lookups and
 * selection sets through the abstract async methods, while this base keeps SelectedIds, ParentId
 * and the PickerItems list. SetParameter must run before Initialize, which picks the starting
 * level and loads the first list. A long flag keeps full list reloads and single-row refreshes
 * from running at the same time. IdTree counts selected descendants by sorting entries by path
 * string and binary-searching the block of paths that share a prefix.
 */
using System.Collections;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

#pragma warning disable MA0104

public abstract partial class ItemHierarchicalPickerListViewModel
    : ViewModelWithBackStack<ItemHierarchicalPickerListViewModel.Parameter,
        HashSet<long>>
{
    protected readonly IDataActionExecutor DataActionExecutor;

    private readonly IAnalyticsManager analyticsManager;

    /// <summary>
    /// Completes at most once, with SelectedIds on confirm, null on CloseWindow, or cancelled on
    /// Dispose. RunContinuationsAsynchronously keeps awaiting callers from running inline inside
    /// TrySetResult.
    /// </summary>
    private readonly TaskCompletionSource<HashSet<long>?> result = new (TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// One observable gates all five commands together, so they can only be enabled or disabled as
    /// a group.
    /// </summary>
    private readonly BehaviorSubject<bool> canExecuteCommands = new(true);
    private ItemHierarchicalPickerViewModel? itemHierarchicalPickerViewModel;
    /// <summary>
    /// Belongs to the latest item tap. A new tap cancels it so the earlier tap skips its row
    /// refresh.
    /// </summary>
    private CancellationTokenSource? selectionTokenSource;

    private string baseTitle = null!;
    /// <summary>
    /// 0 means free and 1 means busy. UpdateItemListAsync and UpdateItemAsync take it with
    /// CompareExchange, and a caller that finds it busy returns without doing any work.
    /// </summary>
    private long mutex;

    /// <summary>
    /// The rows the view binds to through Items. Each reload replaces the whole contents with Set.
    /// </summary>
    protected readonly SourceList<PickerItem> PickerItems = new ();
    protected bool CanSelectChildren { get; private set; } = true;

    /// <summary>
    /// Id whose children are being shown. GoBackAsync treats null as the top level, where going
    /// back leaves the picker.
    /// </summary>
    protected long? ParentId;
    protected object? Context;
    /// <summary>
    /// When true, GetParentIdAsync also walks through disabled entities.
    /// </summary>
    protected bool BeingUsedInFilter;

    [Reactive]
    private bool showBack;

    [Reactive]
    private bool selectEnabled = true;

    [Reactive]
    private bool showCloseButton;

    [Reactive]
    private string title = null!;

    [Reactive]
    private string searchText = null!;

    [Reactive]
    private bool isLoading;

    /// <summary>
    /// Throws on a null executor or analytics manager. Each command wraps one private async method
    /// and is gated by canExecuteCommands.
    /// </summary>
    protected ItemHierarchicalPickerListViewModel(
        IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IAnalyticsManager analyticsManager)
        : base(navigator)
    {
        DataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));

        SelectItemCommand = LockableReactiveCommand.CreateFromLockableTask<PickerItem>(
            async (item, ct) => await ItemButtonTappedAsync(item, ct),
            canExecute: canExecuteCommands);

        ExpandItemCommand = LockableReactiveCommand.CreateFromLockableTask<PickerItem>(
            async (item, ct) => await ExpandItemAsync(item, ct),
            canExecute: canExecuteCommands);

        GoBackCommand = LockableReactiveCommand.CreateFromLockableTask(
            async ct => await GoBackAsync(ct),
            canExecute: canExecuteCommands);

        ClearItemsCommand = LockableReactiveCommand.CreateFromLockableTask(
            async ct => await ClearItemsAsync(ct),
            canExecute: canExecuteCommands);

        ConfirmSelectionCommand = LockableReactiveCommand.CreateFromLockableTask(
            async ct => await DoConfirmSelectionAsync(ct), canExecute: canExecuteCommands);
    }

    protected abstract Task<string> GetSelectedItemNameAsync(CancellationToken ct);
    protected abstract Task<List<PickerItem>> GetPickerItemsAsync(CancellationToken ct);
    protected abstract Task<PickerItem> GetPickerItemAsync(PickerItem item, CancellationToken ct);
    /// <summary>
    /// SelectItemAsync uses the returned set as the ids toggled by one multi-value tap. An empty
    /// set from a selectable item falls back to that item alone.
    /// </summary>
    protected abstract Task<HashSet<long>> GetSelectionIdsAsync(long? parentId, CancellationToken ct);
    protected abstract Task<long?> GetParentIdAsync(long? id, CancellationToken ct);
    /// <summary>
    /// Decides whether expanding an item drills into it or, in single-value mode, selects it
    /// instead.
    /// </summary>
    protected abstract Task<bool> CanNavigateToIdAsync(long id, CancellationToken ct);
    public override Task<HashSet<long>?> Result => result.Task;

    public static string NoItemsText => AppResources.NoItemsAvailableForSelection;

    /// <summary>
    /// The same set instance passed in Parameter, changed in place, so the caller's set changes
    /// too. Code below dereferences it with !, so it must be non-null.
    /// </summary>
    public HashSet<long>? SelectedIds { get; private set; }
    public IObservableList<PickerItem> Items => PickerItems;
    protected bool IsOnlyLeafItemSelectable { get; private set; }

    public bool IsSingleValue { get; private set; }

    public bool ForceSelection { get; private set; }

    public bool SelectOnClose { get; private set; }
    public bool ShowSelectButtonIfItemPreselected { get; private set; }

    public virtual bool ShowSearch { get; protected set; }

    public ReactiveCommand<PickerItem, Unit> SelectItemCommand { get; }

    public ReactiveCommand<PickerItem, Unit> ExpandItemCommand { get; }

    public ReactiveCommand<Unit, Unit> ClearItemsCommand { get; }
    public ReactiveCommand<Unit, Unit> ConfirmSelectionCommand { get; }

    /// <summary>
    /// Buffer(2, 1) pairs each search text with the one before it, so the first value alone never
    /// triggers a reload and only real changes pass. Throttle then waits for 300 ms of quiet:
    /// typing "ab" quickly gives one reload 300 ms after the "b". The reload uses DisposeToken, not
    /// a per-keystroke token.
    /// </summary>
    protected override void OnActivated(CompositeDisposable disposables)
    {
        this.WhenAnyValue(vm => vm.SearchText)
            .Buffer(2, 1)
            .Select(b => (PrevSearchText: b[0], CurrentSearchText: b[1]))
            .Where(it => it.CurrentSearchText != it.PrevSearchText)
            .Throttle(TimeSpan.FromMilliseconds(300))
            .Subscribe(_ => UpdateItemListAsync(DisposeToken).RunAndForget())
            .DisposeWith(disposables);
    }

    /// <summary>
    /// baseTitle is kept apart from Title so the " - name" suffix can be rebuilt at each level. On
    /// phones SelectOnClose is forced off and the close button is always shown.
    /// </summary>
    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        Title = parameter.Title;
        baseTitle = parameter.Title;
        SelectedIds = parameter.SelectedIds;
        IsOnlyLeafItemSelectable = parameter.IsOnlyLeafItemSelectable;
        CanSelectChildren = parameter.CanSelectChildren;
        IsSingleValue = parameter.IsSingleValue;
        ForceSelection = parameter.ForceSelection;
        SelectOnClose = parameter.SelectOnClose && AppDeviceIdiom.IsNotPhone;
        ShowSelectButtonIfItemPreselected = parameter.ShowSelectButtonIfItemPreselected;
        ShowCloseButton = !parameter.SelectOnClose || AppDeviceIdiom.IsPhone;
        Context = parameter.Context;

        itemHierarchicalPickerViewModel = parameter.ItemHierarchicalPickerViewModel;
    }

    /// <summary>
    /// In single-value mode with a preselected id, it starts at that id's parent so the selected
    /// item shows among its siblings.
    /// </summary>
    public override async Task Initialize(CancellationToken ct = default)
    {
        if (IsSingleValue && SelectedIds.Any())
        {
            ParentId = await GetParentIdAsync(SelectedIds.First(), ct);
        }

        await UpdateItemListAsync(ct);
    }

    public override void Dispose()
    {
        if (!result.Task.IsCompleted)
        {
            // Cancelling keeps a caller awaiting Result from hanging when the picker goes away
            // without an answer.
            result.TrySetCanceled();

            // Windows has a back button next to the 'Close' button, so we do not want to close just the picker in that case
            // Android back is hardware-based and on iOS there is no auto handling 
            if (AppDeviceIdiom.IsApple)
            {
                itemHierarchicalPickerViewModel?.Cancel();
            }
        }

        CancelAndDisposeSelectionToken();
        base.Dispose();
    }

    /// <summary>
    /// Completes Result with null, which tells "closed" apart from an empty selection. It does
    /// nothing if Result is already completed.
    /// </summary>
    public void CloseWindow()
    {
        // on phone the popup is shown at full with in a window which needs closing,
        // on other devices the popup is closed by usual windowColumn settings (click elsewhere)
        if (AppDeviceIdiom.IsAndroidPhone)
        {
            Navigator.Close(this).RunAndForget();
        }

        result.TrySetResult(null);
    }

    /// <summary>
    /// Each tap replaces the selection token, runs the selection logic, then refreshes only the
    /// tapped row unless a newer tap cancelled this one in the meantime.
    /// </summary>
    private async Task ItemButtonTappedAsync(PickerItem item, CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "ItemHierarchyPickerListViewSelectItem");
        CancelAndDisposeSelectionToken();
        selectionTokenSource = new CancellationTokenSource();
        // Captured before awaiting, so the check below tests this tap's token even if a later tap
        // replaces the field.
        var token = selectionTokenSource.Token;
        await SelectItemAsync(item, selectionTokenSource.Token);
        if (token.IsCancellationRequested)
        {
            return;
        }
        await UpdateItemAsync(item, selectionTokenSource.Token);
    }

    /// <summary>
    /// In single-value mode, a navigable item becomes the new level. A non-navigable but selectable
    /// one replaces the selection and returns at once unless SelectOnClose defers that. In
    /// multi-value mode it only drills in. Both paths reload the list afterwards.
    /// </summary>
    private async Task ExpandItemAsync(PickerItem item, CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "ItemHierarchyPickerListViewExpandItem");

        if (IsSingleValue)
        {
            if (await CanNavigateToIdAsync(item.Id, ct))
            {
                ParentId = item.Id;
            }
            else if (item.CanBeSelected)
            {
                SelectedIds!.Clear();
                SelectedIds.Add(item.Id);

                if (!SelectOnClose)
                {
                    ReturnResult();
                }
            }
        }
        else if (await CanNavigateToIdAsync(item.Id, ct))
        {
            ParentId = item.Id;
        }

        await UpdateItemListAsync(ct);
    }

    /// <summary>
    /// Below the top level, it moves ParentId up one step. GetParentIdAsync yields null for a
    /// top-level item, so the next back press leaves the picker. ResetTree runs before the reload.
    /// </summary>
    private async Task GoBackAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "ItemHierarchyPickerListViewGoBack");

        if (ParentId == null)
        {
            // android uses system back buttons, the 'x' means cancel selection
            // on other platforms we close the dialog with up arrow on the top left
            if (AppDeviceIdiom.IsAndroidPhone)
            {
                Navigator.Close(this, null, ct).RunAndForget();
            }

            await GoBack(ct);
            return;
        }

        ParentId = await GetParentIdAsync(ParentId, ct);
        ResetTree();

        await UpdateItemListAsync(ct);
    }

    private async Task ClearItemsAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "ItemHierarchyPickerListViewClearItems");
        // Clears the caller's own set, since it is shared by reference.
        SelectedIds!.Clear();
        await UpdateItemListAsync(ct);
    }

    /// <summary>
    /// Analytics runs fire-and-forget so confirming is not delayed. With SelectOnClose and an
    /// enclosing picker, that picker is closed too.
    /// </summary>
    private async Task DoConfirmSelectionAsync(CancellationToken ct = default)
    {
        analyticsManager.Add(GetType(), "ItemHierarchyPickerListViewConfirmSelection").RunAndForget();
        ReturnResult();
        if (!SelectOnClose || itemHierarchicalPickerViewModel == null)
        {
            return;
        }

        await Navigator.Close(itemHierarchicalPickerViewModel, null, ct);
    }

    private async Task SelectItemAsync(PickerItem item, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // Single-value: a selectable row that is not a sub-items row replaces the selection and
        // confirms at once. Anything else is expanded instead.
        if (IsSingleValue)
        {
            if (!item.IsShowingSubItems && item.CanBeSelected)
            {
                SelectedIds!.Clear();
                SelectedIds.Add(item.Id);
                await DoConfirmSelectionAsync(ct);
            }
            else
            {
                await ExpandItemAsync(item, ct);
            }
        }
        else
        {
            // Trace with item 5 whose selection set is {5,6,7}, starting from an empty selection.
            // First tap: no overlap, so only 5 is added. Second tap: {5} overlaps, so the union
            // gives {5,6,7}. Third tap: the set is a subset, so all three are removed.
            var selectedIds = CanSelectChildren
                ? await GetSelectionIdsAsync(item.Id, ct)
                : [item.Id];

            if (selectedIds.Count == 0 && item.CanBeSelected)
            {
                selectedIds = [item.Id];
            }

            // A non-selectable item toggles only its descendants, never itself.
            if (!item.CanBeSelected)
            {
                selectedIds.Remove(item.Id);
            }

            if (selectedIds.IsSubsetOf(SelectedIds!))
            {
                SelectedIds!.ExceptWith(selectedIds);
            }
            else if (item.ChildrenCount > 0 && IsOnlyLeafItemSelectable)
            {
                await ExpandItemAsync(item, ct);
            }
            else if (item.CanBeSelected && !selectedIds.Overlaps(SelectedIds!))
            {
                SelectedIds!.Add(item.Id);
            }
            else
            {
                SelectedIds!.UnionWith(selectedIds);
            }
        }

        // With ForceSelection, the select button stays disabled while nothing is selected.
        SelectEnabled = !ForceSelection || SelectedIds!.Any();
    }

    private async Task UpdateItemListAsync(CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // A reload that arrives while another is running is dropped here. The finally block below
        // catches up on any search text changed in the meantime.
        if (Interlocked.CompareExchange(ref mutex, 1, 0) != 0)
        {
            return;
        }

        // Snapshot of the query this load serves, compared again once loading ends.
        var currentSearchQuery = SearchText;
        IsLoading = true;

        try
        {
            var currentItems = await GetPickerItemsAsync(ct);

            // A null list leaves the current rows as they are. The finally block still clears
            // IsLoading and releases the flag.
            if (currentItems == null)
            {
                return;
            }

            // Inside a level the title reads "base - selected name", and at the top level it is
            // just the base title.
            Title = ParentId is not null ? baseTitle + " - " + await GetSelectedItemNameAsync(ct) : baseTitle;
            ShowBack = CanGoBack || ParentId != null;
            SelectEnabled = !ForceSelection || SelectedIds!.Any();

            PickerItems.Set(currentItems);
        }
        catch (NullReferenceException it)
        {
            CrashHelper.TrackError(it);
            ExceptionHandler.OnIgnoredException(it);
        }
        finally
        {
            IsLoading = false;
            // Typing during a load is dropped by the busy flag, so a changed query triggers one
            // more load. The flag is released first so that load can take it.
            if (currentSearchQuery != SearchText)
            {
                // Ensure that the search query was not changed while we were loading.
                Volatile.Write(ref mutex, 0);
                UpdateItemListAsync(ct).RunAndForget();
            }
            else
            {
                Volatile.Write(ref mutex, 0);
            }
        }
    }

    /// <summary>
    /// Refreshes only the row with the tapped id through GetPickerItemAsync and keeps every other
    /// row. Cancellation is swallowed, and a busy flag means the refresh is skipped.
    /// </summary>
    private async Task UpdateItemAsync(PickerItem item, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        if (Interlocked.CompareExchange(ref mutex, 1, 0) != 0)
        {
            return;
        }

        // Works on a copy, so the bound list changes only once, at Set.
        var pickerItems = PickerItems.Items.ToList();

        try
        {
            for (int i = 0; i < pickerItems.Count; i++)
            {
                var currentItem = pickerItems[i];
                if (currentItem.Id == item.Id)
                {
                    var updatedItem = await GetPickerItemAsync(currentItem, ct);

                    // IsDefault marks an empty default(PickerItem), so neither an empty stored row
                    // nor an empty lookup result replaces a row.
                    if (currentItem.IsDefault || updatedItem.IsDefault)
                    {
                        break;
                    }

                    pickerItems.Replace(currentItem, updatedItem);
                    break;
                }
            }

            Title = ParentId is not null ? baseTitle + " - " + await GetSelectedItemNameAsync(ct) : baseTitle;
            ShowBack = CanGoBack || ParentId != null;

            PickerItems.Set(pickerItems);
        }
        catch (NullReferenceException it)
        {
            CrashHelper.TrackError(it);
            ExceptionHandler.OnIgnoredException(it);
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            Volatile.Write(ref mutex, 0);
        }
    }

    /// <summary>
    /// Cancels before disposing so a pending selection observes the cancellation. The field is then
    /// nulled so the next tap creates a fresh source.
    /// </summary>
    private void CancelAndDisposeSelectionToken()
    {
        selectionTokenSource?.Cancel();
        selectionTokenSource?.Dispose();
        selectionTokenSource = null;
    }

    /// <summary>
    /// Hands back the live SelectedIds set. TrySetResult makes repeat calls harmless.
    /// </summary>
    private void ReturnResult()
    {
        // Android does not dispose the popup window manually so need to manually close the popup
        if (AppDeviceIdiom.IsAndroidPhone)
        {
            Navigator.Close(this).RunAndForget();
        }

        result.TrySetResult(SelectedIds);
    }

    /// <summary>
    /// Hook run by GoBackAsync before reloading. The default does nothing.
    /// </summary>
    protected virtual void ResetTree() { }

    /// <summary>
    /// The range holds the entity's path and every path below it, so it includes the entity when
    /// the entity is in the tree. Example: range {5,6,7}, selected {5,6}. Then count is 2,
    /// IsSelected is false (2 of 3), parent-only is false (2-1 is not 0), partial is true, and
    /// descendants is 1. With only {5} selected, parent-only becomes true and descendants is 0. An
    /// empty range falls back to direct membership.
    /// </summary>
    protected virtual SelectionSummary GetSelectionSummary(IdTree.DescendantRange range, EntityWithId entityWithId)
    {
        var selectedDescendantCount = range.CountSelected(SelectedIds!);
        var isSelected = SelectedIds!.Contains(entityWithId.Id);
        var includesSelf = range.Contains(entityWithId.Id);
        return new SelectionSummary(
            IsSelected: range.Count == 0 ? isSelected : selectedDescendantCount == range.Count,
            IsParentOnlySelected: isSelected && selectedDescendantCount - (includesSelf ? 1 : 0) == 0,
            IsPartialSelected: selectedDescendantCount > 0,
            SelectedDescendantCount: selectedDescendantCount - (isSelected ? 1 : 0));
    }

    protected static bool IsValidItem<TEntity>(TEntity? item) where TEntity : HierarchicalObject<TEntity>
    {
        // True only for a non-null, enabled entity.
        return item is { Disabled : false };
    }

    /// <summary>
    /// Single-value shows the bare name. Otherwise the first match wins: fully selected, then
    /// parent only, then partial with a singular or plural descendant count that says whether the
    /// item itself is included.
    /// </summary>
    protected string ResolvePickerItemName<TEntity>(TEntity entity, SelectionSummary selection, int? childrenCount = null)
        where TEntity : HierarchicalObject<TEntity>, INamed
    {
        if (IsSingleValue)
        {
            return entity.Name;
        }

        if (selection.IsSelected)
        {
            // Uses the given child count when present, otherwise counts enabled entries in the
            // entity's loaded Children.
            var hasChildren = childrenCount.HasValue ? childrenCount.Value > 0 : entity.Children.Any(it => !it.Disabled);
            return hasChildren
                ? entity.Name + " " + AppResources.AllEntriesBelowPlusThis
                : entity.Name;
        }

        if (selection.IsParentOnlySelected)
        {
            return entity.Name + " " + AppResources.ZeroEntriesBelow;
        }

        if (selection.IsPartialSelected)
        {
            var entry = selection.SelectedDescendantCount == 1 ? AppResources.EntrySingular : AppResources.EntryPlural;
            var selectedIsParent = SelectedIds!.Contains(entity.Id);
            return selectedIsParent
                ? entity.Name + " " + string.Format(AppResources.CountEntriesBelowPlusThis, selection.SelectedDescendantCount, entry)
                : entity.Name + " " + string.Format(AppResources.CountEntriesBelowExcludingThis, selection.SelectedDescendantCount, entry);
        }

        return entity.Name;
    }

    /// <summary>
    /// Returns null for a null id, a missing or filtered-out entity, or a top-level entity.
    /// Disabled entities count only when BeingUsedInFilter is set. Parent is included so its Id can
    /// be read from the untracked result.
    /// </summary>
    protected async Task<long?> GetParentIdAsync<TEntity>(long? id, CancellationToken ct) where TEntity : HierarchicalObject<TEntity>
    {
        ct.ThrowIfCancellationRequested();

        if (!id.HasValue)
        {
            return null;
        }

        return await DataActionExecutor.Run(async (dc, ct2) => (await dc
                    .Set<TEntity>()
                    .Include(it => it.Parent)
                    .Where(it => (BeingUsedInFilter || !it.Disabled) && it.Id == id && it.Parent != null)
                    .AsNoTracking()
                    .ToListAsync(ct2))
                .FirstOrDefault()
            ?.Parent?.Id, ct);
    }

    /// <summary>
    /// SelectedDescendantCount excludes the item itself, so it counts only entries below it.
    /// </summary>
    protected readonly record struct SelectionSummary(bool IsSelected, bool IsParentOnlySelected, bool IsPartialSelected, int SelectedDescendantCount);

    /// <summary>
    /// Immutable row data. Equality between rows compares all fields, which UpdateItemAsync relies
    /// on when it swaps a row.
    /// </summary>
    public readonly struct PickerItem
    {
        public PickerItem(
            long id,
            string name,
            long childrenCount,
            bool canBeSelected,
            bool isSelected,
            bool isParentOnlySelected,
            bool isPartialSelected,
            bool isSingleValue,
            bool isShowingSubItems = false,
            string? description = null)
        {
            Id = id;
            Name = name;
            Description = description;
            ChildrenCount = childrenCount;
            CanBeSelected = canBeSelected;
            IsSelected = isSelected;
            IsParentOnlySelected = isParentOnlySelected;
            IsPartialSelected = isPartialSelected;
            IsSingleValue = isSingleValue;
            IsShowingSubItems = isShowingSubItems;
        }

        public long Id { get; }
        public string Name { get; }
        public string? Description {get;}
        public long ChildrenCount { get; }
        public bool CanBeSelected { get; }
        public bool IsSelected { get; }
        public bool IsParentOnlySelected { get; }
        public bool IsPartialSelected { get; }
        public bool IsSingleValue { get; }
        public bool IsShowingSubItems { get; }
        /// <summary>
        /// Example: a single-value row with 3 children is tapable only as the sub-items row made by
        /// ItemForSubItems. A multi-value row with children always is.
        /// </summary>
        public bool IsTapable => ChildrenCount > 0 && (!IsSingleValue || (IsSingleValue && IsShowingSubItems));
        /// <summary>
        /// True for default(PickerItem), whose Name is null and Id is 0.
        /// </summary>
        public bool IsDefault => Id == 0 && string.IsNullOrEmpty(Name);

        /// <summary>
        /// Builds a companion row labelled with the child count: one child uses the singular text,
        /// 4 children format the count 4. It is marked IsShowingSubItems so a single-value tap
        /// expands it rather than selecting it.
        /// </summary>
        public PickerItem ItemForSubItems()
        {
            var name = ChildrenCount == 1 ? AppResources.OneSubItem : string.Format(AppResources.CountSubItems, ChildrenCount);

            return new PickerItem(Id, name, ChildrenCount, canBeSelected: true, isSelected: false, isParentOnlySelected: false, isPartialSelected: false, IsSingleValue, isShowingSubItems: true);
        }
    }

    /// <summary>
    /// Each entry's Path is a string, and an entry's descendants are the entries whose Path starts
    /// with it. Under ordinal sorting those form one contiguous block beginning at the entry
    /// itself. Duplicate ids make ToDictionary throw.
    /// </summary>
    protected sealed class IdTree : IEnumerable<IdTree.Entry>
    {
        /// <summary>
        /// Shared instance with no entries.
        /// </summary>
        public static readonly IdTree Empty = new ([]);

        public IdTree(IEnumerable<Entry> entries)
        {
            ArgumentNullException.ThrowIfNull(entries);
            var entryArray = entries.ToArray();
            Entries = entryArray.ToDictionary(it => it.Id);
            EntriesOrderedByPath = entryArray.OrderBy(it => it.Path, StringComparer.Ordinal).ToArray();
        }

        private IReadOnlyDictionary<long, Entry> Entries { get; }

        private Entry[] EntriesOrderedByPath { get; }

        public IEnumerator<Entry> GetEnumerator()
        {
            return Entries.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// An unknown id gives a default range with Count 0, where Contains is always false. A
        /// known id's range includes the entry itself.
        /// </summary>
        public DescendantRange GetDescendantRange(long parentId)
        {
            if (!Entries.TryGetValue(parentId, out var descendantRoot))
            {
                return default;
            }

            return GetDescendantRange(descendantRoot.Path);
        }

        private DescendantRange GetDescendantRange(string path)
        {
            ArgumentNullException.ThrowIfNull(path);
            var startIndex = FindFirstPathIndex(path);
            var endIndex = FindFirstNonDescendantPathIndex(path, startIndex);
            return new DescendantRange(Entries, EntriesOrderedByPath, startIndex, endIndex, path);
        }

        public ISet<long> ToIdSet()
        {
            return Entries.Keys.ToHashSet();
        }

        /// <summary>
        /// Lower bound: the first index whose path is not ordinally less than path.
        /// </summary>
        private int FindFirstPathIndex(string path)
        {
            var left = 0;
            var right = EntriesOrderedByPath.Length;
            while (left < right)
            {
                var middle = left + ((right - left) / 2);
                if (string.Compare(EntriesOrderedByPath[middle].Path, path, StringComparison.Ordinal) < 0)
                {
                    left = middle + 1;
                }
                else
                {
                    right = middle;
                }
            }

            return left;
        }

        /// <summary>
        /// Binary search works here because prefix matches are contiguous from startIndex. Example:
        /// for sorted paths "a","ab","ac","b" and path "a", start is 0 and end is 3, so the range
        /// holds three entries.
        /// </summary>
        private int FindFirstNonDescendantPathIndex(string path, int startIndex)
        {
            var left = startIndex;
            var right = EntriesOrderedByPath.Length;
            while (left < right)
            {
                var middle = left + ((right - left) / 2);
                if (EntriesOrderedByPath[middle].Path.StartsWith(path, StringComparison.Ordinal))
                {
                    left = middle + 1;
                }
                else
                {
                    right = middle;
                }
            }

            return left;
        }

        /// <summary>
        /// A view over the parent tree's sorted array between two indexes, with no copying. A
        /// default instance has null arrays and behaves as empty.
        /// </summary>
        public readonly struct DescendantRange
        {
            private readonly IReadOnlyDictionary<long, Entry>? entries;
            private readonly Entry[]? entriesOrderedByPath;
            private readonly int startIndex;
            private readonly int endIndex;
            private readonly string? path;

            internal DescendantRange(
                IReadOnlyDictionary<long, Entry>? entries,
                Entry[]? entriesOrderedByPath,
                int startIndex,
                int endIndex,
                string? path)
            {
                this.entries = entries;
                this.entriesOrderedByPath = entriesOrderedByPath;
                this.startIndex = startIndex;
                this.endIndex = endIndex;
                this.path = path;
            }

            public int Count => entriesOrderedByPath != null ? endIndex - startIndex : 0;

            public ReadOnlySpan<Entry> Entries => entriesOrderedByPath != null
                ? entriesOrderedByPath.AsSpan(startIndex, Count)
                : ReadOnlySpan<Entry>.Empty;

            /// <summary>
            /// Tests membership by id lookup plus the prefix test, not by position in the range.
            /// </summary>
            public bool Contains(long id)
            {
                return path != null
                       && entries != null
                       && entries.TryGetValue(id, out var entry)
                       && entry.Path != null
                       && entry.Path.StartsWith(path, StringComparison.Ordinal);
            }

            /// <summary>
            /// Counts entries in the range that are in selectedIds. When the range root is in the
            /// tree, it is counted too.
            /// </summary>
            public int CountSelected(HashSet<long> selectedIds)
            {
                var selectedDescendantCount = 0;
                foreach (var descendant in Entries)
                {
                    if (selectedIds.Contains(descendant.Id))
                    {
                        selectedDescendantCount++;
                    }
                }

                return selectedDescendantCount;
            }
        }

        public readonly struct Entry : IEquatable<Entry>
        {
            public Entry(long id, long? parentId, string path)
            {
                Id = id;
                ParentId = parentId;
                Path = path;
            }

            public long Id { get; }
            public long? ParentId { get; }
            public string Path { get; }

            /// <summary>
            /// Identity is by Id alone, so ParentId and Path play no part in equality or hashing.
            /// </summary>
            public bool Equals(Entry other) => Id == other.Id;
            public override bool Equals(object? obj) => obj is Entry entry && Equals(entry);
            public override int GetHashCode() => Id.GetHashCode();
        }
    }

    public class Parameter : ViewModelBackStackParameter
    {
        public string? Title { get; init; }
        /// <summary>
        /// Must be non-null. The view-model keeps this instance and changes it in place.
        /// </summary>
        public HashSet<long>? SelectedIds { get; init; }
        public bool IsOnlyLeafItemSelectable { get; set; }
        public bool IsSingleValue { get; init; }
        public bool ForceSelection { get; init; }
        public bool SelectOnClose { get; init; }
        public bool ShowSelectButtonIfItemPreselected { get; init; }
        public bool CanSelectChildren { get; init; } = true;
        public object? Context { get; init; }
        /// <summary>
        /// Settable after creation. Closed on confirm when SelectOnClose is set, and cancelled on
        /// dispose on Apple devices.
        /// </summary>
        public ItemHierarchicalPickerViewModel? ItemHierarchicalPickerViewModel { get; set; }
        public System.Drawing.Point PickerButtonLocation { get; init; }
    }
}
