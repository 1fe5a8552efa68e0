/*
 * Hosts the drawing side panel as tabs: a system-elements tab with a DrawingDeviceListView and,
 * when ShouldShowCases is true, a cases tab with a DrawingCaseListView. The tabs are rebuilt
 * whenever HasTabs changes, the selection is restored from CurrentTabPosition, and every selection
 * change is written back to it. While SystemElementsTabEnabled is false and a cases tab exists,
 * ApplySystemElementsTabState and the selection handler both move the selection from tab 0 to tab
 * 1 and record 1. systemElementsTabItem is set by UpdateTabs and cleared on deactivation.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData.Binding;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Extensions;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Map;
using LordaLin.Imms.Wpf.View.Extensions;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "NavigationView.NavRightView", Tag = "RightFrame")]
public partial class DrawingItemsTabContainerView : UserControlView<DrawingItemsTabContainerViewModel>
{
    /// <summary>
    /// Kept so the first tab's enabled state can change without a rebuild; it is null before
    /// UpdateTabs runs and after deactivation.
    /// </summary>
    private RadTabItem? systemElementsTabItem;

    public DrawingItemsTabContainerView()
    {
        InitializeComponent();
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        
        ViewModel?.WhenAnyValue(it => it.HasTabs)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateTabs())
            .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(it => it.SystemElementsTabEnabled)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => ApplySystemElementsTabState())
            .DisposeWith(disposables);

        if (ViewModel != null)
        {
            // Re-measures the tab strip so its layout follows the new sidebar width.
            ViewModel.SidebarWidthChanged = () => TabControl.UpdateTabStripMeasure();
        }

        TabControl.RegisterTouchEvents();
        TabControl.EnableSwipe();

        // Removing the handler before adding it keeps a single subscription across repeated
        // activations.
        TabControl.SelectionChanged -= OnTabControlSelectionChanged;
        TabControl.SelectionChanged += OnTabControlSelectionChanged;
    }
    
    protected override void OnDeactivated()
    {
        TabControl.UnregisterTouchEvents();
        TabControl.SelectionChanged -= OnTabControlSelectionChanged;
        systemElementsTabItem = null;
        base.OnDeactivated();
    }

    private void UpdateTabs()
    {
        if (ViewModel == null) return;

        // Each rebuild creates new child views bound to the view model's existing child view
        // models.
        TabControl.Items.RemoveAll();

        systemElementsTabItem = new RadTabItem
        {
            Header = AppResources.SystemElements,
            Content = new DrawingDeviceListView { ViewModel = ViewModel.DrawingDeviceListViewModel }
        };
        TabControl.Items.Add(systemElementsTabItem);

        if (ViewModel.ShouldShowCases)
        {
            TabControl.Items.Add(new RadTabItem
            {
                Header = AppResources.Cases,
                Content = new DrawingCaseListView { ViewModel = ViewModel.DrawingCaseListViewModel }
            });
        }

        // The stored position is mapped against the count of tabs just added, which is one or two.
        TabControl.SelectedIndex = ViewModel.CurrentTabPosition.GetTabPosition(TabControl.Items.Count);
        TabControl.UpdateHeaderElementVisibility(ViewModel.HasTabs);
        // This runs after SelectedIndex is set, so a disabled first tab can move the selection to
        // the cases tab right away.
        ApplySystemElementsTabState();

        if (!ViewModel.HasTabs) return;

        TabControl.UnregisterTouchEvents();
        TabControl.RegisterTouchEvents();
    }

    private void ApplySystemElementsTabState()
    {
        if (ViewModel == null || systemElementsTabItem == null) return;

        systemElementsTabItem.IsEnabled = ViewModel.SystemElementsTabEnabled;

        // There is no redirect when the tab is enabled, when there is no cases tab, or when fewer
        // than two tabs exist. For example, if the tab is disabled, cases are shown and index 0 is
        // selected, the selection moves to 1 and 1 is stored.
        if (ViewModel.SystemElementsTabEnabled || !ViewModel.ShouldShowCases || TabControl.Items.Count < 2)
        {
            return;
        }

        if (TabControl.SelectedIndex == 0)
        {
            TabControl.SelectedIndex = 1;
            ViewModel.UpdateCurrentTabPosition(1);
        }
    }

    private void OnTabControlSelectionChanged(
        object? sender,
        System.Windows.Controls.SelectionChangedEventArgs e
    )
    {
        if (ViewModel == null) return;
        if (sender is not RadTabControl tabControl) return;

        // Picking the disabled tab 0 while cases exist sends the user to tab 1; the nested
        // selection change that follows simply stores 1.
        if (!ViewModel.SystemElementsTabEnabled && ViewModel.ShouldShowCases && tabControl.SelectedIndex == 0)
        {
            tabControl.SelectedIndex = 1;
            ViewModel.UpdateCurrentTabPosition(1);
            return;
        }

        ViewModel.UpdateCurrentTabPosition(tabControl.SelectedIndex);
    }
}
