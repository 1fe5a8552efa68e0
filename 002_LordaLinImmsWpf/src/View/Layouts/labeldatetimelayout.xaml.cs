/*
 * Labelled nullable date-time picker with an optional delete button that clears Value. A Configure
 * overload sets the label, the input mode and whether deletion is allowed. The delete button is
 * shown only while deletion is allowed and the picker holds a value.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed partial class LabelDateTimeLayout : UserControl
{
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register("Value", typeof(DateTime?), typeof(LabelDateTimeLayout));

    public static readonly DependencyProperty TodayButtonVisibilityProperty =
        DependencyProperty.Register(
            "TodayButtonVisibility",
            typeof(Visibility),
            typeof(LabelDateTimeLayout),
            new PropertyMetadata(Visibility.Visible));

    public static readonly DependencyProperty TodayButtonContentProperty =
        DependencyProperty.Register(
            "TodayButtonContent",
            typeof(string),
            typeof(LabelDateTimeLayout),
            new PropertyMetadata(AppResources.SetCurrentDateTime));

    public DateTime? Value
    {
        get => (DateTime?)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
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

    public LabelDateTimeLayout()
    {
        InitializeComponent();
        // Points the picker's data context at this control, so bindings declared on ValueText
        // resolve against Value and the other properties here.
        ValueText.DataContext = this;
    }

    public void Configure(string name, InputMode inputMode, bool canBeDeleted)
    {
        NameLabel.Content = name;
        ValueText.InputMode = inputMode;
        DeleteButton.Visibility =
            canBeDeleted && ValueText.SelectedValue.HasValue
                ? Visibility.Visible
                : Visibility.Collapsed;

        // Re-checks the delete button on every selection change: with canBeDeleted true, picking a
        // date shows it and clearing the picker collapses it.
        ValueText.SelectionChanged += (sender, args) =>
        {
            DeleteButton.Visibility =
                canBeDeleted && ValueText.SelectedValue.HasValue
                    ? Visibility.Visible
                    : Visibility.Collapsed;
        };

        DeleteButton.Click += (sender, args) => { Value = null; };
    }

    public void Configure(
        string name,
        DateTime? value,
        InputMode inputMode,
        bool canBeDeleted
    )
    {
        // Sets the picker before delegating, so the first delete-button check sees the given
        // value; a null value starts with the button collapsed.
        ValueText.SelectedValue = value;
        Configure(name, inputMode, canBeDeleted);
    }
}
