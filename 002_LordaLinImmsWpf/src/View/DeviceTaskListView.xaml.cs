/*
 * Shows a filterable, scrolling list of device tasks and keeps it in step with its view model. The
 * constructor builds a selection handler and three column text filters that live for the life of
 * the view. On each activation, OnActivated binds view-model state to the list, the summary bar,
 * the filter buttons, the favourite button and a case-create adorner, with every subscription tied
 * to that activation's disposables. Search box edits reach the view model through the filter
 * handlers. Whenever the models or the reload toggle change, ReloadTaskList refreshes each row's
 * selection state and toggle callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.Models;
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
public partial class DeviceTaskListView
{
    /// <summary>
    /// A single collection that survives activations: the view model's models are bound into it,
    /// and the list box's ItemsSource always points at it.
    /// </summary>
    private readonly IObservableCollection<TaskListModel> items = new ObservableCollectionExtended<TaskListModel>();
    private readonly RadListBoxSelectionHandler<TaskListModel> selectionHandler;
    private Adorner? caseCreateButton;
    private readonly ColumnTextFilterHandler<DeviceTaskListViewModel> systemNameFilter;
    private readonly ColumnTextFilterHandler<DeviceTaskListViewModel> systemTypeFilter;
    private readonly ColumnTextFilterHandler<DeviceTaskListViewModel> templateTypeFilter;

    public DeviceTaskListView()
    {
        InitializeComponent();

        // Rows are matched by Id, so a refreshed model instance with the same Id counts as the
        // same item; two null rows also compare equal.
        selectionHandler = new RadListBoxSelectionHandler<TaskListModel>(
            ListBoxDeviceTaskList,
            (x, y) => x?.Id == y?.Id,
            false
        );

        // Each search column gets its own handler, differing only in the column passed to
        // UpdateTextFilter.
        systemNameFilter = CreateColumnFilter(DeviceTaskListViewModel.SearchColumn.System);
        systemTypeFilter = CreateColumnFilter(DeviceTaskListViewModel.SearchColumn.SystemType);
        templateTypeFilter = CreateColumnFilter(DeviceTaskListViewModel.SearchColumn.TaskTemplate);

        // With the contract column off, the widths from the markup stay as they are.
        if (!BranchBehaviors.IsDeviceTaskContractColumnEnabled)
        {
            return;
        }

        // Star widths are relative: the spacer takes 31 parts to each data column's 23, so the
        // three data columns together outweigh the spacer 69 to 31.
        SpacerColumn.Width = new GridLength(31, GridUnitType.Star);
        SystemNameColumn.Width = SystemTypeColumn.Width = TaskTemplateColumn.Width = new GridLength(23, GridUnitType.Star);
    }

    /// <summary>
    /// The handler gets a getter instead of the current view model, so it reads ViewModel when it
    /// runs and follows a view model swapped in later.
    /// </summary>
    private ColumnTextFilterHandler<DeviceTaskListViewModel> CreateColumnFilter(DeviceTaskListViewModel.SearchColumn column)
    {
        return new ColumnTextFilterHandler<DeviceTaskListViewModel>(
            () => ViewModel,
            (viewModel, text) => viewModel.UpdateTextFilter(text, column)
        );
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // The handlers outlive a single activation, so only their activation-time work is tied to
        // these disposables.
        systemNameFilter.Activate(disposables);
        systemTypeFilter.Activate(disposables);
        templateTypeFilter.Activate(disposables);

        SelectAllCheckBox.Visibility = BranchBehaviors.AreWindowsBulkUpdatesEnabled
            ? Visibility.Visible
            : Visibility.Collapsed;

        // Hidden rather than Collapsed keeps the list's layout space while the empty-list text
        // shows in its place.
        ViewModel?
            .WhenAnyValue(vm => vm.HasNoTasks)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateUi)
            .DisposeWith(disposables);

        // The list's ItemsSource is set after the binding is in place.
        ViewModel?.Models.BindOnMainThread(items, disposables);
        ListBoxDeviceTaskList.ItemsSource = items;
        // A selection opens the details of the chosen task by its Id.
        selectionHandler.SelectionChanged = model => ViewModel?.ShowTaskDetailsCommand.InvokeCommand(model.Id);

        // Each filter button shows as active once its title differs from its default label. For
        // example, the contract button is inactive while the title reads "Contract" and becomes
        // active when a pick changes the title.
        ViewModel?
            .WhenAnyValue(vm => vm.ContractButtonTitle)
            .Select(title => title != "Contract")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => ContractFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel?
            .WhenAnyValue(vm => vm.LocationButtonTitle)
            .Select(title => title != "Location")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => LocationFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel?
            .WhenAnyValue(vm => vm.StateButtonTitle)
            .Select(title => title != "Status")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => StateFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel?
            .WhenAnyValue(vm => vm.TemplateButtonTitle)
            .Select(title => title != "Task Template")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => TemplateFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        // The form filter's default label is "All Tasks", not the button's name.
        ViewModel?
            .WhenAnyValue(vm => vm.FormTypeButtonTitle)
            .Select(title => title != "All Tasks")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => FormFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel?
            .WhenAnyValue(vm => vm.UpdatedByButtonTitle)
            .Select(title => title != "Updated By")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => UpdatedByFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel?
            .WhenAnyValue(vm => vm.CompletedByButtonTitle)
            .Select(title => title != "Completed By")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => CompletedByFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel?
            .WhenAnyValue(vm => vm.CompletedOnButtonTitle)
            .Select(title => title != "Completed On")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => CompletedOnFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel?
            .WhenAnyValue(vm => vm.SystemButtonTitle)
            .Select(title => title != "System")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => SystemFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        // A null summary model hides the bar.
        ViewModel?
            .WhenAnyValue(vm => vm.SummaryBarModel)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateSummaryBar)
            .DisposeWith(disposables);

        // Any change set from the models, whether add, remove or update, triggers a full
        // selection-state pass over the visible rows.
        ViewModel?.Models
            .Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => ReloadTaskList())
            .DisposeWith(disposables);

        // The toggle's value is ignored; any change to it forces the same pass.
        ViewModel?
            .WhenAnyValue(vm => vm.ViewReloadToggle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => ReloadTaskList())
            .DisposeWith(disposables);

        // Everything below uses the view model directly, so it stops here when there is none.
        if (ViewModel is null)
        {
            return;
        }

        caseCreateButton = TaskListGrid.AddAdorner(new CaseCreateButtonAdorner(TaskListGrid), ViewModel.ShowCaseCreateCommand);
        // The adorner is copied to a local so disposal removes the one added in this activation,
        // even if the field is reassigned on a later one.
        var addedAdorner = caseCreateButton;
        Disposable.Create(() => AdornerLayer.GetAdornerLayer(TaskListGrid)?.Remove(addedAdorner!))
            .DisposeWith(disposables);

        // The case-create button's visibility follows CanBulkUpdate.
        ViewModel
            .WhenAnyValue(vm => vm.CanBulkUpdate)
            .Select(canCreateCase => canCreateCase
                ? Visibility.Visible
                : Visibility.Collapsed)
            .ObserveOn(RxApp.MainThreadScheduler)
            .BindTo(caseCreateButton, adorner => adorner.Visibility)
            .DisposeWith(disposables);

        // Each filter button opens its own picker through the bound command.
        this.BindCommand(ViewModel, vm => vm.ShowContractPickerCommand, v => v.ContractFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowLocationPickerCommand, v => v.LocationFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowStatePickerCommand, v => v.StateFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowTemplatePickerCommand, v => v.TemplateFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowFormTypePickerCommand, v => v.FormFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowUpdatedByPickerCommand, v => v.UpdatedByFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowCompletedByPickerCommand, v => v.CompletedByFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowCompletedOnPickerCommand, v => v.CompletedOnFilterButton)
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
        // The favourite state swaps both the glyph and the tooltip so they always agree.
        ViewModel.WhenAnyValue(vm => vm.IsFavorite)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isFavorite =>
            {
                AddToFavoritesGlyph.Glyph = isFavorite ? "\uE735" : "\uE734";
                AddToFavoritesButton.ToolTip = isFavorite ? AppResources.RemoveFromFavorites : AppResources.AddToFavorites;
            })
            .DisposeWith(disposables);

        if (ViewModel is null)
        {
            return;
        }

        ListBoxDeviceTaskList.ConfigureInfiniteScroll(ViewModel);

        FilterTabControl.EnableSwipe();

        // A negative index means no earlier selection, so none is restored.
        if (ViewModel.SelectedIndex < 0)
        {
            return;
        }

        ListBoxDeviceTaskList.SelectedIndex = ViewModel.SelectedIndex;
    }

    protected override Size MeasureOverride(Size constraint)
    {
        // The delta is the width the filter grid spends on content other than the tab control,
        // taken from the last layout pass. For example, a constraint of 800 with a grid at 600 and
        // tab control at 450 gives a delta of 150, so the tab control is measured at 650.
        var filterGridWidthDelta = FiltersGrid.ActualWidth - FilterTabControl.ActualWidth;
        var desiredSize = new Size(
            Math.Max(constraint.Width - filterGridWidthDelta, 0),
            FilterTabControl.ActualHeight
        );

        FilterTabControl.Measure(desiredSize);

        return base.MeasureOverride(constraint);
    }

    private void UpdateUi(bool hasNoTasks)
    {
        TextBoxNoTasks.Visibility = hasNoTasks ? Visibility.Visible : Visibility.Hidden;
        ListBoxDeviceTaskList.Visibility = hasNoTasks ? Visibility.Hidden : Visibility.Visible;
    }

    private void UpdateSummaryBar(EntityListSummaryBarModel summaryBarModel)
    {
        // The parameter is checked for null because the view model's summary can be absent.
        SummaryBarTextBlock.Visibility = summaryBarModel is null ? Visibility.Collapsed : Visibility.Visible;

        if (summaryBarModel is null)
        {
            return;
        }

        SummaryBarTextBlock.Text = summaryBarModel.GetSummaryText();
    }

    /// <summary>
    /// Clearing a box changes its text, which raises TextChanged and queues an empty filter for
    /// that column.
    /// </summary>
    private void ClearSystemNameSearchButton_OnClick(object sender, RoutedEventArgs e) => SystemNameSearchTextBox.Clear();
    private void ClearSystemTypeSearchButton_OnClick(object sender, RoutedEventArgs e) => SystemTypeSearchTextBox.Clear();
    private void ClearTemplateTypeSearchButton_OnClick(object sender, RoutedEventArgs e) => TemplateTypeSearchTextBox.Clear();

    /// <summary>
    /// The item template sets each status button's Tag to its row; the tap opens the task's actions,
    /// its read-only form or its details, as the row's status calls for.
    /// </summary>
    private void StatusButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Senders that are not a RadButton carrying a TaskListModel tag are ignored.
        if (sender is RadButton { Tag: TaskListModel model })
        {
            ViewModel?.HandleStatusTapCommand.InvokeCommand(model);
        }
    }

    private void SystemNameSearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        // The text is handed to the handler's queue rather than applied to the view model
        // directly.
        systemNameFilter.Queue(SystemNameSearchTextBox.Text);
    }

    private void SystemTypeSearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        systemTypeFilter.Queue(SystemTypeSearchTextBox.Text);
    }

    private void TemplateTypeSearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        templateTypeFilter.Queue(TemplateTypeSearchTextBox.Text);
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        // Each handler is invalidated whenever the view model is replaced.
        systemNameFilter.Invalidate();
        systemTypeFilter.Invalidate();
        templateTypeFilter.Invalidate();
    }

    public override void Dispose()
    {
        base.Dispose();

        // The filter handlers are created once in the constructor, so they are disposed here
        // rather than with each activation.
        systemNameFilter.Dispose();
        systemTypeFilter.Dispose();
        templateTypeFilter.Dispose();
    }

    private void ReloadTaskList()
    {
        // Row selection is only wired when bulk updates are enabled.
        if (!BranchBehaviors.AreWindowsBulkUpdatesEnabled)
        {
            return;
        }

        // Only view models that track selection can supply the per-row state.
        if (ViewModel is not IIsSelectable viewModel)
        {
            return;
        }

        // Items here are the rows from the bound collection, so rows added or replaced since the
        // last pass are also wired.
        foreach (var item in ListBoxDeviceTaskList.Items)
        {
            if (item is TaskListModel taskListModel)
            {
                // The toggle action is looked up by Id each time a row is selected, not captured
                // when the row is wired.
                taskListModel.OnSelected = () => viewModel.GetSelectionToggleAction(taskListModel.Id).Invoke();
                // The row's checked state is reset from the view model, so it matches after
                // reloads or select-all.
                taskListModel.IsSelected = viewModel.IsSelected(taskListModel.Id);
            }
        }
    }
}
