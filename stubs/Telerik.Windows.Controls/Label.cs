// Stand-in for Telerik's Label: the WPF Label.

namespace Telerik.Windows.Controls;

public class Label : System.Windows.Controls.Label
{
}
