/*
 * Code-behind for a work package list. On activation it copies the view model's WorkPackages
 * changes into a local observable collection, which serves as the list box's ItemsSource. It also
 * wires view-model properties to the empty-state text, the summary text, the filter buttons'
 * active states and the favourite glyph. Selecting a row sends that row's Id to the details
 * command, and the ClearSelection property resets the selection. Every subscription and command
 * binding is added to the activation's CompositeDisposable, so they are released together when it
 * is disposed.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Extensions;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "NavigationView.NavCenterView", Tag = "CenterFrame")]
public partial class WorkPackageListView
{
    /// <summary>
    /// Created once per view and kept across activations, so OnActivated empties it before binding
    /// to the view model again.
    /// </summary>
    private readonly IObservableCollection<WorkPackageListModel> items = new ObservableCollectionExtended<WorkPackageListModel>();
    private readonly RadListBoxSelectionHandler<WorkPackageListModel> selectionHandler;

    public WorkPackageListView()
    {
        InitializeComponent();
        // Rows are matched by Id, and two null models also compare as equal; the final false is
        // passed through to the handler unchanged.
        selectionHandler = new RadListBoxSelectionHandler<WorkPackageListModel>(ListBoxWorkPackageList, (x, y) => x?.Id == y?.Id, false);
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // Switches between the empty-state text and the list; ObserveOn moves each update onto the
        // UI thread before it touches controls.
        ViewModel?
            .WhenAnyValue(vm => vm.HasNoWorkPackages)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateUi)
            .DisposeWith(disposables);

        // Emptied so rows left from an earlier activation do not stay in the list before the new
        // binding fills it.
        items.Clear();
        ViewModel?.WorkPackages.BindOnMainThread(items, disposables);

        ListBoxWorkPackageList.ItemsSource = items;
        // Each activation replaces the previous callback. A null model is ignored, so clearing the
        // selection does not open details; otherwise only the model's Id reaches the command.
        selectionHandler.SelectionChanged = model =>
        {
            if (model == null)
                return;

            ViewModel?.ShowWorkPackageDetailsCommand.InvokeCommand(model.Id);

        };

        // A filter button shows as active when its title differs from its default label. For
        // example, the title "Priority & Timing" gives false (inactive), and any other title gives
        // true.
        ViewModel?.WhenAnyValue(vm => vm.PriorityAndTimingButtonTitle)
                  .Select(title => title != "Priority & Timing")
                  .ObserveOn(RxApp.MainThreadScheduler)
                  .Subscribe(isActive => PriorityAndTimingFilterButton.SetActive(isActive))
                  .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.AssigneeButtonTitle)
                  .Select(title => title != "Assignee")
                  .ObserveOn(RxApp.MainThreadScheduler)
                  .Subscribe(isActive => AssigneeFilterButton.SetActive(isActive))
                  .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.WbsButtonTitle)
                  .Select(title => title != "WBS")
                  .ObserveOn(RxApp.MainThreadScheduler)
                  .Subscribe(isActive => WbsFilterButton.SetActive(isActive))
                  .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.StatusButtonTitle)
                  .Select(title => title != "Status")
                  .ObserveOn(RxApp.MainThreadScheduler)
                  .Subscribe(isActive => StatusFilterButton.SetActive(isActive))
                  .DisposeWith(disposables);

        // Same rule, but the default label is read from AppResources instead of a literal.
        ViewModel?.WhenAnyValue(vm => vm.UnscheduledButtonTitle)
                  .Select(title => title != AppResources.ScheduledPlusUnscheduled)
                  .ObserveOn(RxApp.MainThreadScheduler)
                  .Subscribe(isActive => UnscheduledFilterButton.SetActive(isActive))
                  .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.ContractButtonTitle)
                  .Select(title => title != "Contract")
                  .ObserveOn(RxApp.MainThreadScheduler)
                  .Subscribe(isActive => ContractFilterButton.SetActive(isActive))
                  .DisposeWith(disposables);

        // A null summary model hides the summary text; see UpdateSummaryBar.
        ViewModel?.WhenAnyValue(x => x.SummaryBarModel)
                  .ObserveOn(RxApp.MainThreadScheduler)
                  .Subscribe(UpdateSummaryBar)
                  .DisposeWith(disposables);

        // Any emitted value, whatever it holds, sets the list's selection to none.
        ViewModel?.WhenAnyValue(vm => vm.ClearSelection)
                  .ObserveOn(RxApp.MainThreadScheduler)
                  .Subscribe((_) =>
                  {
                      if (ListBoxWorkPackageList is null)
                          return;

                      ListBoxWorkPackageList.SelectedItem = null;
                  })
                  .DisposeWith(disposables);

        // Command bindings need a non-null view model, so they are grouped under this one check.
        if (ViewModel is not null)
        {
            this.BindCommand(ViewModel, vm => vm.ShowPriorityAndTimingPickerCommand, v => v.PriorityAndTimingFilterButton).DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.ShowAssigneesPickerCommand, v => v.AssigneeFilterButton).DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.ShowWbsPickerCommand, v => v.WbsFilterButton).DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.ShowStatusPickerCommand, v => v.StatusFilterButton).DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.ToggleUnscheduledCommand, v => v.UnscheduledFilterButton).DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.ShowContractsPickerCommand, v => v.ContractFilterButton).DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.ResetFiltersCommand, v => v.ResetFiltersButton).DisposeWith(disposables);
            // The favourite button saves this list as a favourite screen, or removes it (ST10).
            this.BindCommand(ViewModel, vm => vm.ToggleAddToFavoritesCommand, v => v.AddToFavoritesButton).DisposeWith(disposables);
            // Switches both the glyph and the tooltip between the add and remove states as
            // IsFavorite changes.
            ViewModel.WhenAnyValue(vm => vm.IsFavorite)
                     .ObserveOn(RxApp.MainThreadScheduler)
                     .Subscribe(isFavorite =>
                     {
                         AddToFavoritesGlyph.Glyph = isFavorite ? "\uE735" : "\uE734";
                         AddToFavoritesButton.ToolTip = isFavorite ? AppResources.RemoveFromFavorites : AppResources.AddToFavorites;
                     })
                     .DisposeWith(disposables);
            ListBoxWorkPackageList.ConfigureInfiniteScroll(ViewModel);

            FilterTabControl.EnableSwipe();

            // A negative index means there is no earlier selection to restore; otherwise the view
            // model's index is reapplied to the list.
            if(ViewModel.SelectedIndex >= 0)
                ListBoxWorkPackageList.SelectedIndex = ViewModel.SelectedIndex;
        }
    }

    protected override Size MeasureOverride(Size constraint)
    {
        // availableWidth is the part of the grid not taken by the tab control. For example, with a
        // grid of 800 and a tab control of 500 it is 300, so a constraint width of 1000 measures
        // the tab control at 700, never below 0.
        var availableWidth = FiltersGrid.ActualWidth - FilterTabControl.ActualWidth;
        Size childConstraint = new Size(Math.Max(constraint.Width - availableWidth, 0), FilterTabControl.ActualHeight);
        FilterTabControl.Measure(childConstraint);
        return base.MeasureOverride(constraint);
    }

    private void UpdateUi(bool hasNoWorkPackages)
    {
        // Hidden rather than Collapsed, so each element keeps its layout space while it is
        // invisible.
        TextBoxNoWorkPackages.Visibility = hasNoWorkPackages ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        ListBoxWorkPackageList.Visibility = hasNoWorkPackages ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
    }

    private void UpdateSummaryBar(EntityListSummaryBarModel? summaryBarModel)
    {
        // Text is set only for a non-null model; when the block is hidden, its last text stays in
        // place.
        SummaryBarTextBlock.Visibility = summaryBarModel is not null ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;

        if (summaryBarModel is not null)
        {
            SummaryBarTextBlock.Text = summaryBarModel.GetSummaryText();
        }
    }
}
