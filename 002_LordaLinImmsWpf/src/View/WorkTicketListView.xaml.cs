/*
 * Code-behind for the work-ticket list screen: on activation it wires the view model's properties
 * and commands to the list box, filter tabs, summary bar and favourite button. Each subscription
 * is moved onto the main scheduler and added to the activation's CompositeDisposable, so they all
 * end together when that is disposed. Ticket rows flow from the view model into a local observable
 * collection that feeds the list box. A selection handler turns a picked row into a call of the
 * view model's detail command with the ticket's Id. MeasureOverride separately sizes the filter
 * tab strip to the width left over in its grid.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Extensions;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Interaction logic for WorkTicketListView.xaml
/// </summary>
[ContentPresentation(ContentId = "NavigationView.NavCenterView", Tag = "CenterFrame")]
public partial class WorkTicketListView : UserControlView<WorkTicketListViewModel>
{
    /// <summary>
    /// Compares tickets by Id, so two model instances with the same Id count as the same selection.
    /// </summary>
    private readonly RadListBoxSelectionHandler<WorkTicketListModel> selectionHandler;
    /// <summary>
    /// Lives as long as the view; each activation binds the view model's WorkTickets into it and
    /// sets it as the list box source.
    /// </summary>
    private readonly IObservableCollection<WorkTicketListModel> items = new ObservableCollectionExtended<WorkTicketListModel>();

    public WorkTicketListView()
    {
        this.InitializeComponent();
        // The comparer uses ?., so it tolerates nulls, and two null models compare equal.
        this.selectionHandler = new RadListBoxSelectionHandler<WorkTicketListModel>(this.ListBoxWorkTicketList,
            (x, y) => x?.Id == y?.Id, false);
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        // Every ViewModel?. call below is skipped when no view model is set; the command bindings
        // further down return early instead.
        this.ViewModel?.WhenAnyValue(vm => vm.HasNoWorkTickets)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(this.UpdateUi)
            .DisposeWith(disposables);

        this.ViewModel?.WorkTickets.BindOnMainThread(this.items, disposables);
        this.ListBoxWorkTicketList.ItemsSource = this.items;
        // Reassigned on each activation, so only the current view model receives detail requests;
        // a selection made while the view model is null is ignored.
        this.selectionHandler.SelectionChanged = model =>
        {
            if (this.ViewModel is null)
            {
                return;
            }
            this.ViewModel.ShowEntityDetailsCommand.InvokeCommand(model.Id);
        };

        this.ViewModel?.WhenAnyValue(vm => vm.GroupingButtonTitle)
           .ObserveOn(RxApp.MainThreadScheduler)
           .Subscribe(_ => this.GroupingFilterButton.SetActive(true))
           .DisposeWith(disposables);

        // Each filter tab is lit whenever its title differs from its default label. For example, a
        // ContractButtonTitle of "Contract" leaves the tab inactive, and any other text activates
        // it. The string comparison is exact and case-sensitive.
        this.ViewModel?.WhenAnyValue(vm => vm.ContractButtonTitle)
            .Select(title => title != "Contract")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => this.ContractFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        this.ViewModel?.WhenAnyValue(vm => vm.CategoryButtonTitle)
            .Select(title => title != "Category")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => this.CategoryFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        this.ViewModel?.WhenAnyValue(vm => vm.StateButtonTitle)
            .Select(title => title != "Status")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => this.StateFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        this.ViewModel?.WhenAnyValue(vm => vm.PriorityButtonTitle)
            .Select(title => title != "Priority")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => this.PriorityFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        this.ViewModel?.WhenAnyValue(vm => vm.LocationButtonTitle)
            .Select(title => title != "Location")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => this.LocationFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        this.ViewModel?.WhenAnyValue(vm => vm.AssignedToButtonTitle)
            .Select(title => title != "Assigned To")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => this.AssignedToFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        this.ViewModel?.WhenAnyValue(vm => vm.ScheduledDateButtonTitle)
            .Select(title => title != "Scheduled Date")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => this.ScheduledDateFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        // The due-date tab reads "Due Date: <choice>" and counts as active unless all are shown.
        this.ViewModel?.WhenAnyValue(vm => vm.DueDateButtonTitle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(title =>
            {
                this.DueDateFilterButton.Header = $"{AppResources.DueDate}: {title}";
                this.DueDateFilterButton.SetActive(title != AppResources.All);
            })
            .DisposeWith(disposables);

        this.ViewModel?.WhenAnyValue(vm => vm.SummaryBarModel)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(this.UpdateSummaryBar)
            .DisposeWith(disposables);

        // Any change of ClearSelection drops the list box selection, whatever the new value is.
        this.ViewModel?.WhenAnyValue(vm => vm.ClearSelection)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                if (this.ListBoxWorkTicketList is null)
                {
                    return;
                }

                this.ListBoxWorkTicketList.SelectedItem = null;
            })
            .DisposeWith(disposables);

        // Command bindings need a non-null view model, so activation stops here without one; the
        // subscriptions above were already no-ops in that case.
        if (this.ViewModel is null)
        {
            return;
        }

        this.BindCommand(this.ViewModel, vm => vm.ShowGroupingPicker, v => v.GroupingFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(this.ViewModel, vm => vm.ShowContractPicker, v => v.ContractFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(this.ViewModel, vm => vm.ShowCategoryPicker, v => v.CategoryFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(this.ViewModel, vm => vm.ShowStatePicker, v => v.StateFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(this.ViewModel, vm => vm.ShowPriorityPicker, v => v.PriorityFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(this.ViewModel, vm => vm.ShowLocationPicker, v => v.LocationFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(this.ViewModel, vm => vm.ShowAssignedToPicker, v => v.AssignedToFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(this.ViewModel, vm => vm.ShowScheduledDatePicker, v => v.ScheduledDateFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(this.ViewModel, vm => vm.ShowSortPicker, v => v.SortButton)
            .DisposeWith(disposables);
        this.BindCommand(this.ViewModel, vm => vm.ShowDueDatePickerCommand, v => v.DueDateFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(this.ViewModel, vm => vm.ResetFiltersToDefaultCommand, v => v.ResetFiltersToDefaultButton)
            .DisposeWith(disposables);
        // The favourite button saves this list as a favourite screen, or removes it (ST10).
        this.BindCommand(this.ViewModel, vm => vm.ToggleAddToFavoritesCommand, v => v.AddToFavoritesButton)
            .DisposeWith(disposables);
        this.ViewModel.WhenAnyValue(vm => vm.IsFavorite)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isFavorite =>
            {
                // Switches between two glyphs and the matching tooltip, so the button offers
                // removal when the list is already a favourite and adding otherwise.
                this.AddToFavoritesGlyph.Glyph = isFavorite ? "\uE735" : "\uE734";
                this.AddToFavoritesButton.ToolTip = isFavorite ? AppResources.RemoveFromFavorites : AppResources.AddToFavorites;
            })
            .DisposeWith(disposables);

        this.ListBoxWorkTicketList.ConfigureScrollViewer(this.ViewModel.ScrollPosition, this.ViewModel.UpdateScrollPosition);
        this.ListBoxWorkTicketList.ConfigureInfiniteScroll(this.ViewModel);
        this.FilterTabControl.EnableSwipe();

        // A negative SelectedIndex, such as -1, means there is no row to restore. Otherwise the
        // list box gets the stored index after its ItemsSource was set above.
        if (this.ViewModel.SelectedIndex < 0)
        {
            return;
        }
        
        this.ListBoxWorkTicketList.SelectedIndex = this.ViewModel.SelectedIndex;
    }

    /// <summary>
    /// Gives the tab strip the constraint width minus the space that the rest of FiltersGrid
    /// already uses, at its current height. Example: a constraint of 800, a FiltersGrid of 600 and
    /// a tab control of 450 leave 150 for the rest, so the strip is measured at 650. With a
    /// constraint of 100 the result would be -50, so Math.Max clamps it to 0.
    /// </summary>
    protected override Size MeasureOverride(Size constraint)
    {
        var targetWidth = this.FiltersGrid.ActualWidth - this.FilterTabControl.ActualWidth;
        Size size = new(Math.Max(constraint.Width - targetWidth, 0), this.FilterTabControl.ActualHeight);
        this.FilterTabControl.Measure(size);
        return base.MeasureOverride(constraint);
    }

    private void UpdateUi(bool hasNoWorkTickets)
    {
        // Exactly one of the empty-list message and the list is visible at a time.
        this.TextBoxNoCases.Visibility = hasNoWorkTickets ? Visibility.Visible : Visibility.Collapsed;
        this.ListBoxWorkTicketList.Visibility = hasNoWorkTickets ? Visibility.Collapsed : Visibility.Visible;
    }

    private void UpdateSummaryBar(EntityListSummaryBarModel? summaryBarModel)
    {
        // Hidden rather than Collapsed keeps the bar's space reserved, so the layout does not
        // shift. The text is only set for a non-null model, so a hidden bar keeps its last text.
        this.SummaryBarTextBlock.Visibility = summaryBarModel is not null ? Visibility.Visible : Visibility.Hidden;
        if (summaryBarModel is not null)
        {
            this.SummaryBarTextBlock.Text = summaryBarModel.GetSummaryText();
        }
    }
}
