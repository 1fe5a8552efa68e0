using System.Windows.Controls;

namespace LordaLin.Imms.Wpf.Controls;

public partial class ItemPickerToolbar : UserControl
{
    /// <summary>
    /// Layout lives entirely in the XAML file; no code-behind logic.
    /// </summary>
    public ItemPickerToolbar()
    {
        InitializeComponent();
    }
}
