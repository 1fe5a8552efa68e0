// Stand-in for Telerik's WrapPanel: the WPF WrapPanel.

namespace Telerik.Windows.Controls.Primitives;

public class WrapPanel : System.Windows.Controls.WrapPanel
{
}
