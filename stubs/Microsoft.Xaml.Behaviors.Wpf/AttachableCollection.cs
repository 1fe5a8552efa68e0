// Stand-in for Microsoft.Xaml.Behaviors' attachable collections: attaches each item to the owner element as it is added.
using System.Collections.ObjectModel;
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

public class AttachableCollection<T> : Collection<T> where T : IAttachedObject
{
    private DependencyObject? owner;

    internal void Attach(DependencyObject element)
    {
        owner = element;
        foreach (var item in this)
            item.Attach(element);
    }

    protected override void InsertItem(int index, T item)
    {
        base.InsertItem(index, item);
        if (owner != null)
            item.Attach(owner);
    }

    protected override void RemoveItem(int index)
    {
        this[index].Detach();
        base.RemoveItem(index);
    }
}
