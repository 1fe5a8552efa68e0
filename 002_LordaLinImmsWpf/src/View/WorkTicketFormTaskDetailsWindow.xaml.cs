using System.Windows;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Window presentation used to display work ticket form task details. This window allows users to view the
/// details associated with a specific task in a work ticket.
/// </summary>
[WindowPresentation(WindowId = nameof(WorkTicketFormTaskDetailsWindow), Modal = true)]
public sealed partial class WorkTicketFormTaskDetailsWindow: WindowView<WorkTicketFormTaskDetailsViewModel>
{
    /// <summary>
    /// Default public constructor for the window, which initializes its components.
    /// </summary>
    public WorkTicketFormTaskDetailsWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Moving the window by half the size change keeps its centre still. For example, a height
    /// shrinking from 600 to 400 moves Top down by 100.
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
