// Stand-in for Telerik's RadDateTimePicker: a WPF DatePicker whose SelectedValue keeps the time of day too.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Globalization;

namespace Telerik.Windows.Controls;

public class RadDateTimePicker : DatePicker
{
    public static readonly DependencyProperty SelectedValueProperty =
        DependencyProperty.Register(nameof(SelectedValue), typeof(DateTime?), typeof(RadDateTimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedValueChanged));

    // Dependency properties, as the real control's are, so the form layouts can bind them.
    public static readonly DependencyProperty InputModeProperty =
        DependencyProperty.Register(nameof(InputMode), typeof(InputMode), typeof(RadDateTimePicker),
            new PropertyMetadata(InputMode.DateTimePicker));

    public static readonly DependencyProperty TimeIntervalProperty =
        DependencyProperty.Register(nameof(TimeInterval), typeof(TimeSpan), typeof(RadDateTimePicker),
            new PropertyMetadata(TimeSpan.FromHours(1)));

    public static readonly DependencyProperty DateTimeWatermarkContentProperty =
        DependencyProperty.Register(nameof(DateTimeWatermarkContent), typeof(object), typeof(RadDateTimePicker));

    private bool syncing;

    public RadDateTimePicker()
    {
        SelectedDateChanged += (_, _) =>
        {
            if (syncing)
                return;
            var time = SelectedValue?.TimeOfDay ?? TimeSpan.Zero;
            SelectedValue = SelectedDate?.Date + time;
        };
    }

    public event SelectionChangedEventHandler? SelectionChanged;

    public DateTime? SelectedValue
    {
        get => (DateTime?)GetValue(SelectedValueProperty);
        set => SetValue(SelectedValueProperty, value);
    }

    public InputMode InputMode
    {
        get => (InputMode)GetValue(InputModeProperty);
        set => SetValue(InputModeProperty, value);
    }

    public CultureInfo? Culture { get; set; }

    public object? DateTimeWatermarkContent
    {
        get => GetValue(DateTimeWatermarkContentProperty);
        set => SetValue(DateTimeWatermarkContentProperty, value);
    }

    public DateTime? SelectableDateStart
    {
        get => DisplayDateStart;
        set => DisplayDateStart = value;
    }

    public DateTime? SelectableDateEnd
    {
        get => DisplayDateEnd;
        set => DisplayDateEnd = value;
    }

    public TimeSpan TimeInterval
    {
        get => (TimeSpan)GetValue(TimeIntervalProperty);
        set => SetValue(TimeIntervalProperty, value);
    }

    public SelectionOnFocus SelectionOnFocus { get; set; }

    private static void OnSelectedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var picker = (RadDateTimePicker)d;
        picker.syncing = true;
        picker.SelectedDate = ((DateTime?)e.NewValue)?.Date;
        picker.syncing = false;
        picker.SelectionChanged?.Invoke(picker, new SelectionChangedEventArgs(Selector.SelectionChangedEvent,
            e.OldValue == null ? Array.Empty<object>() : new[] { e.OldValue },
            e.NewValue == null ? Array.Empty<object>() : new[] { e.NewValue }));
    }
}
