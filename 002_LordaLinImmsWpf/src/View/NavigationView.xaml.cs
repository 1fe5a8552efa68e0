/*
 * Connects the navigation pane, toolbar buttons, popups, search box and recent-screens list to two
 * view models: the first MainViewModel found in the IViewModelStore service, and this view's own
 * NavigationViewModel. When the view model changes, control events are forwarded to view-model
 * commands and methods, and view-model properties are pushed back into control state through
 * WhenAnyValue subscriptions, most of them moved to the main thread first. Every subscription is
 * registered in the supplied CompositeDisposable. The three NavView event handlers attached at the
 * end are plain .NET handlers and are removed in OnDeactivated. The recent list is a local
 * collection rebuilt from the view model's RecentScreens, and how many recent entries fit is
 * worked out from the pane's measured height.
 */
using System.Globalization;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DynamicData.Binding;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Models;
using static LordaLin.Imms.Models.SelectedCalendar;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Layouts;
using LordaLin.Imms.Wpf.View.Utilities;
using Microsoft.Extensions.DependencyInjection;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using Telerik.Windows.Controls;
using LordaLin.Imms.Wpf.Controls;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(WindowId = "MainWindow", ContentId = "MainWindow.MainView")]
public partial class NavigationView : UserControlView<NavigationViewModel>
{
    /// <summary>
    /// Number of items declared in the pane's XAML, less one. UpdateRecentItemsCount multiplies it
    /// by the measured item height to get the space those items take up.
    /// </summary>
    private readonly int staticNavItemsCount;
    /// <summary>
    /// Backs RecentListBox.ItemsSource. UpdateRecentList clears it and fills it again from
    /// RecentScreens on every change, so it never holds items from an earlier snapshot.
    /// </summary>
    private readonly IObservableCollection<RecentScreenListItem> recentScreenItems = new ObservableCollectionExtended<RecentScreenListItem>();

    public NavigationView()
    {
        InitializeComponent();

        // Must come after InitializeComponent, because the items only exist once the XAML is
        // loaded. For example, 16 declared items give a count of 15.
        staticNavItemsCount = ((CollectionView)NavView.Items).Count - 1;
    }

    /// <summary>
    /// Runs each time a view model is attached. Anything disposed through the composite stops when
    /// it is disposed. The NavView handlers added at the end are instead detached in OnDeactivated.
    /// </summary>
    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        var mainViewModel = Imms.App.Services.GetService<IViewModelStore>()?.OfType<MainViewModel>().FirstOrDefault();
        if (mainViewModel is not null)
        {
            // The popup is opened first, and then the command is invoked to fill it. The same
            // open-then-command order is used for the work activity and case filter selectors.
            DeviceContainerSelectorButton.Events()
                .Click
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    DeviceContainerSelectorPopup.IsOpen = true;
                    mainViewModel.DisplayProjectHierarchyCommand.InvokeCommand();
                })
                .DisposeWith(disposables);

            WorkActivitySelectorButton.Events()
                .Click
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    // A disabled state shows a warning and returns without opening the popup.
                    // UpdateWorkActivityButton shows the same state by switching the button to the
                    // unavailable brush.
                    if (!mainViewModel.WorkActivityState.IsEnabled)
                    {
                        MessageBox.Show(AppResources.PleaseDisableCustomReportToViewAllWorkPicker,
                            string.Empty, MessageBoxButton.OK,
                            MessageBoxImage.Warning);

                        return;
                    }

                    WorkActivitySelectorPopup.IsOpen = true;
                    mainViewModel.DisplayWorkActivityCommand.InvokeCommand();
                })
                .DisposeWith(disposables);

            CaseFilterButton.Events()
                .Click
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    CaseFilterPopup.IsOpen = true;
                    mainViewModel.DisplayCaseFilterCommand.InvokeCommand();
                })
                .DisposeWith(disposables);

            // These three buttons only ask the view model to switch type. Their checked state is
            // set back by SetSelectedCalendar when SelectedCalendar changes, so the toggles follow
            // the view model instead of the click.
            CalendarDayButton.Events()
                .Click
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => mainViewModel.SetCalendarType(CalendarType.Day))
                .DisposeWith(disposables);

            CalendarWeekButton.Events()
                .Click
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => mainViewModel.SetCalendarType(CalendarType.Week))
                .DisposeWith(disposables);

            CalendarMonthButton.Events()
                .Click
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => mainViewModel.SetCalendarType(CalendarType.Month))
                .DisposeWith(disposables);

            CalendarTodayButton.Events()
                .Click
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => mainViewModel.ShowTodayCalendar())
                .DisposeWith(disposables);

            CalendarFiltersButton.Events()
                .Click
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => mainViewModel.ShowCalendarFilters())
                .DisposeWith(disposables);

            CalendarAddToFavoritesButton.Events()
                .Click
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => mainViewModel.CalendarToggleAddToFavorites())
                .DisposeWith(disposables);

            // Shows the current device container's name as the button text. Select dereferences
            // the container, so this stream expects a non-null DeviceContainer.
            mainViewModel.WhenAnyValue(vm => vm.DeviceContainer)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(deviceContainer => deviceContainer.Name)
                .BindTo(this, it => it.DeviceContainerSelectorButton.Content)
                .DisposeWith(disposables);

            // Reads MainViewModel through this view's own view model, not the store lookup. If
            // either link is null, the null-conditional operator skips the whole chain and no
            // subscription is made.
            ViewModel?.MainViewModel?.WhenAnyValue(vm => vm.CanSelectSystem)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(canSelect => DeviceContainerSelectorButton.IsEnabled = canSelect)
                .DisposeWith(disposables);

            // Select runs before ObserveOn, so only the Visibility assignment is moved to the main
            // thread. The boolean-to-visibility mapping runs on the thread that raised the change.
            mainViewModel.WhenAnyValue(vm => vm.IsApplicationPreloading)
                .Select(isApplicationPreloading => isApplicationPreloading
                    ? Visibility.Visible
                    : Visibility.Collapsed)
                .ObserveOn(RxApp.MainThreadScheduler)
                .BindTo(PreloadProgressBar, it => it.Visibility)
                .DisposeWith(disposables);

            // Three sources write WorkActivitySelectorButton.Content: this name, a non-blank
            // WorkActivityName, and a non-blank state title in UpdateWorkActivityButton. Whichever
            // emits last wins.
            mainViewModel.WhenAnyValue(v => v.WorkActivity)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(workActivity => workActivity.Name)
                .BindTo(this, it => it.WorkActivitySelectorButton.Content)
                .DisposeWith(disposables);

            // Blank or whitespace names are filtered out, so they never replace the text already
            // shown.
            mainViewModel.WhenAnyValue(vm => vm.WorkActivityName)
                .Where(text => !string.IsNullOrWhiteSpace(text))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(text => WorkActivitySelectorButton.Content = text)
                .DisposeWith(disposables);

            // Each new state sets the button's title, visibility and foreground through
            // UpdateWorkActivityButton.
            mainViewModel.WhenAnyValue(vm => vm.WorkActivityState)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(UpdateWorkActivityButton)
                .DisposeWith(disposables);

            // CaseFilterName is bound as-is, so a null name shows an empty button.
            mainViewModel.WhenAnyValue(v => v.CaseFilterName)
                .ObserveOn(RxApp.MainThreadScheduler)
                .BindTo(this, it => it.CaseFilterButton.Content)
                .DisposeWith(disposables);

            // Only the visibility is driven here. Opening the case filter is handled by the click
            // subscription above.
            mainViewModel.WhenAnyValue(vm => vm.CaseFilterState)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(it => it.IsVisible
                    ? Visibility.Visible
                    : Visibility.Collapsed)
                .BindTo(this, v => v.CaseFilterButton.Visibility)
                .DisposeWith(disposables);

            // Shows or hides the calendar toolbar as a whole, including the day, week, month,
            // today, filters and favorites buttons inside it.
            mainViewModel.WhenAnyValue(vm => vm.IsCalendarVisible)
                .Select(it => it
                    ? Visibility.Visible
                    : Visibility.Collapsed)
                .ObserveOn(RxApp.MainThreadScheduler)
                .BindTo(this, v => v.CalendarContainer.Visibility)
                .DisposeWith(disposables);

            // When the side bar width cannot change, the drop-down button is disabled but its
            // current selection is kept.
            mainViewModel.WhenAnyValue(vm => vm.CanChangeSideBarWidth)
                .ObserveOn(RxApp.MainThreadScheduler)
                .BindTo(this, v => v.SidePanelModeButton.IsEnabled)
                .DisposeWith(disposables);

            // When full screen is not allowed, the Full entry in the width drop-down is hidden.
            // Other entries stay visible.
            mainViewModel.WhenAnyValue(vm => vm.IsFullScreenAllowed)
                .Select(it => it
                    ? Visibility.Visible
                    : Visibility.Collapsed)
                .ObserveOn(RxApp.MainThreadScheduler)
                .BindTo(this, v => v.SidePanelModeListBoxItemFull.Visibility)
                .DisposeWith(disposables);

            // Only the calendar type is passed on. Any type other than Day, Week or Month makes
            // SetSelectedCalendar throw.
            mainViewModel.WhenAnyValue(vm => vm.SelectedCalendar)
                .Select(selectedCalendar => selectedCalendar.Type)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(SetSelectedCalendar)
                .DisposeWith(disposables);

            // Builds a new glyph element on every change, because the button content is a visual
            // element and not a value.
            mainViewModel.WhenAnyValue(vm => vm.IsCalendarFavorite)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(
                    isFavorite =>
                    {
                        // Uses the XAML converter directly with no parameter, so the glyph string
                        // matches what the converter gives in bindings.
                        var glyph = (string)new IsFavoriteToGlyphConverter()
                            .Convert(isFavorite, typeof(string), null!, CultureInfo.InvariantCulture);

                        var glyphElement = new SegoeGlyph
                        {
                            Glyph = glyph,
                            FontSize = 16
                        };

                        // A resource reference, not a fixed brush, so the glyph picks up a new
                        // LabelPrimary brush if the resources change.
                        glyphElement.SetResourceReference(TextBlock.ForegroundProperty, "LabelPrimary");
                        CalendarAddToFavoritesButton.Content = glyphElement;
                    })
                .DisposeWith(disposables);

            // True gives the expanded pane and false the compact one. NavViewOnPaneOpened and
            // NavViewOnPaneClosed send user-driven pane changes back through ToggleWidthCommand.
            mainViewModel.WhenAnyValue(vm => vm.IsNavigationMenuExpanded)
                .Subscribe(it => NavView.DisplayMode = it ? NavigationViewDisplayMode.Expanded : NavigationViewDisplayMode.Compact)
                .DisposeWith(disposables);

            // Lays out the right panel for each width. Normal is 250 wide, Wide is 400, Full sizes
            // automatically and hides the centre, and None or FullHidden collapse the panel. Any
            // other value throws.
            mainViewModel.WhenAnyValue(vm => vm.SideBarWidth)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(mainViewSideBarWidth =>
                {
                    if (ViewModel is null)
                    {
                        return;
                    }

                    // Reset before the switch so that only the Full case leaves the centre hidden.
                    // Moving from Full to Normal, for example, shows the centre again.
                    ViewModel.IsCenterVisible = true;

                    switch (mainViewSideBarWidth)
                    {
                        case MainViewSideBarWidth.Normal:
                            NavRightView.Width = 250;
                            NavRightView.Visibility = Visibility.Visible;
                            break;
                        case MainViewSideBarWidth.Wide:
                            NavRightView.Width = 400;
                            NavRightView.Visibility = Visibility.Visible;
                            break;
                        case MainViewSideBarWidth.Full:
                            // NaN is WPF's automatic size, so the panel takes whatever width its
                            // layout slot gives it.
                            NavRightView.Width = double.NaN;
                            NavRightView.Visibility = Visibility.Visible;

                            ViewModel.IsCenterVisible = false;
                            break;
                        case MainViewSideBarWidth.None:
                        case MainViewSideBarWidth.FullHidden:
                            NavRightView.Visibility = Visibility.Collapsed;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(mainViewSideBarWidth), mainViewSideBarWidth,
                                null);
                    }

                    // Keeps the drop-down selection in step with the width, however the width was
                    // changed. Setting it raises the SelectionChanged handler below, which writes
                    // the same preference back. FullHidden has no item with a matching Tag, so
                    // the selection becomes null and that handler returns early.
                    SidePanelModeListBox.SelectedItem = SidePanelModeListBox.Items.OfType<FrameworkElement>()
                        .FirstOrDefault(x => Equals(x.Tag, mainViewSideBarWidth));

                    // Called last, after the panel layout and drop-down selection already reflect
                    // the new width.
                    mainViewModel.OnSideBarUpdated(mainViewSideBarWidth);
                })
                .DisposeWith(disposables);

            // This only ever collapses the get-started border when the placeholder is hidden.
            // Nothing here makes it visible again.
            mainViewModel.WhenAnyValue(vm => vm.IsPlaceholderTextVisible)
                .Where(visible => !visible)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => GetStartedBorder.Visibility = Visibility.Collapsed)
                .DisposeWith(disposables);

            // Any selection closes the drop-down first. Selections with no tag, such as the null
            // set for FullHidden, change nothing else. A tag is assumed to be a
            // MainViewSideBarWidth and is cast straight to one.
            SidePanelModeListBox.Events()
                .SelectionChanged
                .Subscribe(e =>
                {
                    SidePanelModeButton.IsOpen = false;

                    var tag = e.AddedItems.OfType<FrameworkElement>().FirstOrDefault()?.Tag;
                    if (tag is null)
                    {
                        return;
                    }

                    var mainViewSideBarWidth = (MainViewSideBarWidth)tag;
                    mainViewModel.SetSideBarWidthPreference(mainViewSideBarWidth, true);
                })
                .DisposeWith(disposables);

            mainViewModel.WhenAnyValue(vm => vm.IsExportVisible)
                .Select(it => it ? Visibility.Visible : Visibility.Collapsed)
                .ObserveOn(RxApp.MainThreadScheduler)
                .BindTo(this, v => v.ExportButton.Visibility)
                .DisposeWith(disposables);

            // Exactly one of the search layout and its expand button is visible at a time. Leaving
            // search clears the box, and entering it moves keyboard focus into the box.
            mainViewModel.WhenAnyValue(vm => vm.IsSearchActive)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(isActive =>
                {
                    SearchViewLayout.Visibility = isActive ? Visibility.Visible : Visibility.Collapsed;
                    ExpandSearchViewButton.Visibility = isActive ? Visibility.Collapsed : Visibility.Visible;

                    if (!isActive)
                    {
                        SearchBox.Clear();
                    }
                    else
                    {
                        SearchBox.Focus();
                    }
                })
                .DisposeWith(disposables);

            // Both scope radio buttons are shown or hidden together, so the user never sees only
            // one of them.
            mainViewModel.WhenAnyValue(vm => vm.CanSearchLocally)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(canSearch =>
                {
                    SearchAllRadioButton.Visibility = canSearch ? Visibility.Visible : Visibility.Collapsed;
                    SearchThisListRadioButton.Visibility = canSearch ? Visibility.Visible : Visibility.Collapsed;
                })
                .DisposeWith(disposables);

            // Copies a picked history entry into the box. For global search it also raises a
            // synthetic Enter KeyDown on SearchBox, which the KeyDown subscription below turns
            // into a submit. That needs an active input source to build the event args, so the
            // step is skipped without one.
            mainViewModel.WhenAnyValue(vm => vm.SearchHistorySelection)
                .Where(it => !string.IsNullOrEmpty(it))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(searchQuery =>
                {
                    SearchBox.CurrentText = searchQuery;

                    if (mainViewModel.IsGlobalSearch && Keyboard.PrimaryDevice.ActiveSource is not null)
                    {
                        SearchBox.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice,
                                Keyboard.PrimaryDevice.ActiveSource, Environment.TickCount, Key.Enter)
                            { RoutedEvent = KeyDownEvent });
                    }
                })
                .DisposeWith(disposables);

            // Every text change is reported, including changes made from code such as history
            // selection or Clear.
            SearchBox.Events()
                .TextChanged
                .Subscribe(_ => mainViewModel.OnSearchQueryUpdated(SearchBox.CurrentText))
                .DisposeWith(disposables);

            // Only Enter with non-blank text submits. The submit task is started and not awaited,
            // so the handler returns at once.
            SearchBox.Events()
                .KeyDown
                .Where(it => it.Key == Key.Enter && !string.IsNullOrWhiteSpace(SearchBox.CurrentText))
                .Subscribe(_ => mainViewModel.OnSearchQuerySubmitAsync(SearchBox.CurrentText).RunAndForget())
                .DisposeWith(disposables);

            ExpandSearchViewButton.Events()
                .Click
                .Subscribe(_ => mainViewModel.ActivateSearchCommand.InvokeCommand())
                .DisposeWith(disposables);

            // Works in two steps. A click with text in the box only clears it, and a click on an
            // empty box leaves search mode.
            ClearButton.Events()
                .Click
                .Subscribe(_ =>
                {
                    if (string.IsNullOrEmpty(SearchBox.CurrentText))
                    {
                        mainViewModel.DeactivateSearchCommand.InvokeCommand();
                    }
                    else
                    {
                        SearchBox.Clear();
                    }
                })
                .DisposeWith(disposables);

            // Switching scope passes the current text along, so the same query applies to the
            // newly chosen scope.
            SearchAllRadioButton.Events()
                .Checked
                .Subscribe(_ => mainViewModel.SetGlobalSearch(SearchBox.CurrentText))
                .DisposeWith(disposables);

            SearchThisListRadioButton.Events()
                .Checked
                .Subscribe(_ => mainViewModel.SetLocalSearch(SearchBox.CurrentText))
                .DisposeWith(disposables);

            // The scan runs as a fire-and-forget local function. The early return only ends the
            // lambda body before the local function declaration.
            ScanBarcodeButton.Events()
                .Click
                .Subscribe(_ =>
                {
                    ScanBarcode().RunAndForget();

                    return;

                    async Task ScanBarcode()
                    {
                        // The scanner is resolved on each click. GetRequiredService throws if no
                        // IBarcodeScanner is registered.
                        var scannedData =
                            await Imms.App.Services.GetRequiredService<IBarcodeScanner>().Scan();
                        // The callback opens search with true and puts the scanned query into the
                        // box, which also sends it through the TextChanged subscription.
                        await mainViewModel.SubmitScannedSearchAsync(scannedData, scannedQuery =>
                        {
                            mainViewModel.ActivateSearchCommand.InvokeCommand(true);
                            SearchBox.CurrentText = scannedQuery;
                        });
                    }
                })
                .DisposeWith(disposables);

            ExportButton.Events()
                .Click
                .Subscribe(_ => mainViewModel.ExportAsync().RunAndForget())
                .DisposeWith(disposables);
        }

        var navigationViewModel = ViewModel;
        if (navigationViewModel is not null)
        {
            // Builds the pane header from up to three lines: user name, an items-to-send line only
            // when the queue size is above zero, and the last-synchronised text. With a queue of 0
            // the header has just two lines.
            navigationViewModel.WhenAnyValue(vm => vm.UserName, vm => vm.ActionQueueSize,
                    vm => vm.LastSynchronizedText)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(record =>
                {
                    var stringBuilder = new StringBuilder(record.Item1);
                    if (record.Item2 > 0)
                    {
                        stringBuilder.Append($"{Environment.NewLine}{record.Item2.GetItemsToSendText()}");
                    }

                    stringBuilder.Append($"{Environment.NewLine}{record.Item3}");
                    NavView.PaneHeader = stringBuilder.ToString();
                })
                .DisposeWith(disposables);
        }

        var navigationViewModel1 = ViewModel;
        if (navigationViewModel1 is not null)
        {
            // Both values are combined so that a change to either one re-applies all menu
            // visibility through UpdateNavigationEntries.
            navigationViewModel1.WhenAnyValue(vm => vm.NavigationPermission, vm => vm.ShowPerCategoryCaseScreens,
                    (navigationPermission, showPerCategoryCaseScreens) =>
                        (navigationPermission, showPerCategoryCaseScreens))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(it => UpdateNavigationEntries(it.navigationPermission, it.showPerCategoryCaseScreens))
                .DisposeWith(disposables);
        }

        var navigationViewModel2 = ViewModel;
        if (navigationViewModel2 is not null)
        {
            // Highlights the pane item that matches the navigation point, so the selection follows
            // navigation that starts outside the pane.
            navigationViewModel2.WhenAnyValue(vm => vm.CurrentNavigationPoint)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(it =>
                {
                    // Drawing and DrawingSelector both highlight the Drawings item. Points not listed keep
                    // the current selection.
                    NavView.SelectedItem = it switch
                    {
                        NavigationPoint.HomeScreen => HomeNavItem,
                        NavigationPoint.Drawing => DrawingsNavItem,
                        NavigationPoint.DrawingSelector => DrawingsNavItem,
                        NavigationPoint.Devices => DevicesNavItem,
                        NavigationPoint.DeviceTasks => DeviceTasksNavItem,
                        NavigationPoint.Cases => CasesNavItem,
                        NavigationPoint.LotoCases => LotoCasesNavItem,
                        NavigationPoint.PlansAndPermits => PlansAndPermitsNavItem,
                        NavigationPoint.Issues => IssuesNavItem,
                        NavigationPoint.PreventiveMaintenance => PreventiveMaintenanceNavItem,
                        NavigationPoint.Assets => AssetsNavItem,
                        NavigationPoint.WorkTickets => WorkTicketsNavItem,
                        NavigationPoint.Calendar => CalendarNavItem,
                        NavigationPoint.WorkPackages => WorkPackagesNavItem,
                        _ => NavView.SelectedItem,
                    };
                })
                .DisposeWith(disposables);
        }

        if (mainViewModel is not null)
        {
            mainViewModel.WhenAnyValue(vm => vm.DeviceContainer)
                .Where(_ => mainViewModel.DeviceContainer.IsDefault)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => DisplaySelectSystemPopupIfNeeded(ViewModel?.CurrentNavigationPoint ?? default))
                .DisposeWith(disposables);
        }

        var navigationViewModel4 = ViewModel;
        if (navigationViewModel4 is not null)
        {
            navigationViewModel4.WhenAnyValue(vm => vm.CurrentNavigationPoint)
                .Where(_ => mainViewModel?.DeviceContainer.IsDefault ?? false)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(DisplaySelectSystemPopupIfNeeded)
                .DisposeWith(disposables);
        }

        var navigationViewModel3 = ViewModel;
        if (navigationViewModel3 is not null)
        {
            navigationViewModel3.WhenAnyValue(vm => vm.SelectedScreen)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(screen =>
                {
                    if (recentScreenItems.Any(it => it.Screen == screen))
                    {
                        RecentListBox.SelectedItem = screen;
                    }
                })
                .DisposeWith(disposables);
        }

        // Each selector popup follows the same pattern. Its content gets focus when it opens,
        // Escape closes it, and the content becoming null closes it.
        DeviceContainerSelectorPopup.Events()
            .Opened
            .Subscribe(_ => DeviceContainerSelectorContent.Focus())
            .DisposeWith(disposables);

        DeviceContainerSelectorPopup.Events()
            .KeyUp
            .Where(it => it.Key == Key.Escape)
            .Subscribe(_ => DeviceContainerSelectorPopup.IsOpen = false)
            .DisposeWith(disposables);

        // A null Content is taken to mean the hosted selector has finished, so the popup closes
        // itself.
        DeviceContainerSelectorContent.WhenAnyValue(v => v.Content)
            .Where(it => it is null)
            .Subscribe(_ => DeviceContainerSelectorPopup.IsOpen = false)
            .DisposeWith(disposables);

        WorkActivitySelectorPopup.Events()
            .Opened
            .Subscribe(_ => WorkActivitySelectorContent.Focus())
            .DisposeWith(disposables);

        WorkActivitySelectorPopup.Events()
            .KeyUp
            .Where(it => it.Key == Key.Escape)
            .Subscribe(_ => WorkActivitySelectorPopup.IsOpen = false)
            .DisposeWith(disposables);

        WorkActivitySelectorContent.WhenAnyValue(v => v.Content)
            .Where(it => it is null)
            .Subscribe(_ => WorkActivitySelectorPopup.IsOpen = false)
            .DisposeWith(disposables);

        CaseFilterPopup.Events()
            .Opened
            .Subscribe(_ => CaseFilterContent.Focus())
            .DisposeWith(disposables);

        CaseFilterPopup.Events()
            .KeyUp
            .Where(it => it.Key == Key.Escape)
            .Subscribe(_ => CaseFilterPopup.IsOpen = false)
            .DisposeWith(disposables);

        CaseFilterContent.WhenAnyValue(v => v.Content)
            .Where(it => it is null)
            .Subscribe(_ => CaseFilterPopup.IsOpen = false)
            .DisposeWith(disposables);

        // Everything after this needs the navigation view model. Without one, the nav item
        // commands, recent list and NavView handlers are not wired.
        if (ViewModel is null)
        {
            return;
        }

        // Each pane item runs its own navigation command. Which item then appears selected is
        // decided by the CurrentNavigationPoint mapping above.
        this.BindCommand(ViewModel, vm => vm.DisplayHomeScreenCommand, v => v.HomeNavItem).DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.DisplayCasesCommand, v => v.CasesNavItem).DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.DisplayLotoCasesCommand, v => v.LotoCasesNavItem).DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.DisplayPlansAndPermitsCommand, v => v.PlansAndPermitsNavItem)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.DisplayIssuesCommand, v => v.IssuesNavItem).DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.DisplayPreventiveMaintenanceCommand, v => v.PreventiveMaintenanceNavItem)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.DisplayDrawingsAndDevicesCommand, v => v.DrawingsNavItem)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.DisplayDevicesCommand, v => v.DevicesNavItem).DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.DisplayDeviceTasksCommand, v => v.DeviceTasksNavItem).DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.DisplayAssetsCommand, v => v.AssetsNavItem).DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.DisplayCalendarCommand, v => v.CalendarNavItem).DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.DisplayWorkTicketsCommand, v => v.WorkTicketsNavItem).DisposeWith(disposables);

        this.BindCommand(ViewModel, vm => vm.ShowFavoriteScreensCommand, v => v.FavoritesNavItem).DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowSynchronizationMenuCommand, v => v.ShowHideTitlesNavItem)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.DisplayWorkPackagesCommand, v => v.WorkPackagesNavItem).DisposeWith(disposables);

        // Any change to RecentScreens rebuilds the whole displayed list instead of applying the
        // change item by item.
        ViewModel.RecentScreens.Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateRecentList())
            .DisposeWith(disposables);

        // The list box shows the local wrapper items, not RecentScreens directly.
        RecentListBox.ItemsSource = recentScreenItems;

        // Plain handlers with no disposable, so they have to be removed by hand in OnDeactivated.
        NavView.SizeChanged += UpdateRecentItemsCount;
        NavView.PaneOpened += NavViewOnPaneOpened;
        NavView.PaneClosed += NavViewOnPaneClosed;
    }

    /// <summary>
    /// Detaches the three NavView handlers added at the end of OnViewModelChanged before the base
    /// deactivation runs.
    /// </summary>
    protected override void OnDeactivated()
    {
        NavView.SizeChanged -= UpdateRecentItemsCount;
        NavView.PaneOpened -= NavViewOnPaneOpened;
        NavView.PaneClosed -= NavViewOnPaneClosed;

        base.OnDeactivated();
    }

    /// <summary>
    /// Case-related items use the visibility resolved from permissions together with the
    /// per-category flag. The other items read their permission flags directly. With a null
    /// permission model or no view model, nothing changes.
    /// </summary>
    private void UpdateNavigationEntries(NavigationPermissionModel? permissionModel, bool showPerCategoryCaseScreens)
    {
        var viewModel = ViewModel;
        if (permissionModel is null || viewModel is null)
        {
            return;
        }

        var caseMenuVisibility = NavigationCaseMenuVisibilityModel.Resolve(permissionModel, showPerCategoryCaseScreens);
        // Written to the view model first. The LotoCases item visibility below then reads the
        // value back from it, so view and view model agree.
        viewModel.IsDedicatedLotoCasesNavigationAvailable = caseMenuVisibility.CanShowDedicatedLotoCases;

        CasesNavItem.Visibility = caseMenuVisibility.CanShowCases ? Visibility.Visible : Visibility.Collapsed;
        LotoCasesNavItem.Visibility = viewModel.IsDedicatedLotoCasesNavigationAvailable
            ? Visibility.Visible
            : Visibility.Collapsed;

        PlansAndPermitsNavItem.Visibility = caseMenuVisibility.CanShowPlansAndPermits
            ? Visibility.Visible
            : Visibility.Collapsed;
        IssuesNavItem.Visibility = caseMenuVisibility.CanShowIssues ? Visibility.Visible : Visibility.Collapsed;
        PreventiveMaintenanceNavItem.Visibility = caseMenuVisibility.CanShowPreventiveMaintenance
            ? Visibility.Visible
            : Visibility.Collapsed;

        WorkTicketsNavItem.Visibility = permissionModel.CanShowWorkTickets ? Visibility.Visible : Visibility.Collapsed;
        WorkPackagesNavItem.Visibility = permissionModel.CanShowWorkPackages
            ? Visibility.Visible
            : Visibility.Collapsed;
        AssetsNavItem.Visibility = permissionModel.CanShowAssets ? Visibility.Visible : Visibility.Collapsed;
        CalendarNavItem.Visibility = permissionModel.CanShowCalendar ? Visibility.Visible : Visibility.Collapsed;
        DrawingsNavItem.Visibility = permissionModel.CanShowDrawings ? Visibility.Visible : Visibility.Collapsed;
        DevicesNavItem.Visibility = permissionModel.CanShowDevices ? Visibility.Visible : Visibility.Collapsed;
        DeviceTasksNavItem.Visibility = permissionModel.CanShowDeviceTasks ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Checks the toggle that matches the type. An unsupported type throws, not leaving the toggles
    /// stale.
    /// </summary>
    private void SetSelectedCalendar(CalendarType type)
    {
        switch (type)
        {
            case CalendarType.Day:
                CalendarDayButton.IsChecked = true;
                break;
            case CalendarType.Week:
                CalendarWeekButton.IsChecked = true;
                break;
            case CalendarType.Month:
                CalendarMonthButton.IsChecked = true;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
    }

    /// <summary>
    /// The last entry opens the full recent-screens view, and any other entry opens its screen.
    /// Resetting the selection to null lets the same entry be clicked again. The SelectionChanged
    /// that reset raises has no added items and returns early.
    /// </summary>
    private void OnRecentListBoxSelectionChanged(object c, SelectionChangedEventArgs e)
    {
        var screen = e.AddedItems.OfType<RecentScreenListItem>().FirstOrDefault();
        if (screen is null)
        {
            return;
        }

        if (screen.IsLast)
        {
            ViewModel?.ShowRecentScreensCommand.InvokeCommand();
        }
        else
        {
            ViewModel?.DisplayScreenCommand.InvokeCommand(screen.Screen);
        }

        RecentListBox.SelectedItem = null;
    }

    /// <summary>
    /// Each wrapper records its position, whether it is the final entry, and whether it is the
    /// selected screen. For three screens, the positions are 0, 1 and 2, and only position 2 has
    /// IsLast set.
    /// </summary>
    private void UpdateRecentList()
    {
        if (ViewModel is null)
        {
            return;
        }

        recentScreenItems.Clear();

        // A snapshot is taken so the Count used for the last-item check matches the items being
        // projected.
        var recentScreens = ViewModel.RecentScreens.Items.ToList();
        recentScreenItems.AddRange(recentScreens
            .Select((screen, position) => new RecentScreenListItem(screen, position, position == recentScreens.Count - 1,
                screen == ViewModel.SelectedScreen)));
    }

    /// <summary>
    /// Works out how many recent rows fit in the height left after the header, footer and static
    /// items. The first item with a non-zero measured height stands in for every row. The result is
    /// passed on with no clamp, so a small pane can produce zero or a negative number.
    /// </summary>
    private void UpdateRecentItemsCount(object sender, SizeChangedEventArgs args)
    {
        var navItemHeight =
            NavView.Items.OfType<RadNavigationViewItem>().Select(it => (int)Math.Round(it.ActualHeight))
                .FirstOrDefault(it => it > 0);
        // Before layout, no item has a measured height yet, and dividing by zero is avoided by
        // returning early.
        if (navItemHeight == 0)
        {
            return;
        }

        var staticNavItemsHeight = staticNavItemsCount * navItemHeight;
        // For example, a height of 900, a header of 80, a footer of 100, 10 static items of 40, a
        // title top margin of 8 and a bottom padding of 4 give (900 - 80 - 100 - 400 - 16 + 4) /
        // 40 = 7.7, which truncates to 7.
        var recentListBoxHeight =
            (int)((NavView.ActualHeight -
                   NavView.PaneHeaderHeight -
                   FooterContainer.ActualHeight -
                   staticNavItemsHeight -
                   RecentTitle.Margin.Top * 2 +
                   RecentListBox.Padding.Bottom) / navItemHeight);

        ViewModel?.UpdateRecentScreensCount(recentListBoxHeight);
    }

    /// <summary>
    /// Toggles only when the view model still says collapsed, so a repeated open event does not
    /// flip the state back.
    /// </summary>
    private void NavViewOnPaneOpened(object sender, RoutedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        if (!ViewModel.MenuExpanded)
        {
            ViewModel.ToggleWidthCommand.InvokeCommand();
        }
    }

    /// <summary>
    /// Mirrors the open handler and toggles only while the view model still says expanded.
    /// </summary>
    private void NavViewOnPaneClosed(object sender, RoutedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        if (ViewModel.MenuExpanded)
        {
            ViewModel.ToggleWidthCommand.InvokeCommand();
        }
    }

    /// <summary>
    /// A blank title keeps the current button text. Visibility and the foreground brush always
    /// follow the state, and the disabled brush matches the click guard that shows a warning
    /// instead of opening the popup.
    /// </summary>
    private void UpdateWorkActivityButton(ButtonState workActivityState)
    {
        var title = workActivityState.Title;
        if (!string.IsNullOrWhiteSpace(title))
        {
            WorkActivitySelectorButton.Content = title;
        }

        WorkActivitySelectorButton.Visibility = workActivityState.IsVisible
            ? Visibility.Visible
            : Visibility.Collapsed;
        WorkActivitySelectorButton.SetResourceReference(ForegroundProperty,
            workActivityState.IsEnabled ? "LabelPrimary" : "ToolbarUnavailableContentBrush");
    }

    private void DisplaySelectSystemPopupIfNeeded(NavigationPoint navigationPoint)
    {
        // Only the DrawingSelector point shows the hint. Every other point leaves the popup as it is.
        if (navigationPoint == NavigationPoint.DrawingSelector)
        {
            SelectSystemToViewDrawingsPopup.IsOpen = true;
        }
    }
}
