/*
 * Lets the user pick a sort field and direction from a list passed in through Parameter, and
 * reports the choice through Result. SetParameter sets both the initial and the current selection
 * and fills the observable Items list. The commands created in the constructor either change
 * SelectedItem or complete Result. Picking the same name again flips the direction, and a new name
 * starts ascending. On Android phones, closing also closes this view; on other devices the view
 * stays open here.
 */
using LordaLin.Imms.Utilities;

using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Disposables;

namespace LordaLin.Imms.ViewModels;

public sealed partial class ItemSortListViewModel : ViewModelWithBackStack<ItemSortListViewModel.Parameter, ItemSortListViewModel.SortSelectedItem>
{
    readonly IAnalyticsManager analyticsManager;

    /// <summary>
    /// TrySetResult is used for completion, so whichever close command runs first decides the
    /// result and later calls are ignored.
    /// </summary>
    readonly TaskCompletionSource<SortSelectedItem> result = new TaskCompletionSource<SortSelectedItem>(TaskCreationOptions.RunContinuationsAsynchronously);

    public override Task<SortSelectedItem> Result => result.Task;
    /// <summary>
    /// The empty-name ascending default lets SelectItem compare names before any parameter has been
    /// set.
    /// </summary>
    public SortSelectedItem InitialSelectedItem { get; private set; } = new SortSelectedItem(string.Empty, true);
    public SortSelectedItem SelectedItem { get; private set; } = new SortSelectedItem(string.Empty, true);

    /// <summary>
    /// allItems holds the list from the parameter; items is the observable copy that the view binds
    /// to.
    /// </summary>
    List<SortItem> allItems = [];

    private readonly DynamicData.SourceList<SortItem> items = new();
    public DynamicData.IObservableList<SortItem> Items => items;
    
    [Reactive]
    private string title;

    public sealed class Parameter : ViewModelBackStackParameter
    {
        public SortSelectedItem SelectedItem { get; init; }

        public List<SortItem> Items { get; init; }
        
        public Parameter() { }
    }

    public readonly struct SortItem
    {
        public string Name { get; }

        public SortItem(string name)
        {
            Name = name;
        }
    }

    public sealed class SortSelectedItem
    {
        public string Name { get; }
        public bool Ascending { get; }

        public SortSelectedItem(string name, bool ascending)
        {
            Name = name;
            Ascending = ascending;
        }
    }

    public ReactiveCommand<Unit, Unit> SelectAndCloseCommand { get; }

    public ReactiveCommand<Unit, Unit> CloseWindowCommand { get; }

    public IReactiveCommand SelectItemCommand { get; }

    public ItemSortListViewModel([NotNull] IViewModelNavigator navigator, [NotNull] IAnalyticsManager analyticsManager)
        : base(navigator)
    {
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));

        // SelectItemCommand takes the tapped SortItem as its parameter, unlike the two close
        // commands, which take none.
        SelectItemCommand = ReactiveCommand.Create<SortItem>(SelectItem);

        SelectAndCloseCommand = ReactiveCommand.Create(DoSelectAndClose);
        CloseWindowCommand = ReactiveCommand.Create(DoCloseWindow);
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        // Both selections start equal. InitialSelectedItem is what DoCloseWindow returns on
        // phones; SelectedItem changes with each tap.
        InitialSelectedItem = parameter.SelectedItem;
        SelectedItem = parameter.SelectedItem;

        allItems = parameter.Items;
        items.Set(parameter.Items);
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        Title = AppResources.Sort;
    }

    private void UpdateItemList()
    {
        // Pushes the unchanged allItems back into the observable list, so bound rows refresh after
        // the selection changes.
        var list = allItems;

        items.Set(list);
    }

    private void SelectItem(SortItem item)
    {
        analyticsManager.Add(GetType(), "ItemSortListViewSelectItem", nameof(SelectItem));

        SelectItem(item.Name);
    }

    public void SelectItem(string name)
    {
        // Same name and currently ascending gives descending; every other case gives ascending.
        // For example, ("Name", true) then "Name" gives ("Name", false), "Name" again gives
        // ("Name", true), and "Date" gives ("Date", true).
        SelectedItem = new SortSelectedItem(name, SelectedItem.Name != name || !SelectedItem.Ascending);
        UpdateItemList();
    }

    private void DoCloseWindow()
    {
        // Closing without confirming gives InitialSelectedItem on phones, which restores the
        // previous sort, and null on other devices.
        if (AppDeviceIdiom.IsAndroidPhone)
            Navigator.Close(this).RunAndForget();

        this.result.TrySetResult(AppDeviceIdiom.IsPhone ? InitialSelectedItem : null);
    }

    private void DoSelectAndClose()
    {
        if (AppDeviceIdiom.IsAndroidPhone)
            Navigator.Close(this).RunAndForget();

        // Completes with the current selection, even when it equals the initial one.
        result.TrySetResult(SelectedItem);
    }
}
