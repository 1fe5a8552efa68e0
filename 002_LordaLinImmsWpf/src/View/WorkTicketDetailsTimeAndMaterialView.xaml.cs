/*
 * Each time the view model changes, new material usage, activity, billable activity and
 * miscellaneous usage list views are created. Each is given its matching child view model and
 * placed into its own content host.
 */
using System.Reactive.Disposables;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Presentation containing the time and material overview information for a work ticket.
/// </summary>
public partial class WorkTicketDetailsTimeAndMaterialView: UserControlView<WorkTicketDetailsTimeAndMaterialViewModel>
{
    public WorkTicketDetailsTimeAndMaterialView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        // With no view model, the hosts keep whatever content they had before.
        if (ViewModel is null) return;

        MaterialUsageView.Content = new WorkTicketMaterialUsageListView { ViewModel = ViewModel.WorkTicketMaterialUsageListViewModel };
        ActivitiesView.Content = new WorkTicketActivityListView { ViewModel = ViewModel.WorkTicketActivityListViewModel };
        BillableActivitiesView.Content = new WorkTicketBillableActivityListView { ViewModel = ViewModel.WorkTicketBillableActivityListViewModel };
        MiscellaneousUsageView.Content = new WorkTicketMiscellaneousUsageListView { ViewModel = ViewModel.WorkTicketMiscellaneousUsageListViewModel };
    }
}
