// Stand-in for Telerik's WrapPanel: the WPF WrapPanel.

namespace Telerik.Windows.Controls;

public class WrapPanel : System.Windows.Controls.WrapPanel
{
}
