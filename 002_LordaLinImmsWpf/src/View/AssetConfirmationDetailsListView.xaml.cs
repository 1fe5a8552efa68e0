/*
 * Shows the list of asset confirmation details as a user control, placed in the content slot its
 * ContentPresentation attribute names; this code only loads its XAML.
 */
using System.Drawing.Drawing2D;
using System.Reactive.Disposables;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "AssetConfirmationDetailsWindow.AssetConfirmationDetailsContent")]
public partial class AssetConfirmationDetailsListView : UserControlView<AssetConfirmationDetailsListViewModel>
{
    public AssetConfirmationDetailsListView()
    {
        InitializeComponent();
    }
}
