/*
 * Shows a list of cases and keeps its controls in step with a CaseListViewModel while the view is
 * active. On each activation, the view model's Cases are copied into a local collection that feeds
 * the list box. Filter-button titles switch each button's active look, picker commands are bound
 * to their buttons, and a create-button adorner is placed over the grid. Scroll position, infinite
 * scrolling and the last selected index come from the view model. Picking a case invokes
 * ShowEntityDetailsCommand with its Id. The subscriptions are added to the activation's
 * CompositeDisposable, so they are torn down and rebuilt with each activation.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Documents;
using DynamicData.Binding;
using ReactiveUI;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Extensions;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View;
using LordaLin.Imms.Wpf.View.Adorners;
using LordaLin.Imms.Wpf.View.Extensions;
using Splat;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "NavigationView.NavCenterView", Tag = "CenterFrame")]
public partial class CaseListView : UserControlView<CaseListViewModel>
{
    /// <summary>
    /// Built once in the constructor. Items are matched by Id rather than by reference, so a
    /// refreshed instance of the same case counts as the same selection.
    /// </summary>
    private readonly RadListBoxSelectionHandler<CaseListModel> selectionHandler;
    /// <summary>
    /// Outlives activations. BindOnMainThread fills it from the view model, and the list box always
    /// reads from it rather than from the view model directly.
    /// </summary>
    private readonly IObservableCollection<CaseListModel> items = new ObservableCollectionExtended<CaseListModel>();
    /// <summary>
    /// Set only during an activation that reaches the adorner setup, which needs a non-null
    /// ViewModel.
    /// </summary>
    private Adorner? createButton;

    public CaseListView()
    {
        InitializeComponent();

        // The comparer is null-safe: two null items compare equal, and a null compared with a real
        // item does not.
        selectionHandler = new RadListBoxSelectionHandler<CaseListModel>(
            ListBoxCaseList,
            (x, y) => x?.Id == y?.Id,
            false);
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // Because of the null-conditional calls, a missing ViewModel means none of these
        // subscriptions are made. The later check then returns before any command binding.
        ViewModel?.WhenAnyValue(vm => vm.HasNoCases)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateUi)
            .DisposeWith(disposables);

        ViewModel?.Cases
            .BindOnMainThread(items, disposables);

        ListBoxCaseList.ItemsSource = items;

        // This is a plain assignment, not an event subscription. A later activation replaces the
        // handler instead of stacking a second one, so one selection produces one details command.
        selectionHandler.SelectionChanged = model =>
        {
            ViewModel?.ShowEntityDetailsCommand.InvokeCommand(model.Id);
        };

        // Unlike the other filter buttons, grouping is marked active on every title emission,
        // including the first value WhenAnyValue sends on subscription. It is never turned
        // inactive here.
        ViewModel?.WhenAnyValue(vm => vm.GroupingButtonTitle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => GroupFilterButton.SetActive(true))
            .DisposeWith(disposables);

        // A button is active only when its title differs from its default label. For example,
        // "Contract" yields inactive, while any other title yields active. The comparison is exact
        // and case-sensitive, so "contract" would also count as active.
        ViewModel?.WhenAnyValue(vm => vm.ContractButtonTitle)
            .Select(title => title != "Contract")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => ContractFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.StateButtonTitle)
            .Select(title => title != "Status")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => StateFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.CategoryButtonTitle)
            .Select(title => title != "Category")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => CategoryFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.SymptomButtonTitle)
            .Select(title => title != "Issue")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => SymptomFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.AssigneeButtonTitle)
            .Select(title => title != "Assignee")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => AssigneeFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.PriorityButtonTitle)
            .Select(title => title != "Priority")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => PriorityFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.LocationButtonTitle)
            .Select(title => title != "Location")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => LocationFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.CreatedButtonTitle)
            .Select(title => title != "Created")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => CreatedFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.UpdatedOnButtonTitle)
            .Select(title => title != "Updated")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => UpdatedOnFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.DueDateButtonTitle)
            .Select(title => title != "Due")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => DueDateFilterButton.SetActive(isActive))
            .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.SystemButtonTitle)
            .Select(title => title != "System")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => SystemFilterButton.SetActive(isActive))
            .DisposeWith(disposables);
        
        // A null summary model collapses the bar, as handled in UpdateSummaryBar.
        ViewModel?.WhenAnyValue(vm => vm.SummaryBarModel)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateSummaryBar)
            .DisposeWith(disposables);
        
        // The emitted value is ignored. Any change of ClearSelection, including the initial value
        // sent on subscription, empties the list's selection.
        ViewModel?.WhenAnyValue(vm => vm.ClearSelection)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                if (ListBoxCaseList != null)
                {
                    ListBoxCaseList.SelectedItem = null;
                }
            })
            .DisposeWith(disposables);
        
        // Everything below needs a concrete view model, since BindCommand and the remaining calls
        // dereference it directly.
        if (ViewModel == null)
        {
            return;
        }
        
        this.BindCommand(ViewModel, vm => vm.ShowGroupingPickerCommand, v => v.GroupFilterButton)
            .DisposeWith(disposables);
        
        this.BindCommand(ViewModel, vm => vm.ShowContractPickerCommand, v => v.ContractFilterButton)
            .DisposeWith(disposables);
        
        this.BindCommand(ViewModel, vm => vm.ShowStatePickerCommand, v => v.StateFilterButton)
            .DisposeWith(disposables);
        
        this.BindCommand(ViewModel, vm => vm.ShowCategoryPickerCommand, v => v.CategoryFilterButton)
            .DisposeWith(disposables);
        
        this.BindCommand(ViewModel, vm => vm.ShowSymptomPickerCommand, v => v.SymptomFilterButton)
            .DisposeWith(disposables);
        
        this.BindCommand(ViewModel, vm => vm.ShowAssigneePickerCommand, v => v.AssigneeFilterButton)
            .DisposeWith(disposables);
        
        this.BindCommand(ViewModel, vm => vm.ShowPriorityPickerCommand, v => v.PriorityFilterButton)
            .DisposeWith(disposables);
        
        this.BindCommand(ViewModel, vm => vm.ShowLocationPickerCommand, v => v.LocationFilterButton)
            .DisposeWith(disposables);
        
        this.BindCommand(ViewModel, vm => vm.ShowCreatedPickerCommand, v => v.CreatedFilterButton)
            .DisposeWith(disposables);
        
        this.BindCommand(ViewModel, vm => vm.ShowUpdatedOnPickerCommand, v => v.UpdatedOnFilterButton)
            .DisposeWith(disposables);
        
        this.BindCommand(ViewModel, vm => vm.ShowDueDatePickerCommand, v => v.DueDateFilterButton)
            .DisposeWith(disposables);
        
        this.BindCommand(ViewModel, vm => vm.ShowSystemPickerCommand, v => v.SystemFilterButton)
            .DisposeWith(disposables);
        
        this.BindCommand(ViewModel, vm => vm.ShowSortPickerCommand, v => v.SortButton)
            .DisposeWith(disposables);

        // The favourite button saves this list as a favourite screen, or removes it (ST10).
        this.BindCommand(ViewModel, vm => vm.ToggleAddToFavoritesCommand, v => v.AddToFavoritesButton)
            .DisposeWith(disposables);
        // Switches the glyph between two icon characters and the tooltip between the add and
        // remove texts, depending on whether the list is already a favourite.
        ViewModel.WhenAnyValue(vm => vm.IsFavorite)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isFavorite =>
            {
                AddToFavoritesGlyph.Glyph = isFavorite ? "\uE735" : "\uE734";
                AddToFavoritesButton.ToolTip = isFavorite ? AppResources.RemoveFromFavorites : AppResources.AddToFavorites;
            })
            .DisposeWith(disposables);
        
        if (ViewModel == null)
        {
            return;
        }
        
        // Set up the create button adorner with command
        createButton = CaseListGrid.AddAdorner(
            new CreateButtonAdorner(CaseListGrid),
            ViewModel.ShowCaseCreationFormCommand);
        
        // Bind visibility based on CanCreateCase
        ViewModel.WhenAnyValue(vm => vm.CanCreateCase)
            .Select(canCreate => canCreate ? Visibility.Visible : Visibility.Collapsed)
            .ObserveOn(RxApp.MainThreadScheduler)
            .BindTo(createButton, adorner => adorner.Visibility)
            .DisposeWith(disposables);

        // The stored offset is handed to the scroll viewer, and scroll changes are reported back
        // through UpdateScrollPosition, so the position can be restored on a later activation.
        ListBoxCaseList.ConfigureScrollViewer(ViewModel.ScrollPosition, ViewModel.UpdateScrollPosition);
        ListBoxCaseList.ConfigureInfiniteScroll(ViewModel);
        RadTabControlTouchHelper.EnableSwipe(FilterTabControl);
        
        // A negative stored index, such as -1, means there is no remembered selection, so the list
        // is left unselected.
        if (ViewModel.SelectedIndex < 0)
        {
            return;
        }

        ListBoxCaseList.SelectedIndex = ViewModel.SelectedIndex;
    }
    
    /// <summary>
    /// Gives the filter tab control only the width the side buttons leave free. The side-button
    /// width is measured from the previous layout pass's actual sizes. For example, with a grid
    /// width of 800 and a tab width of 650, the side buttons take 150. A constraint of 1000 then
    /// measures the tabs at 850. A constraint below 150 is clamped to 0 instead of going negative.
    /// </summary>
    protected override Size MeasureOverride(Size constraint)
    {
        var sideButtonsWidth = FiltersGrid.ActualWidth - FilterTabControl.ActualWidth;
        var availableSize = new Size(
            Math.Max(constraint.Width - sideButtonsWidth, 0),
            FilterTabControl.ActualHeight);
            
        FilterTabControl.Measure(availableSize);
        return base.MeasureOverride(constraint);
    }

    /// <summary>
    /// Hidden rather than Collapsed keeps both elements' layout space reserved, so switching
    /// between the empty message and the list does not reflow the grid.
    /// </summary>
    private void UpdateUi(bool hasNoCases)
    {
        TextBoxNoCases.Visibility = hasNoCases 
            ? Visibility.Visible 
            : Visibility.Hidden;
        ListBoxCaseList.Visibility = hasNoCases 
            ? Visibility.Hidden 
            : Visibility.Visible;
    }
    
    /// <summary>
    /// When the model is null, the bar is collapsed but its old text is left in place. It only
    /// becomes visible again once a new model supplies fresh text.
    /// </summary>
    private void UpdateSummaryBar(EntityListSummaryBarModel? summaryBarModel)
    {
        SummaryBarTextBlock.Visibility = summaryBarModel != null ? Visibility.Visible : Visibility.Collapsed;
        if (summaryBarModel != null)
        {
            SummaryBarTextBlock.Text = summaryBarModel.GetSummaryText();
        }
    }
}
