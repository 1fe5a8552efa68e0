// Stand-in for Telerik's RadDockPanel: a WPF DockPanel.
using System.Windows.Controls;

namespace Telerik.Windows.Controls;

public class RadDockPanel : DockPanel
{
}
