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

    // Dependency properties, as the real control's are, so the text entry layout can bind them.
    public static readonly DependencyProperty EmptyContentProperty =
        DependencyProperty.Register(nameof(EmptyContent), typeof(object), typeof(RadMaskedTextInput));

    public static readonly DependencyProperty IsClearButtonVisibleProperty =
        DependencyProperty.Register(nameof(IsClearButtonVisible), typeof(bool), typeof(RadMaskedTextInput),
            new PropertyMetadata(false));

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

    /// <summary>
    /// Mask is stored but never applied here. Telerik's control formats and restricts typed text by
    /// it.
    /// </summary>
    public string? Mask { get; set; }

    public object? EmptyContent
    {
        get => GetValue(EmptyContentProperty);
        set => SetValue(EmptyContentProperty, value);
    }

    public bool IsClearButtonVisible
    {
        get => (bool)GetValue(IsClearButtonVisibleProperty);
        set => SetValue(IsClearButtonVisibleProperty, value);
    }
}
