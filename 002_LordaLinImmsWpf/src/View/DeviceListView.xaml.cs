/*
 * Shows a device list bound to a view model, with four column text filters and picker, select-all,
 * reset and favourite actions tied to view model commands. Each filter handler receives text typed
 * in its search box and passes it to UpdateTextFilter for its own column. OnActivated does all the
 * wiring, attaching every subscription to the passed disposables so they end together. It mirrors
 * Devices into a local collection that serves as the list source. Whenever the device set or
 * ViewReloadToggle changes, ReloadDeviceList refreshes each item's selection callback and state.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Documents;
using DynamicData.Binding;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Extensions;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Adorners;
using LordaLin.Imms.Wpf.View.Extensions;
using ReactiveUI;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "NavigationView.NavCenterView", Tag = "CenterFrame")]
public partial class DeviceListView : UserControlView<DeviceListViewModel>
{
    /// <summary>
    /// Compares items by Id, so two model instances with the same Id count as the same selection.
    /// </summary>
    private readonly RadListBoxSelectionHandler<Models.DeviceListModel> selectionHandler;
    /// <summary>
    /// Target of BindOnMainThread and the list's ItemsSource, so the list sees device changes only
    /// on the UI thread.
    /// </summary>
    private readonly IObservableCollection<Models.DeviceListModel> items = new ObservableCollectionExtended<Models.DeviceListModel>();
    /// <summary>
    /// Created in OnActivated only when a view model is present; null before that.
    /// </summary>
    private Adorner? caseCreateButton;
    private Adorner? bulkUpdateButton;

    /// <summary>
    /// One handler per search column, each built by CreateColumnFilter.
    /// </summary>
    private readonly ColumnTextFilterHandler<DeviceListViewModel> nameFilter;
    private readonly ColumnTextFilterHandler<DeviceListViewModel> typeFilter;
    private readonly ColumnTextFilterHandler<DeviceListViewModel> systemFilter;
    private readonly ColumnTextFilterHandler<DeviceListViewModel> stateFilter;
    
    public DeviceListView()
    {
        InitializeComponent();

        // Must follow InitializeComponent, which creates ListBoxDeviceList.
        selectionHandler = new RadListBoxSelectionHandler<Models.DeviceListModel>(
            ListBoxDeviceList,
            (x, y) => x?.Id == y?.Id,
            false);

        nameFilter = CreateColumnFilter(DeviceListViewModel.SearchColumn.Name);
        typeFilter = CreateColumnFilter(DeviceListViewModel.SearchColumn.Type);
        systemFilter = CreateColumnFilter(DeviceListViewModel.SearchColumn.System);
        stateFilter = CreateColumnFilter(DeviceListViewModel.SearchColumn.Status);
    }

    /// <summary>
    /// The handler reads ViewModel through a getter rather than capturing it, so it targets
    /// whichever view model is current. The column is captured in the closure, so the Type handler
    /// calls UpdateTextFilter(text, SearchColumn.Type).
    /// </summary>
    private ColumnTextFilterHandler<DeviceListViewModel> CreateColumnFilter(
        DeviceListViewModel.SearchColumn column)
    {
        return new ColumnTextFilterHandler<DeviceListViewModel>(
            () => ViewModel,
            (viewModel, text) => viewModel.UpdateTextFilter(text, column));
    }
    
    protected override void OnActivated(System.Reactive.Disposables.CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        
        // Activating with these disposables ties each filter to this activation.
        nameFilter.Activate(disposables);
        typeFilter.Activate(disposables);
        systemFilter.Activate(disposables);
        stateFilter.Activate(disposables);

        // The flag is read once per activation, not observed.
        SelectAllCheckBox.Visibility = BranchBehaviors.AreWindowsBulkUpdatesEnabled
            ? Visibility.Visible
            : Visibility.Collapsed;
        
        ViewModel?.WhenAnyValue(vm => vm.HasNoDevices)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateUi)
            .DisposeWith(disposables);

        ViewModel?.Devices
            .BindOnMainThread(items, disposables);

        ListBoxDeviceList.ItemsSource = items;
        // Assigning rather than adding replaces the previous delegate, so repeated activations do
        // not stack handlers.
        selectionHandler.SelectionChanged = model =>
        {
            ViewModel?.ShowDeviceDetailsCommand.InvokeCommand(model.Id);
        };

        // A picker button shows as active when its title differs from the default word. For
        // example, a contract name gives true, while exactly "Contract" gives false; the
        // comparison is case-sensitive.
        ViewModel?.WhenAnyValue(vm => vm.ContractButtonTitle)
            .Select(title => title != "Contract")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => ContractFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.LocationButtonTitle)
            .Select(title => title != "Location")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => LocationFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.StateButtonTitle)
            .Select(title => title != "Status")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => StateFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.TypeButtonTitle)
            .Select(title => title != "Type")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => TypeFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.SystemButtonTitle)
            .Select(title => title != "System")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => SystemFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.SummaryBarModel)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateSummaryBar)
            .DisposeWith(disposables);

        // Connect emits once per change set, so every add, remove or update in Devices reapplies
        // selection state to the listed items.
        ViewModel?.Devices
            .Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => ReloadDeviceList())
            .DisposeWith(disposables);
        
        // Lets the view model force a reload without changing the collection.
        ViewModel?.WhenAnyValue(vm => vm.ViewReloadToggle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => ReloadDeviceList())
            .DisposeWith(disposables);

        // Everything below uses ViewModel without null checks, so it is skipped when there is
        // none.
        if (ViewModel == null)
            return;
        
        // The returned adorner is kept so its Visibility can be bound below.
        caseCreateButton = DeviceListGrid.AddAdorner(
            new CaseCreateButtonAdorner(DeviceListGrid),
            ViewModel.ShowCaseCreateCommand);
        
        // True maps to Visible and false to Collapsed.
        ViewModel.WhenAnyValue(vm => vm.CanBulkUpdate)
            .Select(canCreateCase => canCreateCase ? Visibility.Visible : Visibility.Collapsed)
            .ObserveOn(RxApp.MainThreadScheduler)
            .BindTo(caseCreateButton, adorner => adorner.Visibility)
            .DisposeWith(disposables);

        bulkUpdateButton = DeviceListGrid.AddAdorner(
            new BulkUpdateButtonAdorner(DeviceListGrid),
            ViewModel.ShowBulkUpdateCommand);

        ViewModel.WhenAnyValue(vm => vm.CanBulkUpdate)
            .Select(canBulkUpdate => canBulkUpdate ? Visibility.Visible : Visibility.Collapsed)
            .ObserveOn(RxApp.MainThreadScheduler)
            .BindTo(bulkUpdateButton, adorner => adorner.Visibility)
            .DisposeWith(disposables);

        this.BindCommand(ViewModel, vm => vm.ShowContractPickerCommand, v => v.ContractFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowLocationPickerCommand, v => v.LocationFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowStatePickerCommand, v => v.StateFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowTypePickerCommand, v => v.TypeFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowSystemPickerCommand, v => v.SystemFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ToggleSelectAllCommand, v => v.SelectAllCheckBox)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ResetFiltersToDefaultCommand, v => v.ResetFiltersToDefaultButton)
            .DisposeWith(disposables);

        // The favourite button saves this list as a favourite screen, or removes it (ST10).
        this.BindCommand(ViewModel, vm => vm.ToggleAddToFavoritesCommand, v => v.AddToFavoritesButton)
            .DisposeWith(disposables);
        // The tooltip offers removal when the screen is already a favourite and adding otherwise.
        ViewModel.WhenAnyValue(vm => vm.IsFavorite)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isFavorite =>
            {
                AddToFavoritesGlyph.Glyph = isFavorite ? "\uE735" : "\uE734";
                AddToFavoritesButton.ToolTip = isFavorite ? AppResources.RemoveFromFavorites : AppResources.AddToFavorites;
            })
            .DisposeWith(disposables);

        ListBoxDeviceList.ConfigureInfiniteScroll(ViewModel);
        FilterTabControl.EnableSwipe();

        // A negative index means there is no selection to restore. For example, 3 selects the
        // fourth list item.
        if (ViewModel.SelectedIndex < 0)
            return;

        ListBoxDeviceList.SelectedIndex = ViewModel.SelectedIndex;
    }

    /// <summary>
    /// Gives FilterTabControl the constraint width minus whatever FiltersGrid uses besides it,
    /// based on the last layout's actual sizes. For example, a grid of 800 with a tab control of
    /// 600 leaves 200, so a 700 constraint measures the tabs at 500. Any negative result is clamped
    /// to 0.
    /// </summary>
    protected override Size MeasureOverride(Size constraint)
    {
        var remainingWidth = FiltersGrid.ActualWidth - FilterTabControl.ActualWidth;
        var filterSize = new Size(Math.Max(constraint.Width - remainingWidth, 0), FilterTabControl.ActualHeight);
        FilterTabControl.Measure(filterSize);
        return base.MeasureOverride(constraint);
    }

    /// <summary>
    /// Hidden keeps the layout space of the invisible element, so switching does not shift the
    /// surrounding layout.
    /// </summary>
    private void UpdateUi(bool hasNoDevices)
    {
        TextBoxNoDevices.Visibility = hasNoDevices ? Visibility.Visible : Visibility.Hidden;
        ListBoxDeviceList.Visibility = hasNoDevices ? Visibility.Hidden : Visibility.Visible;
    }

    /// <summary>
    /// A null model collapses the text block and leaves its old text unchanged.
    /// </summary>
    private void UpdateSummaryBar(Models.EntityListSummaryBarModel summaryBarModel)
    {
        SummaryBarTextBlock.Visibility = summaryBarModel != null ? Visibility.Visible : Visibility.Collapsed;

        if (summaryBarModel != null)
        {
            SummaryBarTextBlock.Text = summaryBarModel.GetSummaryText();
        }
    }

    /// <summary>
    /// Text is queued on the handler rather than applied directly, so the handler decides when
    /// UpdateTextFilter runs.
    /// </summary>
    private void NameSearchTextBox_OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        nameFilter.Queue(NameSearchTextBox.Text);
    }

    /// <summary>
    /// Clearing a non-empty box raises TextChanged, which queues empty text for the name filter.
    /// </summary>
    private void ClearNameSearchButton_OnClick(object sender, RoutedEventArgs e)
    {
        NameSearchTextBox.Clear();
    }

    private void TypeSearchTextBox_OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        typeFilter.Queue(TypeSearchTextBox.Text);
    }

    private void ClearTypeSearchButton_OnClick(object sender, RoutedEventArgs e)
    {
        TypeSearchTextBox.Clear();
    }

    /// <summary>
    /// This box feeds the System column filter.
    /// </summary>
    private void TopSystemSearchTextBox_OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        systemFilter.Queue(TopSystemSearchTextBox.Text);
    }

    private void ClearTopSystemSearchButton_OnClick(object sender, RoutedEventArgs e)
    {
        TopSystemSearchTextBox.Clear();
    }

    /// <summary>
    /// This box feeds the Status column filter.
    /// </summary>
    private void StateSearchTextBox_OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        stateFilter.Queue(StateSearchTextBox.Text);
    }

    /// <summary>
    /// Runs after the base handling, so the filters' ViewModel getter already returns the new view
    /// model.
    /// </summary>
    protected override void OnViewModelChanged(System.Reactive.Disposables.CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        nameFilter.Invalidate();
        typeFilter.Invalidate();
        systemFilter.Invalidate();
        stateFilter.Invalidate();
    }

    /// <summary>
    /// The filter handlers are disposed explicitly here after the base disposal.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();

        nameFilter.Dispose();
        typeFilter.Dispose();
        systemFilter.Dispose();
        stateFilter.Dispose();
    }

    private void ClearStateSearchButton_OnClick(object sender, RoutedEventArgs e)
    {
        StateSearchTextBox.Clear();
    }
    
    /// <summary>
    /// Does nothing unless bulk updates are enabled and the view model implements IIsSelectable.
    /// Items that are not DeviceListModel are skipped.
    /// </summary>
    private void ReloadDeviceList()
    {
        if (!BranchBehaviors.AreWindowsBulkUpdatesEnabled)
            return;

        if (ViewModel is not IIsSelectable viewModel)
            return;

        foreach (var item in ListBoxDeviceList.Items)
        {
            if (item is not Models.DeviceListModel f)
                continue;

            // The toggle action is looked up each time OnSelected fires, not once at assignment,
            // so it reflects the view model's state at click time.
            f.OnSelected = () => viewModel.GetSelectionToggleAction(f.Id).Invoke();
            
            // Refreshes the check state from the view model, since items may be new model
            // instances after a change.
            f.IsSelected = viewModel.IsSelected(f.Id);
        }
    }
}
