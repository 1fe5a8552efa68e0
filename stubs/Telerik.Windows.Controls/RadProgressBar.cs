// Stand-in for Telerik's RadProgressBar: a WPF ProgressBar.
using System.Windows.Controls;

namespace Telerik.Windows.Controls;

public class RadProgressBar : ProgressBar
{
}
