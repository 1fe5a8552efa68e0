/*
 * Sets a header's text and colour bar directly from code. Each call overwrites both, since no
 * bindable properties back them.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace LordaLin.Imms.Wpf.View.Layouts;

public partial class SectionHeaderStatusColorLayout : UserControl
{
    public SectionHeaderStatusColorLayout() => InitializeComponent();

    public void SetHeader(string headerText, SolidColorBrush colorBrush)
    {
        HeaderTextBlock.Text = headerText;
        HeaderRectangle.Fill = colorBrush;
    }
}
