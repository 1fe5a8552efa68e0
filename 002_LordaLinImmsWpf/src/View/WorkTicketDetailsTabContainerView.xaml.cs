/*
 * Hosts a work ticket's details in a tab control whose tabs follow the view model's flags for
 * tasks, time and material, and updates. On activation, changes to those flags are reduced to a
 * structure key, and the tabs are rebuilt only when that key differs from the last one. Title
 * changes rename the matching existing header in place instead of rebuilding. The four child views
 * are created once, reused across rebuilds, and dropped on deactivation together with the key, so
 * the next activation builds everything again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Extensions;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Map;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Container tab view presentation used to display a set of work ticket tab views associated with a
/// <see cref="WorkTicketDetailsTabContainerViewModel"/>.
/// </summary>
[ContentPresentation(ContentId = "NavigationView.NavRightView", Tag = "RightFrame")]
public partial class WorkTicketDetailsTabContainerView: UserControlView<WorkTicketDetailsTabContainerViewModel>
{
    /// <summary>
    /// Holds the tab items from the last rebuild, with Details always first; UpdateTabHeader
    /// searches it to rename headers.
    /// </summary>
    private readonly List<RadTabItem> tabItems = [];

    /// <summary>
    /// Null until the first rebuild, so the first flag emission after activation always builds the
    /// tabs.
    /// </summary>
    private string currentTabStructureKey;

    /// <summary>
    /// Created lazily by EnsureTabViews and kept between rebuilds so flag changes do not recreate
    /// the child views.
    /// </summary>
    private WorkTicketDetailsContainerView workTicketDetailsContainerView;
    private WorkTicketTaskListView workTicketTaskListView;
    private WorkTicketDetailsTimeAndMaterialView workTicketDetailsTimeAndMaterialView;
    private WorkTicketUpdateListView workTicketUpdateListView;

    public WorkTicketDetailsTabContainerView()
    {
        InitializeComponent();
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // WhenAnyValue emits the current values at once, so this subscription also builds the
        // first set of tabs.
        ViewModel?
            .WhenAnyValue(
                it => it.ShouldShowTasks,
                it => it.ShouldShowTimeAndMaterials,
                it => it.ShouldShowUpdates,
                it => it.HasTabs)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateTabsIfStructureChanged())
            .DisposeWith(disposables);

        // Skip(1) ignores the immediate current value, because UpdateTabs already puts the current
        // title in the header.
        ViewModel?
            .WhenAnyValue(it => it.TaskTabTitle)
            .Skip(1)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateTabHeader)
            .DisposeWith(disposables);

        ViewModel?
            .WhenAnyValue(it => it.TimeAndMaterialTabTitle)
            .Skip(1)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateTabHeader)
            .DisposeWith(disposables);

        ViewModel?
            .WhenAnyValue(it => it.UpdatesTabTitle)
            .Skip(1)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateTabHeader)
            .DisposeWith(disposables);

        // Remeasures the tab strip when the view model reports a sidebar width change.
        if (ViewModel is not null)
            ViewModel.SidebarWidthChanged = () =>
            {
                TabControl.UpdateTabStripMeasure();
            };

        // Register touch events for smooth tab switching on touch devices
        TabControl.RegisterTouchEvents();
        TabControl.EnableSwipe();

        // Reports each selection back so a later rebuild can restore the position through
        // CurrentTabPosition.
        TabControl.SelectionChanged += (sender, _) =>
        {
            ViewModel?.UpdateCurrentTabPosition(((RadTabControl)sender).SelectedIndex);
        };
    }

    protected override void OnDeactivated()
    {
        TabControl.UnregisterTouchEvents();
        // Clearing the key and the child views makes the next activation rebuild from scratch
        // against the then current view model.
        TabControl.Items.RemoveAll();
        currentTabStructureKey = null;
        workTicketDetailsContainerView = null;
        workTicketTaskListView = null;
        workTicketDetailsTimeAndMaterialView = null;
        workTicketUpdateListView = null;
        tabItems.Clear();
        
        base.OnDeactivated();
    }

    private void UpdateTabs()
    {
        // Skips the rebuild for a missing or disposed view model, so no new tabs are bound to a
        // view model that is already gone.
        if (ViewModel is null || ((IViewModel)ViewModel).Metadata.Disposed) return;

        EnsureTabViews();

        // Built in a fixed order: Details, then Tasks, Time and Material, and Updates where their
        // flags allow.
        tabItems.Clear();
        tabItems.Add(new RadTabItem { Header = AppResources.Details, Content = workTicketDetailsContainerView });

        if (ViewModel.ShouldShowTasks)
            tabItems.Add(new RadTabItem { Header = ViewModel.TaskTabTitle, Content = workTicketTaskListView });
            
        if (ViewModel.ShouldShowTimeAndMaterials)
            tabItems.Add(new RadTabItem
            {
                Header = ViewModel.TimeAndMaterialTabTitle,
                Content = workTicketDetailsTimeAndMaterialView
            });
            
        if (ViewModel.ShouldShowUpdates)
            tabItems.Add(new RadTabItem { Header = ViewModel.UpdatesTabTitle, Content = workTicketUpdateListView });

        TabControl.Items.RemoveAll();
        TabControl.Items.AddRange(tabItems);
        // Passes the new item count so the stored position is resolved against the tabs that now
        // exist.
        TabControl.SelectedIndex = ViewModel.CurrentTabPosition.GetTabPosition(TabControl.Items.Count);
        TabControl.UpdateHeaderElementVisibility(ViewModel.HasTabs);

        // Touch handlers are only re-registered when tab headers are shown.
        if (!ViewModel.HasTabs) return;
        
        // Re-register touch events after tabs are created to ensure they're attached
        // to the new tab items
        TabControl.UnregisterTouchEvents();
        TabControl.RegisterTouchEvents();
    }

    private void UpdateTabsIfStructureChanged()
    {
        if (ViewModel is null || ((IViewModel)ViewModel).Metadata.Disposed) return;

        var nextKey = BuildTabStructureKey();
        // For example, "True|False|True|True" repeated by a HasTabs emission that did not change
        // anything leaves the tabs untouched.
        if (currentTabStructureKey == nextKey)
            return;

        currentTabStructureKey = nextKey;
        UpdateTabs();
    }

    private void EnsureTabViews()
    {
        if (ViewModel is null || ((IViewModel)ViewModel).Metadata.Disposed) return;

        // Reassigns the view model every time, because the container's child view models may have
        // been replaced since the view was created.
        workTicketDetailsContainerView ??= new WorkTicketDetailsContainerView();
        workTicketDetailsContainerView.ViewModel = ViewModel.WorkTicketDetailsContainerViewModel;

        workTicketTaskListView ??= new WorkTicketTaskListView();
        workTicketTaskListView.ViewModel = ViewModel.WorkTicketTaskListViewModel;

        workTicketDetailsTimeAndMaterialView ??= new WorkTicketDetailsTimeAndMaterialView();
        workTicketDetailsTimeAndMaterialView.ViewModel = ViewModel.WorkTicketDetailsTimeAndMaterialViewModel;

        workTicketUpdateListView ??= new WorkTicketUpdateListView();
        workTicketUpdateListView.ViewModel = ViewModel.WorkTicketUpdateListViewModel;
    }

    private void UpdateTabHeader(string newTabTitle)
    {
        if (ViewModel is null || tabItems.Count is 0) return;

        // For example, "Tasks (3)" gives "Tasks ", which matches the old header "Tasks (2)"; a
        // title without "(" is matched whole.
        var tabName = newTabTitle?.Split('(').First();
        if (string.IsNullOrEmpty(tabName)) return;

        var selectedItem = tabItems.FirstOrDefault(it => it.Header is string header && header.StartsWith(tabName));        
        if (selectedItem is null) return;
        
        selectedItem.Header = newTabTitle;
    }

    private string BuildTabStructureKey()
    {
        // Every caller has already returned on a null view model, so this empty key is not
        // compared in practice.
        if (ViewModel is null) return string.Empty;

        return string.Join(
            "|",
            ViewModel.ShouldShowTasks,
            ViewModel.ShouldShowTimeAndMaterials,
            ViewModel.ShouldShowUpdates,
            ViewModel.HasTabs);
    }
}
