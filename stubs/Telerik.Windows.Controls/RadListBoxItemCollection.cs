// Stand-in for the items of a Telerik RadListBox: the WPF ItemCollection, with CollectionChanged public.
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Controls;

namespace Telerik.Windows.Controls;

public sealed class RadListBoxItemCollection : IList, INotifyCollectionChanged
{
    private readonly ItemCollection items;

    internal RadListBoxItemCollection(ItemCollection items)
    {
        this.items = items;
    }

    public event NotifyCollectionChangedEventHandler? CollectionChanged
    {
        add => ((INotifyCollectionChanged)items).CollectionChanged += value;
        remove => ((INotifyCollectionChanged)items).CollectionChanged -= value;
    }

    public int Count => items.Count;

    public bool IsEmpty => items.IsEmpty;

    public Predicate<object>? Filter
    {
        get => items.Filter;
        set => items.Filter = value;
    }

    public object? this[int index]
    {
        get => items[index];
        set => items[index] = value;
    }

    public bool IsReadOnly => ((IList)items).IsReadOnly;

    public bool IsFixedSize => ((IList)items).IsFixedSize;

    public bool IsSynchronized => false;

    public object SyncRoot => items;

    public int Add(object? value) => items.Add(value);

    public void Clear() => items.Clear();

    public bool Contains(object? value) => items.Contains(value);

    public int IndexOf(object? value) => items.IndexOf(value);

    public void Insert(int index, object? value) => items.Insert(index, value);

    public void Remove(object? value) => items.Remove(value);

    public void RemoveAt(int index) => items.RemoveAt(index);

    public void Refresh() => items.Refresh();

    public void CopyTo(Array array, int index) => items.CopyTo(array, index);

    public IEnumerator GetEnumerator() => ((IEnumerable)items).GetEnumerator();
}
