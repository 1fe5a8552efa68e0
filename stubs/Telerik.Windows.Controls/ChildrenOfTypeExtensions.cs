// Stand-in for Telerik's ChildrenOfTypeExtensions: walks the visual tree down (ChildrenOfType, FindChildByType) and up (ParentOfType).
using System.Windows;
using System.Windows.Media;

namespace Telerik.Windows.Controls;

public static class ChildrenOfTypeExtensions
{
    /// <summary>All visual descendants of the element that are of type T, depth first.</summary>
    public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element)
    {
        if (element == null)
            yield break;
        var count = element is Visual || element is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetChildrenCount(element) : 0;
        for (var i = 0; i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(element, i);
            if (child is T match)
                yield return match;
            foreach (var descendant in child.ChildrenOfType<T>())
                yield return descendant;
        }
    }

    /// <summary>The first visual descendant of type T, or null.</summary>
    public static T? FindChildByType<T>(this DependencyObject element) where T : class
        => element.ChildrenOfType<T>().FirstOrDefault();

    /// <summary>The nearest ancestor of type T (visual tree, else logical tree), or null.</summary>
    public static T? ParentOfType<T>(this DependencyObject element) where T : DependencyObject
    {
        var node = GetParent(element);
        while (node != null)
        {
            if (node is T match)
                return match;
            node = GetParent(node);
        }
        return null;
    }

    private static DependencyObject? GetParent(DependencyObject element)
    {
        var parent = element is Visual || element is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(element) : null;
        return parent ?? LogicalTreeHelper.GetParent(element) ?? (element as FrameworkContentElement)?.Parent;
    }
}
