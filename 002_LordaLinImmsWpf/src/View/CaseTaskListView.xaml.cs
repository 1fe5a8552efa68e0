/*
 * Code-behind for a task list screen. It copies the view model's task collection into a local list
 * shown by TaskListBox, and sends a picked item's TaskId to the view model's details command. It
 * marks each filter button active whenever its title differs from the button's default title. It
 * also switches between the list and an empty-state text, and between add-to and remove-from
 * favourites. OnViewModelChanged makes all the bindings and registers each one with the
 * disposables it is given, OnActivated then restores the saved selection, and MeasureOverride fits
 * the filter tab control into the width left over.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Extensions;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "NavigationView.NavCenterView", Tag = "CenterFrame")]
public sealed partial class CaseTaskListView
{
	/// <summary>
	/// Matches items by Model.TaskId rather than by reference, so a rebuilt TaskListItem for the
	/// same task counts as the same selection; two items whose Model is null also compare equal.
	/// </summary>
	private readonly RadListBoxSelectionHandler<TaskListItem> selectionHandler;
	/// <summary>
	/// Created once per view and kept across view model changes; the DynamicData Bind below writes
	/// into it.
	/// </summary>
	private readonly IObservableCollection<TaskListItem> taskListItems = new ObservableCollectionExtended<TaskListItem>();

	public CaseTaskListView()
	{
		InitializeComponent();

		// Must come after InitializeComponent, because TaskListBox is only assigned there.
		selectionHandler = new RadListBoxSelectionHandler<TaskListItem>(TaskListBox, (x, y) => x?.Model?.TaskId == y?.Model?.TaskId);
	}

	protected override void OnViewModelChanged(System.Reactive.Disposables.CompositeDisposable disposables)
	{
		base.OnViewModelChanged(disposables);

		if (ViewModel is null) return;

		// Changes are moved to the UI thread before Transform and Bind, so the collection behind
		// ItemsSource only changes on that thread. With resetThreshold 25, a change set with more
		// than 25 changes is applied as one reset instead of item by item.
		ViewModel.TaskModels.Connect()
				 .ObserveOn(RxApp.MainThreadScheduler)
				 .Transform(it => new TaskListItem(it, ViewModel.IsCenterFrame))
				 .Bind(taskListItems, resetThreshold: 25)
				 .Subscribe()
				 .DisposeWith(disposables);

		TaskListBox.ItemsSource = taskListItems;

		// The null-conditional is needed because this handler can run after the view model has
		// been replaced or cleared.
		selectionHandler.SelectionChanged = taskListItem => ViewModel?.ShowTaskDetailsCommand.InvokeCommand(taskListItem.Model.TaskId);

		// Filter Button
		ViewModel.WhenAnyValue(vm => vm.EntityButtonTitle)
				 .Select(title => title != CaseTaskListViewModel.EntityKey)
				 .ObserveOn(RxApp.MainThreadScheduler)
				 .Subscribe(isActive => EntityFilterButton.SetActive(isActive))
				 .DisposeWith(disposables);

		// SystemFilter Button
		ViewModel.WhenAnyValue(vm => vm.SystemButtonTitle)
				 .Select(title => title != "System")
				 .ObserveOn(RxApp.MainThreadScheduler)
				 .Subscribe(isActive => SystemFilterButton.SetActive(isActive))
				 .DisposeWith(disposables);

		// LocationFilter Button
		ViewModel.WhenAnyValue(vm => vm.LocationButtonTitle)
				 .Select(title => title != "Location")
				 .ObserveOn(RxApp.MainThreadScheduler)
				 .Subscribe(isActive => LocationFilterButton.SetActive(isActive))
				 .DisposeWith(disposables);

		// AssigneeFilter Button
		ViewModel.WhenAnyValue(vm => vm.AssigneeButtonTitle)
				 .Select(title => title != "Assignee")
				 .ObserveOn(RxApp.MainThreadScheduler)
				 .Subscribe(isActive => AssigneeFilterButton.SetActive(isActive))
				 .DisposeWith(disposables);

		// StateFilter Button
		ViewModel.WhenAnyValue(vm => vm.StateButtonTitle)
				 .Select(title => title != "Status")
				 .ObserveOn(RxApp.MainThreadScheduler)
				 .Subscribe(isActive => StateFilterButton.SetActive(isActive))
				 .DisposeWith(disposables);

		// DueDateFilter Button
		ViewModel.WhenAnyValue(vm => vm.DueDateButtonTitle)
				 .Select(title => title != "Due Date")
				 .ObserveOn(RxApp.MainThreadScheduler)
				 .Subscribe(isActive => DueDateFilterButton.SetActive(isActive))
				 .DisposeWith(disposables);

		// UpdatedOnFilter Button
		ViewModel.WhenAnyValue(vm => vm.UpdatedOnButtonTitle)
				 .Select(title => title != "Updated On")
				 .ObserveOn(RxApp.MainThreadScheduler)
				 .Subscribe(isActive => UpdatedOnFilterButton.SetActive(isActive))
				 .DisposeWith(disposables);

		// FormTypeFilter Button
		ViewModel.WhenAnyValue(vm => vm.FormTypeButtonTitle)
				 .Select(title => title != "Form Type")
				 .ObserveOn(RxApp.MainThreadScheduler)
				 .Subscribe(isActive => FormTypeFilterButton.SetActive(isActive))
				 .DisposeWith(disposables);

		// HasNoTasks
		ViewModel.WhenAnyValue(vm => vm.HasNoTasks)
			     .ObserveOn(RxApp.MainThreadScheduler)
				 .Subscribe(hasNoTasks =>
				 {
					 // The two visibilities are always opposite, so exactly one of the list and
					 // the empty-state text shows.
					 TaskListBox.Visibility = hasNoTasks ? Visibility.Collapsed : Visibility.Visible;
					 NoTasksTextBox.Visibility = hasNoTasks ? Visibility.Visible : Visibility.Collapsed;
				 })
				 .DisposeWith(disposables);

		// FilterButton
		this.BindCommand(ViewModel, vm => vm.ShowEntitiesPicker, v => v.EntityFilterButton)
			 .DisposeWith(disposables);

		// Each picker binding is disposed with the others, so a new view model never inherits
		// commands from the old one.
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

		// Sorting
		this.BindCommand(ViewModel, vm => vm.ShowSortPicker, v => v.SortButton)
			 .DisposeWith(disposables);

		// Favourites: the button saves this list as a favourite screen, or removes it (ST10); the
		// list embedded in the case's tabs (not the centre frame) cannot be one, so it hides there.
		this.OneWayBind(ViewModel, vm => vm.IsCenterFrame, v => v.AddToFavoritesButton.Visibility,
				isCenterFrame => isCenterFrame ? Visibility.Visible : Visibility.Collapsed)
			 .DisposeWith(disposables);
		this.BindCommand(ViewModel, vm => vm.ToggleAddToFavoritesCommand, v => v.AddToFavoritesButton)
			 .DisposeWith(disposables);
		// One flag drives both the glyph and the tooltip, so the two cannot disagree.
		ViewModel.WhenAnyValue(vm => vm.IsFavorite)
				 .ObserveOn(RxApp.MainThreadScheduler)
				 .Subscribe(isFavorite =>
				 {
					 AddToFavoritesGlyph.Glyph = isFavorite ? "\uE735" : "\uE734";
					 // The tooltip names the action a click would take: remove when the list is
					 // already a favourite, add otherwise.
					 AddToFavoritesButton.ToolTip = isFavorite ? AppResources.RemoveFromFavorites : AppResources.AddToFavorites;
				 })
				 .DisposeWith(disposables);

		// Configure ScrollViewer.
		TaskListBox.ConfigureScrollViewer(ViewModel.ScrollPosition, ViewModel.UpdateScrollPosition);
		// ViewModel cannot be null here because of the early return above; the ! only silences the
		// nullability warning.
		TaskListBox.ConfigureInfiniteScroll(ViewModel!);
	}

	protected override void OnActivated(System.Reactive.Disposables.CompositeDisposable disposables)
	{
		base.OnActivated(disposables);

		if (ViewModel is null) return;

		// Runs on each activation, before the selection is restored.
		FilterTabControl.EnableSwipe();

		// Retore selected index.
		if (ViewModel.SelectedIndex < 0) return;

		// A negative saved index, such as -1, means nothing was selected, so the list's current
		// selection is left alone.
		TaskListBox.SelectedIndex = ViewModel.SelectedIndex;
	}

	protected override Size MeasureOverride(Size constraint)
	{
		// Calculate initial width and height of TabControl:
		// Width = Limited to Grid dimension  - TabControl default width.
		//  * 'constraint.Width' = Grid width.
		//  * 'FiltersGrid.ActualWidth' = TabControl default width in this control.
		// Height = TabControl default height since this one does not change.
		var widthDifference = FiltersGrid.ActualWidth - FilterTabControl.ActualWidth; // to remove label column width.
		// ActualWidth values come from the previous layout pass. For example, with FiltersGrid at
		// 500 and FilterTabControl at 380, widthDifference is 120, so a 400-wide constraint gives
		// the tabs 280. A 100-wide constraint would give -20, which is clamped to 0 because Size
		// rejects negative widths.
		var tabSize = new Size(Math.Max(constraint.Width - widthDifference, 0), FilterTabControl.ActualHeight);
		// The tab control is measured here, before base, so it gets the reduced width instead of
		// the full constraint.
		FilterTabControl.Measure(tabSize);

		// The rest of the layout is measured normally, and its result is what the view reports.
		return base.MeasureOverride(constraint);
	}
}
