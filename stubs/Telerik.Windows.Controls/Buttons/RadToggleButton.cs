// Stand-in for Telerik's RadToggleButton: a WPF ToggleButton that raises Activate on click.
using System.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls;

public class RadToggleButton : ToggleButton
{
    public event EventHandler<Telerik.Windows.RadRoutedEventArgs>? Activate;

    protected override void OnClick()
    {
        base.OnClick();
        Activate?.Invoke(this, new Telerik.Windows.RadRoutedEventArgs());
    }
}
