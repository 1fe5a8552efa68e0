using System.Windows;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Modal window that hosts a work ticket's pending form tasks; the list view is presented into its content host.
/// </summary>
[WindowPresentation(WindowId = nameof(WorkTicketPendingFormTasksWindow), Modal = true)]
public sealed partial class WorkTicketPendingFormTasksWindow : WindowView<WorkTicketPendingFormTasksViewModel>
{
    public WorkTicketPendingFormTasksWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Moving the window by half the size change keeps its centre still.
    /// </summary>
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);

        if (sizeInfo.HeightChanged)
            Top += (sizeInfo.PreviousSize.Height - sizeInfo.NewSize.Height) / 2;

        if (sizeInfo.WidthChanged)
            Left += (sizeInfo.PreviousSize.Width - sizeInfo.NewSize.Width) / 2;
    }
}
