// Stand-in for Telerik's RadWatermarkTextBox: a WPF TextBox with watermark content; CurrentText is the text as typed.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls;

public class RadWatermarkTextBox : TextBox
{
    public static readonly DependencyProperty WatermarkContentProperty =
        DependencyProperty.Register(nameof(WatermarkContent), typeof(object), typeof(RadWatermarkTextBox), new PropertyMetadata(null));

    public static readonly DependencyProperty SelectionOnFocusProperty =
        DependencyProperty.Register(nameof(SelectionOnFocus), typeof(SelectionOnFocus), typeof(RadWatermarkTextBox), new PropertyMetadata(SelectionOnFocus.Unchanged));

    public object? WatermarkContent
    {
        get => GetValue(WatermarkContentProperty);
        set => SetValue(WatermarkContentProperty, value);
    }

    public SelectionOnFocus SelectionOnFocus
    {
        get => (SelectionOnFocus)GetValue(SelectionOnFocusProperty);
        set => SetValue(SelectionOnFocusProperty, value);
    }

    /// <summary>The text as it is now in the box (Text may lag behind a binding's UpdateSourceTrigger).</summary>
    public string CurrentText
    {
        get => Text;
        set => Text = value;
    }

    protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
    {
        base.OnGotKeyboardFocus(e);
        switch (SelectionOnFocus)
        {
            case SelectionOnFocus.SelectAll: SelectAll(); break;
            case SelectionOnFocus.CaretToBeginning: CaretIndex = 0; break;
            case SelectionOnFocus.CaretToEnd: CaretIndex = Text.Length; break;
        }
    }
}
