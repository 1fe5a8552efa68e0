/*
 * Shows the case list for a LotoCaseListViewModel and wires its toolbar and summary bar to that
 * view model. The constructor loads the list's item template. Each time the view model changes,
 * the view follows SummaryBarModel to update the summary text and hands the view model to the
 * layout. It also binds the filter, sort and favorites buttons to their commands. Every
 * subscription and binding is added to the supplied disposables set, so they end together.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.View.Layouts;
using LordaLin.Imms.Wpf.Utilities;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(
    ContentId = "NavigationView.NavCenterView",
    Tag = "CenterFrame"
)]
public partial class LotoCaseListView : UserControlView<LotoCaseListViewModel>
{
    /// <inheritdoc />
    public LotoCaseListView()
    {
        InitializeComponent();
        // FindResource throws if the key cannot be resolved from the layout, so the template must
        // be defined there; this runs after InitializeComponent because Layout only exists once
        // the XAML is loaded.
        Layout.ListBoxCaseList.ItemTemplate = (System.Windows.DataTemplate)Layout.FindResource("LotoCaseListModelTemplate");
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);
        
        // With no view model, nothing is subscribed or bound beyond what the base call set up.
        if (ViewModel is not {} viewModel)
        {
            return;
        }
        
        // WhenAnyValue emits the current value at once, so the summary bar is correct before any
        // change. ObserveOn moves the update onto the UI thread, because WPF elements may only be
        // changed on their own dispatcher thread.
        viewModel.WhenAnyValue(vm => vm.SummaryBarModel)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateSummaryBar)
            .DisposeWith(disposables);

        if (ViewModel == null) return;

        // The layout gets the same disposables, so its own subscriptions end with the ones below.
        Layout.Configure<LotoCaseListViewModel.Parameter>(ViewModel, disposables);

        // Each BindCommand sets the button's command to the view model's, so a click runs it and
        // CanExecute drives the button's enabled state; the binding is released with disposables.
        this.BindCommand(ViewModel, vm => vm.ShowGroupingPickerCommand, v => v.Layout.GroupingFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowContractPickerCommand, v => v.Layout.ContractFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowStatePickerCommand, v => v.Layout.StateFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowCategoryPickerCommand, v => v.Layout.CategoryFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowSymptomPickerCommand, v => v.Layout.SymptomFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowAssigneePickerCommand, v => v.Layout.AssigneeFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowPriorityPickerCommand, v => v.Layout.PriorityFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowLocationPickerCommand, v => v.Layout.LocationFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowCreatedPickerCommand, v => v.Layout.CreatedFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowUpdatedOnPickerCommand, v => v.Layout.UpdatedOnFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowDueDatePickerCommand, v => v.Layout.DueDateFilterButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowSystemPickerCommand, v => v.Layout.SystemFilterButton)
            .DisposeWith(disposables);

        // Sorting and favorites follow the same binding pattern as the filter buttons above.
        this.BindCommand(ViewModel, vm => vm.ShowSortPickerCommand, v => v.Layout.SortButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ToggleAddToFavoritesCommand, v => v.Layout.AddToFavoritesButton)
            .DisposeWith(disposables);
    }

    private void UpdateSummaryBar(EntityListSummaryBarModel? summaryBarModel)
    {
        // Collapsed rather than Hidden, so the text block takes no layout space. For example, a
        // null model collapses it and leaves the old text in place, because the text is only
        // written when a model exists.
        Layout.SummaryBarTextBlock.Visibility = summaryBarModel != null ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        if (summaryBarModel != null)
        {
            Layout.SummaryBarTextBlock.Text = summaryBarModel.GetSummaryText();
        }
    }
}
