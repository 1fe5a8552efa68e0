// Stand-in for Telerik's RadButton: a WPF Button that also raises Activate (on click) and Hover (on mouse enter).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telerik.Windows.Controls;

public class RadButton : Button
{
    public event EventHandler<Telerik.Windows.RadRoutedEventArgs>? Activate;

    public event EventHandler<Telerik.Windows.RadRoutedEventArgs>? Hover;

    protected override void OnClick()
    {
        base.OnClick();
        Activate?.Invoke(this, new Telerik.Windows.RadRoutedEventArgs());
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
        base.OnMouseEnter(e);
        Hover?.Invoke(this, new Telerik.Windows.RadRoutedEventArgs());
    }
}
