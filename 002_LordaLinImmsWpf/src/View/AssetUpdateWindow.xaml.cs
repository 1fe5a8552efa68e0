/*
 * Modal window that hosts the asset update form; its close handling is inherited from
 * BaseFormWindow.
 */
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

[WindowPresentation(WindowId = "AssetUpdateWindow", Modal = true)]
public partial class AssetUpdateWindow : BaseFormWindow<AssetUpdateViewModel>
{
    public AssetUpdateWindow()
    {
        InitializeComponent();
    }
}
