// Stand-in for Telerik's CollectionExtensions: AddRange appends items to a collection in order.
namespace Telerik.Windows.Controls;

public static class CollectionExtensions
{
    public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
        foreach (var item in items)
            collection.Add(item);
    }
}
