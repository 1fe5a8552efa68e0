// Stand-in for Telerik's RadRadioButton: a WPF RadioButton that raises Activate on click.
using System.Windows.Controls;

namespace Telerik.Windows.Controls;

public class RadRadioButton : RadioButton
{
    public event EventHandler<Telerik.Windows.RadRoutedEventArgs>? Activate;

    protected override void OnClick()
    {
        base.OnClick();
        Activate?.Invoke(this, new Telerik.Windows.RadRoutedEventArgs());
    }
}
