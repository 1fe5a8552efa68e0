// Stand-in for Telerik's MaskedInputExtensions: MaxTextLength (attached, or set as an extension) limits a text input's length.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls.MaskedInput;

public static class MaskedInputExtensions
{
    public static readonly DependencyProperty MaxTextLengthProperty =
        DependencyProperty.RegisterAttached("MaxTextLength", typeof(int), typeof(MaskedInputExtensions),
            new PropertyMetadata(0, (d, e) =>
            {
                if (d is TextBox box)
                    box.MaxLength = (int)e.NewValue;
            }));

    public static int GetMaxTextLength(DependencyObject obj) => (int)obj.GetValue(MaxTextLengthProperty);

    public static void SetMaxTextLength(this DependencyObject obj, int value) => obj.SetValue(MaxTextLengthProperty, value);
}
