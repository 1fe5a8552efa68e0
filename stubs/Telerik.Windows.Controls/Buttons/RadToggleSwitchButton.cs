// Stand-in for Telerik's RadToggleSwitchButton: a toggle button that raises PreviewClick before it toggles.
using System.Windows;

namespace Telerik.Windows.Controls;

public class RadToggleSwitchButton : RadToggleButton
{
    public event RoutedEventHandler? PreviewClick;

    protected override void OnClick()
    {
        var args = new RoutedEventArgs(ClickEvent, this);
        PreviewClick?.Invoke(this, args);
        if (!args.Handled)
            base.OnClick();
    }
}
