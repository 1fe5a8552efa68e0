using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Extensions;
using System.Reactive.Disposables;

namespace LordaLin.Imms.Wpf.View;

public sealed partial class WorkTicketAdditionalDetailsView
{
    /// <summary>
    /// Has no bindings of its own; the container sets its ViewModel.
    /// </summary>
    public WorkTicketAdditionalDetailsView()
    {
        InitializeComponent();
    }
}
