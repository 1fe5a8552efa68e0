/*
 * Header control whose content and layout come entirely from markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts;

public partial class AssetDetailsHeaderLayout : UserControl
{
    public AssetDetailsHeaderLayout()
    {
        InitializeComponent();
    }
}
