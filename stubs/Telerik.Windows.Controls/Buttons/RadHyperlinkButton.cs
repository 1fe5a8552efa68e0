// Stand-in for Telerik's RadHyperlinkButton: a RadButton.

namespace Telerik.Windows.Controls;

public class RadHyperlinkButton : RadButton
{
}
