/*
 * Shows a work ticket's task list and its filter bar, and rewires both whenever the view model
 * changes. Task models arriving from the view model's change set are wrapped as list items on the
 * UI thread and bound into a local collection, which the list box displays. Selecting an item runs
 * the view model's details command with that item's task id. Each filter button is marked active
 * when its title differs from its default label, and is bound to the command that opens its
 * picker. On activation the view restores the saved selection, and during measuring the filter tab
 * control is sized to the width left in the filters grid.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;

using DynamicData;
using DynamicData.Binding;

using static LordaLin.Imms.Models.EntityTaskListModel;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Extensions;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Utilities;

using ReactiveUI;

using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Interaction logic for WorkTicketTaskListView.xaml
/// </summary>
[ContentPresentation(ContentId = "NavigationView.NavCenterView", Tag = "CenterFrame")]
public sealed partial class WorkTicketTaskListView : UserControlView<WorkTicketTaskListViewModel>
{
    /// <summary>
    /// Compares selections by task id rather than by reference, so two list items wrapping tasks
    /// with the same id count as the same selection; if both models are null, the ids compare as
    /// null and are equal.
    /// </summary>
    private readonly RadListBoxSelectionHandler<TaskListItem> selectionHandler;
    private readonly IObservableCollection<TaskListItem> taskListItems = new ObservableCollectionExtended<TaskListItem>();


    public WorkTicketTaskListView()
    {
        InitializeComponent();

        // Built after InitializeComponent because TaskListBox is only assigned once the XAML has
        // loaded.
        selectionHandler = new RadListBoxSelectionHandler<TaskListItem>(
            TaskListBox,
            static (a, b) => a?.Model?.TaskId == b?.Model?.TaskId);
    }


    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);
        // With no view model there is nothing to wire, so none of the subscriptions below are made
        // and nothing is added to the disposables.
        if (ViewModel == null)
        {
            return;
        }

        // Changes are moved to the main thread before Transform and Bind, because Bind mutates
        // taskListItems, which the list box reads on the UI thread. IsCenterFrame is read when
        // each item is created, so a later change to it does not affect items that already exist.
        ViewModel.TaskModels
            .Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Transform(it => new TaskListItem(it, ViewModel.IsCenterFrame))
            .Bind(taskListItems)
            .Subscribe()
            .DisposeWith(disposables);

        TaskListBox.ItemsSource = taskListItems;
        // The handler is replaced on every view model change. ViewModel is read when the event
        // fires, and the null-conditional skips the command if the view model has been cleared by
        // then.
        selectionHandler.SelectionChanged = taskListItem =>
            ViewModel?.ShowTaskDetailsCommand.InvokeCommand(taskListItem.Model.TaskId);


        // The entity button compares its title against a constant from BaseTaskListViewModel,
        // while the buttons below compare against literal labels. For example, a location title of
        // "Location" leaves that button inactive, and any other text makes it active.
        ViewModel.WhenAnyValue(vm => vm.EntityButtonTitle)
            .Select(title => title != BaseTaskListViewModel.EntityKey)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => EntityFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.SystemButtonTitle)
            .Select(title => title != "System")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => SystemFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.LocationButtonTitle)
            .Select(title => title != "Location")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => LocationFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.AssigneeButtonTitle)
            .Select(title => title != "Assignee")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => AssigneeFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.StateButtonTitle)
            .Select(title => title != "Status")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => StateFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.DueDateButtonTitle)
            .Select(title => title != "Due Date")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => DueDateFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.UpdatedOnButtonTitle)
            .Select(title => title != "Updated On")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => UpdatedOnFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.FormTypeButtonTitle)
            .Select(title => title != "Form Type")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => FormTypeFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        // Exactly one of the list and the empty-state message is visible at a time.
        ViewModel.WhenAnyValue(vm => vm.HasNoTasks)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(hasNoTasks =>
            {
                TaskListBox.Visibility = hasNoTasks ? Visibility.Collapsed : Visibility.Visible;
                NoTasksTextBox.Visibility = hasNoTasks ? Visibility.Visible : Visibility.Collapsed;
            })
            .DisposeWith(disposables);


        this.BindCommand(ViewModel, vm => vm.ShowEntitiesPicker, v => v.EntityFilterButton)
            .DisposeWith(disposables);

        this.BindCommand(ViewModel, vm => vm.ShowSystemPicker, v => v.SystemFilterButton)
            .DisposeWith(disposables);

        this.BindCommand(ViewModel, vm => vm.ShowLocationPicker, v => v.LocationFilterButton)
            .DisposeWith(disposables);

        this.BindCommand(ViewModel, vm => vm.ShowAssigneePicker, v => v.AssigneeFilterButton)
            .DisposeWith(disposables);

        this.BindCommand(ViewModel, vm => vm.ShowStatePicker, v => v.StateFilterButton)
            .DisposeWith(disposables);

        this.BindCommand(ViewModel, vm => vm.ShowDueDatePicker, v => v.DueDateFilterButton)
            .DisposeWith(disposables);

        this.BindCommand(ViewModel, vm => vm.ShowUpdatedOnPicker, v => v.UpdatedOnFilterButton)
            .DisposeWith(disposables);

        this.BindCommand(ViewModel, vm => vm.ShowFormTypePicker, v => v.FormTypeFilterButton)
            .DisposeWith(disposables);

        this.BindCommand(ViewModel, vm => vm.ShowSortPicker, v => v.SortButton)
            .DisposeWith(disposables);

        // The favourite button saves this list as a favourite screen, or removes it (ST10); the
        // list embedded in the work ticket's tabs (not the centre frame) cannot be one, so it hides
        // there.
        this.OneWayBind(ViewModel, vm => vm.IsCenterFrame, v => v.AddToFavoritesButton.Visibility,
                isCenterFrame => isCenterFrame ? Visibility.Visible : Visibility.Collapsed)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ToggleAddToFavoritesCommand, v => v.AddToFavoritesButton)
            .DisposeWith(disposables);
        // The glyph and the tooltip switch together, so the icon and its hint always describe the
        // same action.
        ViewModel.WhenAnyValue(vm => vm.IsFavorite)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isFavorite =>
            {
                AddToFavoritesGlyph.Glyph = isFavorite ? "\uE735" : "\uE734";
                AddToFavoritesButton.ToolTip = isFavorite ? AppResources.RemoveFromFavorites : AppResources.AddToFavorites;
            })
            .DisposeWith(disposables);


        // Passes the view model's saved scroll position and its update callback to the list box,
        // so the list can restore its position and report changes back. It also hands the view
        // model to the list box for infinite scrolling.
        TaskListBox.ConfigureScrollViewer(ViewModel.ScrollPosition, ViewModel.UpdateScrollPosition);
        TaskListBox.ConfigureInfiniteScroll(ViewModel);
    }


    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        if (ViewModel == null)
        {
            return;
        }

        // Swipe is enabled on every activation, before the selection check, so it still applies
        // when no selection was saved.
        FilterTabControl.EnableSwipe();

        // A negative index means no saved selection, and in that case the list box's current
        // selection is left untouched.
        if (ViewModel.SelectedIndex < 0)
        {
            return;
        }

        TaskListBox.SelectedIndex = ViewModel.SelectedIndex;
    }


    // Resizes the filter tab control to fit the space left in the filters grid.
    protected override Size MeasureOverride(Size constraint)
    {
        // Uses ActualWidth values from the last layout pass. For example, a grid 800 wide with a
        // tab control 600 wide reserves 200; a constraint of 700 then measures the tab control at
        // 500. A constraint of 150 would give -50, which is clamped to 0.
        var extraWidth = FiltersGrid.ActualWidth - FilterTabControl.ActualWidth;
        var tabControlArea = new Size(
            Math.Max(constraint.Width - extraWidth, 0),
            FilterTabControl.ActualHeight);

        FilterTabControl.Measure(tabControlArea);
        // The base measure runs last, so the tab control's new desired size is already in place
        // when this control computes its own size.
        return base.MeasureOverride(constraint);
    }
}
