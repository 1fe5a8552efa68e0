// Stand-in for Telerik's time span picker ValueChangedEventArgs: the old and new value.
using System.Windows;

namespace Telerik.Windows.Controls.TimeSpanPicker;

public class ValueChangedEventArgs : RoutedEventArgs
{
    public ValueChangedEventArgs(RoutedEvent routedEvent, TimeSpan? oldValue, TimeSpan? newValue)
        : base(routedEvent)
    {
        OldValue = oldValue;
        NewValue = newValue;
    }

    public TimeSpan? OldValue { get; }

    public TimeSpan? NewValue { get; }
}
