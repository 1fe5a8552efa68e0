/*
 * Hosts the asset confirmation details in a modal window and keeps the window centred on the same
 * point whenever its rendered size changes.
 */
using System.Reactive.Disposables;
using System.Windows;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

[WindowPresentation(WindowId = nameof(AssetConfirmationDetailsWindow), Modal = true)]
public partial class AssetConfirmationDetailsWindow : WindowView<AssetConfirmationDetailsViewModel>
{
    public AssetConfirmationDetailsWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Moves the window by half the size change on each changed axis: shrinking from 600 to 400
    /// high adds (600 − 400) / 2 = 100 to Top, and growing adds a negative amount.
    /// </summary>
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);

        if (sizeInfo.HeightChanged)
        {
            Top += (sizeInfo.PreviousSize.Height - sizeInfo.NewSize.Height) / 2f;
        }

        if (sizeInfo.WidthChanged)
        {
            Left += (sizeInfo.PreviousSize.Width - sizeInfo.NewSize.Width) / 2f;
        }
    }
}
