/*
 * Code-behind for a list view that mirrors its view model into controls. When the view model
 * changes, it hooks the summary text to the view model's summary model and configures the layout.
 * It binds the filter, sort and favorites buttons to view model commands, and copies the view
 * model's categories into a local collection that feeds the category list box. Selection moves
 * both ways: the view model's selected category is pushed into the list box, and a list box
 * selection goes back as an index through the category filter command. Every subscription and
 * binding here is tied to the disposables passed in.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

using DynamicData;
using DynamicData.Binding;

using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

using ReactiveUI;

using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "NavigationView.NavCenterView", Tag = "CenterFrame")]
public partial class PlansAndPermitsListView : UserControlView<PlansAndPermitsListViewModel>
{
    /// <summary>
    /// Created once per view and given to the list box as its items source, so each view model's
    /// categories are copied into this same collection on the main thread.
    /// </summary>
    private readonly IObservableCollection<CaseCategoryListModel> categories = new ObservableCollectionExtended<CaseCategoryListModel>();
    
    public PlansAndPermitsListView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        // Each new summary model is applied on the UI thread, where a null model hides the summary
        // text.
        ViewModel?.WhenAnyValue(vm => vm.SummaryBarModel)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateSummaryBar)
            .DisposeWith(disposables);
        if (ViewModel == null)
        {
            return;
        }
        
        // The layout is configured before the bindings below, which reach their buttons through
        // Layout.
        Layout.Configure(ViewModel, disposables);
        
        //Sync category box selection:
        ViewModel
            .WhenAnyValue(vm => vm.SelectedCategory)
            .Where(it => it != null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(category =>
            {
                // Null selections are filtered out above, so clearing the view model's category
                // leaves the list box showing its last selection.
                CategoryListBox.SelectedItem = category;
            })
            .DisposeWith(disposables);
        
        
        //View model commands:
        this.BindCommand(ViewModel, vm => vm.ShowGroupingPickerCommand, v => v.Layout.GroupingFilterButton)
            .DisposeWith(disposables);
        
        // Each filter button opens its own picker through the matching view model command, and the
        // binding ends when the disposables are disposed.
        this.BindCommand(ViewModel, vm => vm.ShowContractPickerCommand, v => v.Layout.ContractFilterButton)
            .DisposeWith(disposables);
        
        this.BindCommand(ViewModel, vm => vm.ShowStatePickerCommand, v => v.Layout.StateFilterButton)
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
        
        this.BindCommand(ViewModel, vm => vm.ShowSortPickerCommand, v => v.Layout.SortButton)
            .DisposeWith(disposables);

        this.BindCommand(ViewModel, vm => vm.ToggleAddToFavoritesCommand, v => v.Layout.AddToFavoritesButton)
            .DisposeWith(disposables);
        
        
        // The copy is bound before it becomes the list box's items source on the next line.
        ViewModel?.Categories.BindOnMainThread(categories, disposables);
        
        CategoryListBox.ItemsSource = categories;
    }

    private void OnCategoryItemClick(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not RadListBox { } categoryListBox)
        {
            return;
        }

        if (ViewModel == null)
        {
            return;
        }

        // The filter command gets the position of the selection in the list box, not the category
        // object itself.
        ViewModel.CategoryFilterCommand.InvokeCommand(categoryListBox.SelectedIndex);
    }

    private void UpdateSummaryBar(EntityListSummaryBarModel? summaryBarModel)
    {
        // The text is set only when a model is present, so a hidden block keeps its last text.
        Layout.SummaryBarTextBlock.Visibility = summaryBarModel != null ? Visibility.Visible : Visibility.Collapsed;
        if (summaryBarModel != null)
        {
            Layout.SummaryBarTextBlock.Text = summaryBarModel.GetSummaryText();
        }
    }
}
