using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Details of one work ticket status change, shown in WorkTicketStateUpdateDetailsWindow.
/// </summary>
[ContentPresentation(ContentId = nameof(WorkTicketStateUpdateDetailsWindow) + "." + nameof(WorkTicketStateUpdateDetailsWindow.WorkTicketStateUpdateDetailsContent))]
public sealed partial class WorkTicketStateUpdateDetailsListView : UserControlView<WorkTicketStateUpdateDetailsListViewModel>
{
    public WorkTicketStateUpdateDetailsListView()
    {
        InitializeComponent();
    }
}
