using System.Windows.Controls;

namespace LordaLin.Imms.Wpf.Controls;

public partial class ItemHierarchicalPickerToolbar : UserControl
{
    /// <summary>
    /// Layout lives entirely in the XAML file; no code-behind logic.
    /// </summary>
    public ItemHierarchicalPickerToolbar()
    {
        InitializeComponent();
    }
}
