/*
 * Hosts a case's detail sections: on each view model change, every content slot gets a new child
 * view bound to the matching child view model, replacing the earlier one. Activation turns on the
 * scroll viewer's content hit-test handling and touch handling for RadButtons in this view.
 * Deactivation turns both off before the base deactivation runs.
 */
using System.Windows.Controls;
using System.Windows.Media.Animation;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

public sealed partial class CaseDetailsContainerView : UserControlView<CaseDetailsContainerViewModel>
{
    public CaseDetailsContainerView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(System.Reactive.Disposables.CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        if (ViewModel is null)
        {
            return;
        }

        // Child views are created anew instead of reused, so any state held by the previous
        // children is dropped along with them.
        CaseDetailsView.Content = new CaseDetailsView { ViewModel = ViewModel.CaseDetailsViewModel };
        CaseDeviceListView.Content = new CaseDeviceListView { ViewModel = ViewModel.CaseDeviceListViewModel };
        CaseDetailsCustomFieldsView.Content = new CaseDetailsCustomFieldsView { ViewModel = ViewModel.CaseDetailsCustomFieldsViewModel };
        CaseDetailsPendingWorkView.Content = new CaseDetailsPendingWorkView { ViewModel = ViewModel.CaseDetailsPendingWorkViewModel };
        CaseDetailsCompletedWorkView.Content = new CaseDetailsCompletedWorkView { ViewModel = ViewModel.CaseDetailsCompletedWorkViewModel };
        CaseDrawingPinUpdateView.Content = new CaseDrawingPinUpdateView { ViewModel = ViewModel.CaseDrawingPinUpdateViewModel };
        CaseRelatedTaskView.Content = new CaseRelatedTaskView { ViewModel = ViewModel.CaseRelatedTaskViewModel };
        CaseAdditionalDetailsView.Content = new CaseAdditionalDetailsView { ViewModel = ViewModel.CaseAdditionalDetailsViewModel };
    }

    protected override void OnActivated(System.Reactive.Disposables.CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        ScrollViewerHelper.EnableContentHitTestHandling(ContentsScrollViewer);

        RadButtonTouchHelper.RegisterButtonTouchEvents(this);
    }

    protected override void OnDeactivated()
    {
        // The helpers are detached first and base.OnDeactivated runs last, mirroring OnActivated,
        // where the base call comes first.
        ScrollViewerHelper.DisableContentHitTestHandling(ContentsScrollViewer);

        RadButtonTouchHelper.UnregisterButtonTouchEvents(this);

        base.OnDeactivated();
    }
}
