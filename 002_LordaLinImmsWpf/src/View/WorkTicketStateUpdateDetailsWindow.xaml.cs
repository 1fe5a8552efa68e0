using System.Windows;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Modal window that hosts the details of a work ticket status change; the list view is presented into its content host.
/// </summary>
[WindowPresentation(WindowId = nameof(WorkTicketStateUpdateDetailsWindow), Modal = true)]
public sealed partial class WorkTicketStateUpdateDetailsWindow : WindowView<WorkTicketStateUpdateDetailsViewModel>
{
    public WorkTicketStateUpdateDetailsWindow()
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
