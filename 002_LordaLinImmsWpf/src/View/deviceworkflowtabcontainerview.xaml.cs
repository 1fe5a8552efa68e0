/*
 * Tab container for a device with a Workflow tab and an optional Updates tab. On activation it
 * rebuilds the tabs whenever ShouldShowUpdates changes, re-measures the tab strip when the sidebar
 * width changes, enables touch swipe, and reports the selected index to the view model.
 */
using System;
using System.Linq;
using System.Reactive;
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

[ContentPresentation(ContentId = "NavigationView.NavRightView", Tag = "RightFrame")]
public partial class DeviceWorkflowTabContainerView : UserControlView<DeviceWorkflowTabContainerViewModel>
{
    public DeviceWorkflowTabContainerView() {
        InitializeComponent();
    }

    protected override void OnActivated(CompositeDisposable disposables) {
        base.OnActivated(disposables);
        // WhenAnyValue emits the current value at once, so the tabs are also built on the first
        // activation.
        ViewModel?.WhenAnyValue(it => it.ShouldShowUpdates)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateTabs())
            .DisposeWith(disposables);
        if (ViewModel != null) {
            ViewModel.SidebarWidthChanged = () => TabControl.UpdateTabStripMeasure();
        }

        RadTabControlTouchHelper.RegisterTouchEvents(TabControl);
        RadTabControlTouchHelper.EnableSwipe(TabControl);
        TabControl.SelectionChanged += (sender, _) =>
            ViewModel?.UpdateCurrentTabPosition(((RadTabControl)sender).SelectedIndex);
    }

    protected override void OnDeactivated() {
        RadTabControlTouchHelper.UnregisterTouchEvents(TabControl);
        base.OnDeactivated();
    }

    private void UpdateTabs() {
        if (ViewModel == null) return;
        // Tabs are rebuilt from scratch with fresh child views; Updates, when shown, always comes
        // before Workflow.
        TabControl.Items.RemoveAll();
        if (ViewModel.ShouldShowUpdates) TabControl.Items.Add(new RadTabItem {
            Header = ViewModel.UpdatesTabTitle,
            Content = new DeviceUpdateListView { ViewModel = ViewModel.DeviceUpdateListViewModel }
        });
        TabControl.Items.Add(new RadTabItem {
            Header = AppResources.Workflow,
            Content = new DeviceWorkflowView { ViewModel = ViewModel.DeviceWorkflowViewModel }
        });
        // The stored position is turned into an index using the new tab count, which is one or two
        // here.
        TabControl.SelectedIndex = ViewModel.CurrentTabPosition.GetTabPosition(TabControl.Items.Count);
        TabControl.UpdateHeaderElementVisibility(ViewModel.HasTabs);

        // Touch events are registered again so they apply to the tab items that were just
        // recreated.
        if (!ViewModel.HasTabs) return;
        RadTabControlTouchHelper.UnregisterTouchEvents(TabControl);
        RadTabControlTouchHelper.RegisterTouchEvents(TabControl);
    }
}
