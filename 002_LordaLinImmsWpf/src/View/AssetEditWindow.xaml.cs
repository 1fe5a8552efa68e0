/*
 * Hosts the asset edit form in a modal window over an AssetEditViewModel, through the shared form
 * window base.
 */
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

[WindowPresentation(WindowId = nameof(AssetEditWindow), Modal = true)]
public partial class AssetEditWindow : BaseFormWindow<AssetEditViewModel>
{
    public AssetEditWindow()
    {
        InitializeComponent();
    }
}
