/*
 * Hosts the ticket's four sections: the details, pending work, completed work and additional
 * details views. Each section gets its own child view model when this view's ViewModel is set.
 * While this view is active it turns on hit-test handling for the scroll viewer and touch events
 * for its buttons, and it turns both off on deactivation.
 */
using System.Reactive.Disposables;
using System.Windows;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

public sealed partial class WorkTicketDetailsContainerView
{
    public WorkTicketDetailsContainerView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        if (ViewModel is null)
        {
            return;
        }

        // New section views are created on every ViewModel change and replace the previous
        // content, so no section keeps an old child view model.
        WorkTicketDetailsView.Content = new WorkTicketDetailsView { ViewModel = ViewModel.WorkTicketDetailsViewModel };
        WorkTicketDetailsPendingWorkView.Content = new WorkTicketDetailsPendingWorkView { ViewModel = ViewModel.WorkTicketDetailsPendingWorkViewModel };
        WorkTicketDetailsCompletedWorkView.Content = new WorkTicketDetailsCompletedWorkView { ViewModel = ViewModel.WorkTicketDetailsCompletedWorkViewModel };
        WorkTicketAdditionalDetailsView.Content = new WorkTicketAdditionalDetailsView { ViewModel = ViewModel.WorkTicketAdditionalDetailsViewModel };
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        // Enabled on activation and disabled in OnDeactivated, so the handlers live only while the
        // view is active.
        ScrollViewerHelper.EnableContentHitTestHandling(ContentScrollViewer);
        RadButtonTouchHelper.RegisterButtonTouchEvents(this);
    }

    protected override void OnDeactivated()
    {
        ScrollViewerHelper.DisableContentHitTestHandling(ContentScrollViewer);
        RadButtonTouchHelper.UnregisterButtonTouchEvents(this);
        // The base call runs last here, mirroring OnActivated, where it runs first.
        base.OnDeactivated();
    }
}
