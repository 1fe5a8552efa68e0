// Stand-in for Telerik's IListExtensions (Map namespace): RemoveAll empties a list (children, items) one item at a time from the end.
using System.Collections;

namespace Telerik.Windows.Controls.Map;

public static class IListExtensions
{
    public static void RemoveAll(this IList list)
    {
        for (var i = list.Count - 1; i >= 0; i--)
            list.RemoveAt(i);
    }
}
