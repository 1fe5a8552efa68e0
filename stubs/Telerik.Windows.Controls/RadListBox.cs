// Stand-in for Telerik's RadListBox: a WPF ListBox; ScrollIntoView is skipped when IsScrollIntoViewEnabled is off.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls;

public class RadListBox : ListBox
{
    public static readonly DependencyProperty EnableSelectionCachingProperty =
        DependencyProperty.Register(nameof(EnableSelectionCaching), typeof(bool), typeof(RadListBox), new PropertyMetadata(true));

    public static readonly DependencyProperty IsScrollIntoViewEnabledProperty =
        DependencyProperty.Register(nameof(IsScrollIntoViewEnabled), typeof(bool), typeof(RadListBox), new PropertyMetadata(true));

    private RadListBoxItemCollection? radItems;

    /// <summary>The items, with their CollectionChanged event public.</summary>
    public new RadListBoxItemCollection Items => radItems ??= new RadListBoxItemCollection(base.Items);

    public bool EnableSelectionCaching
    {
        get => (bool)GetValue(EnableSelectionCachingProperty);
        set => SetValue(EnableSelectionCachingProperty, value);
    }

    public bool IsScrollIntoViewEnabled
    {
        get => (bool)GetValue(IsScrollIntoViewEnabledProperty);
        set => SetValue(IsScrollIntoViewEnabledProperty, value);
    }

    public new void ScrollIntoView(object item)
    {
        if (IsScrollIntoViewEnabled)
            base.ScrollIntoView(item);
    }
}
