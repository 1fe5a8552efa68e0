// Stand-in for Telerik's RadMaskedNumericInput: a text box for a double Value; a mask such as "#9.2" gives the decimals shown.
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls;

public class RadMaskedNumericInput : TextBox
{
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(double?), typeof(RadMaskedNumericInput),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, _) => ((RadMaskedNumericInput)d).ShowValue()));

    public static readonly DependencyProperty MaskProperty =
        DependencyProperty.Register(nameof(Mask), typeof(string), typeof(RadMaskedNumericInput), new PropertyMetadata(null, (d, _) => ((RadMaskedNumericInput)d).ShowValue()));

    public double? Value
    {
        get => (double?)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public string? Mask
    {
        get => (string?)GetValue(MaskProperty);
        set => SetValue(MaskProperty, value);
    }

    protected override void OnLostFocus(RoutedEventArgs e)
    {
        base.OnLostFocus(e);
        SetCurrentValue(ValueProperty, double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var value) ? value : null);
        ShowValue();
    }

    private void ShowValue()
    {
        if (IsKeyboardFocusWithin)
            return;
        // Only the decimals of Mask are used here. Telerik's control enforces the whole mask while
        // typing.
        var decimals = Regex.Match(Mask ?? "", @"\.(\d+)");
        Text = Value?.ToString(decimals.Success ? "F" + decimals.Groups[1].Value : "G", CultureInfo.CurrentCulture) ?? "";
    }
}
