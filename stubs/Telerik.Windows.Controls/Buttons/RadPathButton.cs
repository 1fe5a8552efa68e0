// Stand-in for Telerik's RadPathButton: a RadButton (its path geometry comes from the style).

namespace Telerik.Windows.Controls;

public class RadPathButton : RadButton
{
}
