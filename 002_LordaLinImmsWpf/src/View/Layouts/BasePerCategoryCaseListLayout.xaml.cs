/*
 * Connects a case-list view to a per-category view model and keeps the view in step with it.
 * Configure must be called once the view model exists. It sets the DataContext and pushes
 * view-model changes into the controls: the case list, filter captions and highlight states, sort
 * icon, favorite glyph and button visibility. It also wires up commands, a floating create button
 * drawn as an adorner, scroll-position restore and infinite scroll. Every subscription is added to
 * the caller's CompositeDisposable, so disposing it stops all updates. MeasureOverride limits the
 * filter tab strip to the width its sibling controls leave free.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Extensions;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Adorners;
using ReactiveUI;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts;

public partial class BasePerCategoryCaseListLayout
{
    /// <summary>
    /// Tracks the list box selection and reports it through SelectionChanged, which Configure
    /// assigns.
    /// </summary>
    private readonly RadListBoxSelectionHandler<Models.CaseListModel> selectionHandler;
    
    public BasePerCategoryCaseListLayout()
    {
        InitializeComponent();
        
        // Two case models count as the same item when their Ids match, and the null-conditional
        // accesses mean two nulls also match. This keeps a selection recognized when the list is
        // refreshed with new model instances.
        selectionHandler = new RadListBoxSelectionHandler<Models.CaseListModel>(
            ListBoxCaseList,
            (x, y) => x?.Id == y?.Id,
            false);
    }

    /// <summary>
    /// Main-thread copy of the view model's case stream. It is the list box's ItemsSource, so it
    /// must only change on the UI thread.
    /// </summary>
    private readonly DynamicData.Binding.IObservableCollection<Models.CaseListModel> items =
        new DynamicData.Binding.ObservableCollectionExtended<Models.CaseListModel>();

    /// <summary>
    /// Every ObserveOn(RxApp.MainThreadScheduler) below sends view-model changes to the UI thread
    /// before they touch a control. WhenAnyValue emits the current value as soon as it is
    /// subscribed, so each control starts in the right state without a separate initial assignment.
    /// </summary>
    public void Configure<TParameter>(BasePerCategoryCaseListViewModel<TParameter> viewModel, CompositeDisposable disposables)
        where TParameter : BaseCaseListParameter, new()
    {
        DataContext = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        
        ArgumentNullException.ThrowIfNull(disposables);
        
        // Reacts only to changes in HasNoCases. If NoCasesText changes while HasNoCases stays the
        // same, the placeholder text is not updated.
        viewModel.WhenAnyValue(vm => vm.HasNoCases)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(hasNoCases => UpdateUi(hasNoCases, viewModel))
            .DisposeWith(disposables);
        
        // The binding fills items before ItemsSource is set, so the list box attaches to a
        // collection that is already being kept up to date.
        viewModel.Cases.BindOnMainThread(items, disposables);
        ListBoxCaseList.ItemsSource = items;
        
        // Selecting a case runs the details command with only that case's Id, not the model
        // itself.
        selectionHandler.SelectionChanged = model => 
            viewModel.ShowEntityDetailsCommand.InvokeCommand(model.Id);
        
        // Filter button headers
        viewModel.WhenAnyValue(vm => vm.GroupingButtonTitle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(title => GroupingFilterButton.Header = title)
            .DisposeWith(disposables);
        
        viewModel.WhenAnyValue(vm => vm.ContractButtonTitle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(title => ContractFilterButton.Header = title)
            .DisposeWith(disposables);
        
        viewModel.WhenAnyValue(vm => vm.StateButtonTitle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(title => StateFilterButton.Header = title)
            .DisposeWith(disposables);
        
        viewModel.WhenAnyValue(vm => vm.CategoryButtonTitle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(title => CategoryFilterButton.Header = title)
            .DisposeWith(disposables);
        
        viewModel.WhenAnyValue(vm => vm.SymptomButtonTitle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(title => SymptomFilterButton.Header = title)
            .DisposeWith(disposables);
        
        viewModel.WhenAnyValue(vm => vm.AssigneeButtonTitle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(title => AssigneeFilterButton.Header = title)
            .DisposeWith(disposables);
        
        viewModel.WhenAnyValue(vm => vm.PriorityButtonTitle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(title => PriorityFilterButton.Header = title)
            .DisposeWith(disposables);
        
        viewModel.WhenAnyValue(vm => vm.LocationButtonTitle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(title => LocationFilterButton.Header = title)
            .DisposeWith(disposables);
        
        viewModel.WhenAnyValue(vm => vm.CreatedButtonTitle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(title => CreatedFilterButton.Header = title)
            .DisposeWith(disposables);
        
        viewModel.WhenAnyValue(vm => vm.UpdatedOnButtonTitle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(title => UpdatedOnFilterButton.Header = title)
            .DisposeWith(disposables);
        
        viewModel.WhenAnyValue(vm => vm.DueDateButtonTitle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(title => DueDateFilterButton.Header = title)
            .DisposeWith(disposables);
        
        viewModel.WhenAnyValue(vm => vm.SystemButtonTitle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(title => SystemFilterButton.Header = title)
            .DisposeWith(disposables);
        
        // Filter button active states
        viewModel.WhenAnyValue(vm => vm.GroupingButtonTitle)
            .Select(title => title != "Grouping")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => GroupingFilterButton.SetActive(isActive))
            .DisposeWith(disposables);
        
        // A filter button is highlighted when its caption differs from the fixed default caption
        // in the Select. For example, StateButtonTitle "Status" leaves the button plain, and any
        // other text highlights it. These literals must match the view model's default titles
        // exactly, including case.
        viewModel.WhenAnyValue(vm => vm.ContractButtonTitle)
            .Select(title => title != "Contract")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => ContractFilterButton.SetActive(isActive))
            .DisposeWith(disposables);
        
        viewModel.WhenAnyValue(vm => vm.StateButtonTitle)
            .Select(title => title != "Status")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => StateFilterButton.SetActive(isActive))
            .DisposeWith(disposables);
        
        viewModel.WhenAnyValue(vm => vm.CategoryButtonTitle)
            .Select(title => title != "Category")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => CategoryFilterButton.SetActive(isActive))
            .DisposeWith(disposables);
        
        // The symptom filter's default caption is "Issue", not "Symptom", so this button is plain
        // only while that exact text is shown.
        viewModel.WhenAnyValue(vm => vm.SymptomButtonTitle)
            .Select(title => title != "Issue")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => SymptomFilterButton.SetActive(isActive))
            .DisposeWith(disposables);
        
        viewModel.WhenAnyValue(vm => vm.AssigneeButtonTitle)
            .Select(title => title != "Assignee")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => AssigneeFilterButton.SetActive(isActive))
            .DisposeWith(disposables);
        
        viewModel.WhenAnyValue(vm => vm.PriorityButtonTitle)
            .Select(title => title != "Priority")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => PriorityFilterButton.SetActive(isActive))
            .DisposeWith(disposables);
        
        viewModel.WhenAnyValue(vm => vm.LocationButtonTitle)
            .Select(title => title != "Location")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => LocationFilterButton.SetActive(isActive))
            .DisposeWith(disposables);
        
        viewModel.WhenAnyValue(vm => vm.CreatedButtonTitle)
            .Select(title => title != "Created")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => CreatedFilterButton.SetActive(isActive))
            .DisposeWith(disposables);
        
        // The UpdatedOn button is compared with "Updated" and the due-date button with "Due", not
        // with their property names.
        viewModel.WhenAnyValue(vm => vm.UpdatedOnButtonTitle)
            .Select(title => title != "Updated")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => UpdatedOnFilterButton.SetActive(isActive))
            .DisposeWith(disposables);
        
        viewModel.WhenAnyValue(vm => vm.DueDateButtonTitle)
            .Select(title => title != "Due")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => DueDateFilterButton.SetActive(isActive))
            .DisposeWith(disposables);
        
        viewModel.WhenAnyValue(vm => vm.SystemButtonTitle)
            .Select(title => title != "System")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActive => SystemFilterButton.SetActive(isActive))
            .DisposeWith(disposables);
        
        // Runs at subscribe time too, so the sort icon's geometry is set before first display.
        viewModel.WhenAnyValue(vm => vm.SortAscending)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(sortAscending => UpdateSortIcon(sortAscending))
            .DisposeWith(disposables);
        
        // Favorites and actions
        viewModel.WhenAnyValue(vm => vm.IsFavorite)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isFavorite => AddToFavoritesGlyph.Glyph = isFavorite ? "\uE735" : "\uE734")
            .DisposeWith(disposables);
        
        // Collapsed rather than Hidden, so when the refresh button is not shown it takes up no
        // space in the toolbar.
        viewModel.WhenAnyValue(vm => vm.ShouldDisplayRefreshCategoryCaseButton)
            .Select(display => display ? Visibility.Visible : Visibility.Collapsed)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(visibility => SynchronizeByCategoryButton.Visibility = visibility)
            .DisposeWith(disposables);
        
        // Read once here and not observed. If the view model changes ShowCategoryFilter or
        // ShowSymptomsFilter later, the buttons keep their first visibility.
        CategoryFilterButton.Visibility = viewModel.ShowCategoryFilter 
            ? Visibility.Visible 
            : Visibility.Collapsed;
        SymptomFilterButton.Visibility = viewModel.ShowSymptomsFilter 
            ? Visibility.Visible 
            : Visibility.Collapsed;
        
        // Commands are assigned directly, so each button's enabled state follows its command's
        // CanExecute.
        ResetFiltersToDefaultButton.Command = viewModel.ResetFiltersToDefaultCommand;
        SynchronizeByCategoryButton.Command = viewModel.SynchronizeByCategoryCommand;
        // Downloads the cases assigned to the user (the UserCases loader).
        SynchronizeUserCasesButton.Command = viewModel.SynchronizeUserCasesCommand;
        
        // Create button overlay
        var adornerLayer = AdornerLayer.GetAdornerLayer(CaseListGrid);
        // The create button is drawn on the adorner layer over CaseListGrid, so it floats above
        // the list instead of taking part in the grid's layout.
        var createButtonadorner = new CreateButtonAdorner(CaseListGrid);
        // GetAdornerLayer returns null when no adorner layer is found above CaseListGrid. In that
        // case the adorner is not shown, but the event binding and visibility binding below are
        // still set on it.
        adornerLayer?.Add(createButtonadorner);
        
        var showCaseCreationFormCommand = viewModel.ShowCaseCreationFormCommand;
        
        // A MouseUp on the adorner runs ShowCaseCreationFormCommand with no parameter, because
        // PassEventArgsToCommand is false.
        Telerik.Windows.Controls.EventToCommandBehavior.GetEventBindings(createButtonadorner)
            .Add(new Telerik.Windows.Controls.EventBinding
            {
                EventName = "MouseUp",
                Command = showCaseCreationFormCommand,
                PassEventArgsToCommand = false
            });
        
        // The create button is collapsed whenever CanCreateCase is false, so it can be neither
        // seen nor clicked.
        viewModel.WhenAnyValue(vm => vm.CanCreateCase)
            .Select(canCreate => canCreate ? Visibility.Visible : Visibility.Collapsed)
            .ObserveOn(RxApp.MainThreadScheduler)
            .BindTo(createButtonadorner, adorner => adorner.Visibility)
            .DisposeWith(disposables);
        
        // Starts the list at the view model's saved ScrollPosition and reports each scroll change
        // back through UpdateScrollPosition. This lets the position survive the view being
        // rebuilt.
        ListBoxCaseList.ConfigureScrollViewer(
            initialVerticalOffset: viewModel.ScrollPosition,
            onScrollChangedCallback: viewModel.UpdateScrollPosition);
        // Infinite scroll receives the whole view model, so paging goes through it and not through
        // the view.
        ListBoxCaseList.ConfigureInfiniteScroll(viewModel);
        
        FilterTabControl.EnableSwipe();
    }
    
    /// <summary>
    /// Limits the filter tab strip to the width that the other children of FiltersGrid leave free,
    /// before the normal measure pass runs.
    /// </summary>
    protected override Size MeasureOverride(Size constraint)
    {
        // The ActualWidth values come from the last layout pass, so the difference is the width
        // the tab strip's siblings took up at that time. Example: FiltersGrid 600 and
        // FilterTabControl 450 give widthUsed 150.
        var widthUsed = FiltersGrid.ActualWidth - FilterTabControl.ActualWidth;
        // Continuing the example, a 800-wide constraint gives the tab strip 650. Math.Max keeps
        // the width at zero or above when the constraint is narrower than widthUsed. The height
        // stays at the strip's current ActualHeight.
        var measureSize = new Size(Math.Max(constraint.Width - widthUsed, 0), FilterTabControl.ActualHeight);
        FilterTabControl.Measure(measureSize);
        return base.MeasureOverride(constraint);
    }
    
    /// <summary>
    /// Swaps between the empty-list message and the list itself. Hidden is used, not Collapsed, so
    /// both controls keep their layout space and the page does not move when the list empties or
    /// fills.
    /// </summary>
    private void UpdateUi<TParameter>(bool hasNoCases, BaseCaseListViewModel<TParameter> viewModel)
        where TParameter : BaseCaseListParameter, new()
    {
        TextBoxNoCases.Visibility = hasNoCases ? Visibility.Visible : Visibility.Hidden;
        ListBoxCaseList.Visibility = hasNoCases ? Visibility.Hidden : Visibility.Visible;
        // NoCasesText is read from the view model each time HasNoCases changes, so the message is
        // set even while it is hidden.
        TextBoxNoCases.Content = viewModel.NoCasesText;
    }

    /// <summary>
    /// The sort button shows an up arrow while the list sorts ascending and a down arrow otherwise.
    /// </summary>
    private void UpdateSortIcon(bool sortAscending)
    {
        // A new geometry is parsed from the path string on every toggle. The first string draws a
        // triangle with its point at the top, and the second one with its point at the bottom.
        SortIconGeometry.IconGeometry = Geometry.Parse(sortAscending ? "M5,0 L10,10 L0,10 Z" : "M0,0 L10,0 L5,10 Z");
    }
}
