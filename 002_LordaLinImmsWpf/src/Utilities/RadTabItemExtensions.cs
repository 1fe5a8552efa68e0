/*
 * Marks a Telerik tab as active with a fixed blue background and white header text. An inactive
 * tab instead gets resource references to SectionHeaderColor and LabelPrimary, so it follows
 * changes to those resources.
 */
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.Utilities;

public static class RadTabItemExtensions
{
	public static void SetActive(this RadTabItem item, bool isActive)
	{
		if (isActive)
		{
			item.Background = System.Windows.Media.Brushes.Blue;
			item.HeaderForeground = System.Windows.Media.Brushes.White;
		}
		else
		{
			item.SetResourceReference(RadTabItem.BackgroundProperty, "SectionHeaderColor");
			item.SetResourceReference(RadTabItem.HeaderForegroundProperty, "LabelPrimary");
		}
	}
}
