// Stand-in for Telerik's RadMaskedCurrencyInput: a text box for a decimal Value, shown with FormatString.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls;

public class RadMaskedCurrencyInput : TextBox
{
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(decimal?), typeof(RadMaskedCurrencyInput),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, _) => ((RadMaskedCurrencyInput)d).ShowValue()));

    public static readonly DependencyProperty FormatStringProperty =
        DependencyProperty.Register(nameof(FormatString), typeof(string), typeof(RadMaskedCurrencyInput), new PropertyMetadata(null, (d, _) => ((RadMaskedCurrencyInput)d).ShowValue()));

    public decimal? Value
    {
        get => (decimal?)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public string? FormatString
    {
        get => (string?)GetValue(FormatStringProperty);
        set => SetValue(FormatStringProperty, value);
    }

    protected override void OnLostFocus(RoutedEventArgs e)
    {
        base.OnLostFocus(e);
        // Any text can be typed, and it is filtered only here. Telerik's control rejects invalid
        // keys as they are typed.
        var text = new string(Text.Where(c => char.IsDigit(c) || c is '-' || CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.Contains(c)).ToArray());
        SetCurrentValue(ValueProperty, decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out var value) ? value : null);
        ShowValue();
    }

    private void ShowValue()
    {
        if (!IsKeyboardFocusWithin)
            Text = Value?.ToString(string.IsNullOrEmpty(FormatString) ? "C" : FormatString, CultureInfo.CurrentCulture) ?? "";
    }
}
