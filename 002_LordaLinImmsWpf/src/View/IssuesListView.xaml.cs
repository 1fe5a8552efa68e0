/*
 * Connects the issues list view model to its layout control. When the view model changes, the
 * summary bar follows SummaryBarModel, the layout is configured, and each filter, sort and
 * favourite button is bound to its command. Every subscription and binding is added to the given
 * disposables, so it ends when those are disposed.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using DynamicData;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "NavigationView.NavCenterView", Tag = "CenterFrame")]
public partial class IssuesListView : UserControlView<IssuesListViewModel>
{
    public IssuesListView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        // Subscribed before the null check; when ViewModel is null the null-conditional skips the
        // whole chain.
        this.ViewModel?
            .WhenAnyValue(vm => vm.SummaryBarModel)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(this.UpdateSummaryBar)
            .DisposeWith(disposables);
        
        if (this.ViewModel == null)
        {
            return;
        }

        Layout.Configure(this.ViewModel, disposables);

        // Twelve filter buttons follow, each bound to the command that shows that filter's picker.
        this.BindCommand(this.ViewModel, vm => vm.ShowGroupingPickerCommand, v => v.Layout.GroupingFilterButton).DisposeWith(disposables);
        this.BindCommand(this.ViewModel, vm => vm.ShowContractPickerCommand, v => v.Layout.ContractFilterButton).DisposeWith(disposables);
        this.BindCommand(this.ViewModel, vm => vm.ShowStatePickerCommand, v => v.Layout.StateFilterButton).DisposeWith(disposables);
        this.BindCommand(this.ViewModel, vm => vm.ShowCategoryPickerCommand, v => v.Layout.CategoryFilterButton).DisposeWith(disposables);
        this.BindCommand(this.ViewModel, vm => vm.ShowSymptomPickerCommand, v => v.Layout.SymptomFilterButton).DisposeWith(disposables);
        this.BindCommand(this.ViewModel, vm => vm.ShowAssigneePickerCommand, v => v.Layout.AssigneeFilterButton).DisposeWith(disposables);
        this.BindCommand(this.ViewModel, vm => vm.ShowPriorityPickerCommand, v => v.Layout.PriorityFilterButton).DisposeWith(disposables);
        this.BindCommand(this.ViewModel, vm => vm.ShowLocationPickerCommand, v => v.Layout.LocationFilterButton).DisposeWith(disposables);
        this.BindCommand(this.ViewModel, vm => vm.ShowCreatedPickerCommand, v => v.Layout.CreatedFilterButton).DisposeWith(disposables);
        this.BindCommand(this.ViewModel, vm => vm.ShowUpdatedOnPickerCommand, v => v.Layout.UpdatedOnFilterButton).DisposeWith(disposables);
        this.BindCommand(this.ViewModel, vm => vm.ShowDueDatePickerCommand, v => v.Layout.DueDateFilterButton).DisposeWith(disposables);
        this.BindCommand(this.ViewModel, vm => vm.ShowSystemPickerCommand, v => v.Layout.SystemFilterButton).DisposeWith(disposables);
        
        this.BindCommand(this.ViewModel, vm => vm.ShowSortPickerCommand, v => v.Layout.SortButton).DisposeWith(disposables);
        this.BindCommand(this.ViewModel, vm => vm.ToggleAddToFavoritesCommand, v => v.Layout.AddToFavoritesButton).DisposeWith(disposables);
    }

    /// <summary>
    /// A null model hides the summary bar; its previous text is left as it was and is replaced only
    /// when a non-null model arrives.
    /// </summary>
    private void UpdateSummaryBar(EntityListSummaryBarModel? summaryBarModel)
    {
        this.Layout.SummaryBarTextBlock.Visibility = summaryBarModel != null ? Visibility.Visible : Visibility.Collapsed;

        if (summaryBarModel != null)
        {
            this.Layout.SummaryBarTextBlock.Text = summaryBarModel.GetSummaryText();
        }
    }
}
