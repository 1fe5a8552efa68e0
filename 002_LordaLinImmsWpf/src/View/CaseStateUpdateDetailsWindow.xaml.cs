/*
 * Keeps the window's centre fixed when its rendered size changes, so it grows or shrinks evenly on
 * all sides.
 */
using System.Windows;
using System.Windows.Controls;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Interaction logic for CaseStateUpdateDetailsWindow.xaml.
/// </summary>
[WindowPresentation(WindowId = nameof(CaseStateUpdateDetailsWindow), Modal = true)]
public partial class CaseStateUpdateDetailsWindow
{
    /// <summary>
    /// Initializes a new instance of the CaseStateUpdateDetailsWindow class.
    /// </summary>
    public CaseStateUpdateDetailsWindow()
    {
        InitializeComponent();
    }

    /// <inheritdoc />
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);

        // Moving by half the change holds the centre: a height going from 400 to 500 gives (400 -
        // 500) / 2 = -50, so Top moves up by 50.
        if (sizeInfo.HeightChanged)
            Top += (sizeInfo.PreviousSize.Height - sizeInfo.NewSize.Height)/2;
        if (sizeInfo.WidthChanged)
            Left += (sizeInfo.PreviousSize.Width - sizeInfo.NewSize.Width)/2;
    }
}
