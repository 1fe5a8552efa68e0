/*
 * Hosts the closed-case list: once a view model is set, it builds a DeviceClosedCaseListView for
 * the child view model and places it in the scroll viewer.
 */
using System.Windows;
using System.Windows.Controls;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "NavigationView.NavRightView", Tag = "RightFrame")]
public partial class DeviceClosedCasesContainerView : UserControlView<DeviceClosedCasesContainerViewModel>
{
    public DeviceClosedCasesContainerView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(System.Reactive.Disposables.CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);
        if (ViewModel == null)
        {
            return;
        }

        // Setting Content replaces any list view placed there earlier.
        ClosedCasesScrollViewer.Content = new DeviceClosedCaseListView { ViewModel = ViewModel.DeviceClosedCaseListViewModel };
    }
}
