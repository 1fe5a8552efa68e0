// Stand-in for Telerik's RadMaskedTextInput: a text box whose Value is its text (no mask characters are used here).
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls;

public class RadMaskedTextInput : TextBox
{
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(string), typeof(RadMaskedTextInput),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) =>
            {
                var input = (RadMaskedTextInput)d;
                if (input.Text != (string?)e.NewValue)
                    input.Text = (string?)e.NewValue ?? "";
            }));

    public RadMaskedTextInput()
    {
        TextChanged += (_, _) =>
        {
            if (Value != Text)
                SetCurrentValue(ValueProperty, Text);
        };
    }

    public string? Value
    {
        get => (string?)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public string? Mask { get; set; }

    public object? EmptyContent { get; set; }

    public bool IsClearButtonVisible { get; set; }
}
