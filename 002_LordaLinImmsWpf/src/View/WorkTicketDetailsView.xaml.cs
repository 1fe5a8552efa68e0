using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Basic work ticket information presentation.
/// </summary>
public sealed partial class WorkTicketDetailsView: UserControlView<WorkTicketDetailsViewModel>
{
    public WorkTicketDetailsView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        if (ViewModel is null) return;

        // Null models are filtered out, so UpdateUi always receives an instance.
        ViewModel.WhenAnyValue(it => it.Model)
            .Where(model => model is not null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateUi)
            .DisposeWith(disposables);

        if (ViewModel is not null)
            this
                .BindCommand(ViewModel, vm => vm.ShowRefreshInfoCommand, v => v.RefreshStatusButton)
                .DisposeWith(disposables);
    }

    /// <summary>
    /// Colours are only ever set to red and never reset, so a date stays red after the model stops
    /// marking it past due.
    /// </summary>
    private void UpdateUi(WorkTicketDetailsModel model)
    {
        if (model.IsDueDatePastDue) DueDate.EntryValueColor = Brushes.Red;
        if (model.IsScheduledPastDue) ScheduledDate.EntryValueColor = Brushes.Red;
    }
}
