// Stand-in for Telerik's IListExtensions (Map namespace): RemoveAll empties a list (children, items) one item at a time from the end; AddRange appends items in order.
using System.Collections;

namespace Telerik.Windows.Controls.Map;

public static class IListExtensions
{
    public static void RemoveAll(this IList list)
    {
        for (var i = list.Count - 1; i >= 0; i--)
            list.RemoveAt(i);
    }

    public static void AddRange(this IList list, IEnumerable items)
    {
        foreach (var item in items)
            list.Add(item);
    }
}
