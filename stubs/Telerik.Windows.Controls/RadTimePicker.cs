// Stand-in for Telerik's RadTimePicker: a RadDateTimePicker for the time of day only, read and written as SelectedTime; ValueChanged tells the old and new time.
using System.Windows;

namespace Telerik.Windows.Controls;

public class RadTimePicker : RadDateTimePicker
{
    public static readonly DependencyProperty SelectedTimeProperty =
        DependencyProperty.Register(nameof(SelectedTime), typeof(TimeSpan?), typeof(RadTimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((RadTimePicker)d).SetCurrentValue(SelectedValueProperty, DateTime.Today + (TimeSpan?)e.NewValue)));

    public RadTimePicker()
    {
        InputMode = InputMode.TimePicker;
        SelectionChanged += (_, _) =>
        {
            var oldTime = SelectedTime;
            SetCurrentValue(SelectedTimeProperty, SelectedValue?.TimeOfDay);
            ValueChanged?.Invoke(this, new TimeSpanPicker.ValueChangedEventArgs(null, oldTime, SelectedTime));
        };
    }

    public event EventHandler<TimeSpanPicker.ValueChangedEventArgs>? ValueChanged;

    public TimeSpan? SelectedTime
    {
        get => (TimeSpan?)GetValue(SelectedTimeProperty);
        set => SetValue(SelectedTimeProperty, value);
    }
}
