/*
 * A section header that pairs a title with a date picker. It exposes the header text, the selected
 * date, the picker's input mode and the today button's visibility and caption as bindable
 * properties.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed partial class SectionHeaderDatePickerLayout : UserControl
{
    public static readonly DependencyProperty HeaderTextProperty = DependencyProperty.Register(nameof(HeaderText), typeof(string), typeof(SectionHeaderDatePickerLayout));
    public static readonly DependencyProperty DateValueProperty = DependencyProperty.Register(nameof(DateValue), typeof(DateTime?), typeof(SectionHeaderDatePickerLayout));
    /// <summary>
    /// By default the picker opens in the time-only mode. A host must set EntryInputMode to get
    /// date entry.
    /// </summary>
    public static readonly DependencyProperty EntryInputModeProperty = DependencyProperty.Register(nameof(EntryInputMode), typeof(InputMode), typeof(SectionHeaderDatePickerLayout), new PropertyMetadata(InputMode.TimePicker));
    public static readonly DependencyProperty TodayButtonVisibilityProperty = DependencyProperty.Register(nameof(TodayButtonVisibility), typeof(Visibility), typeof(SectionHeaderDatePickerLayout), new PropertyMetadata(Visibility.Visible));
    /// <summary>
    /// The default caption is read from AppResources once, when the static field is first set up,
    /// so a later change of resource culture does not update the default.
    /// </summary>
    public static readonly DependencyProperty TodayButtonContentProperty = DependencyProperty.Register(nameof(TodayButtonContent), typeof(string), typeof(SectionHeaderDatePickerLayout), new PropertyMetadata(AppResources.SetCurrentDateTime));

    public SectionHeaderDatePickerLayout()
    {
        InitializeComponent();
        // Only the header text block takes this control as its data context. Other elements keep
        // the inherited context, so their bindings resolve against the host's data.
        HeaderTextBlock.DataContext = this;
    }

    public string HeaderText
    {
        get => (string)GetValue(HeaderTextProperty);
        set => SetValue(HeaderTextProperty, value);
    }

    /// <summary>
    /// DateValue is nullable and has no registered default, so it reads null until a date is set.
    /// </summary>
    public DateTime? DateValue
    {
        get => (DateTime?)GetValue(DateValueProperty);
        set => SetValue(DateValueProperty, value);
    }

    public InputMode EntryInputMode
    {
        get => (InputMode)GetValue(EntryInputModeProperty);
        set => SetValue(EntryInputModeProperty, value);
    }

    public Visibility TodayButtonVisibility
    {
        get => (Visibility)GetValue(TodayButtonVisibilityProperty);
        set => SetValue(TodayButtonVisibilityProperty, value);
    }

    public string TodayButtonContent
    {
        get => (string)GetValue(TodayButtonContentProperty);
        set => SetValue(TodayButtonContentProperty, value);
    }
}
