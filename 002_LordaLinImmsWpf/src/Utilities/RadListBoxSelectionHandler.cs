/*
 * Wraps a single-selection RadListBox and forwards each real selection change to SelectionChanged.
 * A selection is dropped if it is default, equal to the current selection, or equal to one made
 * within the last 100 ms. With allowSameSelection, the current selection is not remembered and the
 * list is cleared one second later, so the same item can be picked again. When the items change,
 * the remembered item is looked up again and reselected.
 */
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;
using LordaLin.Imms.Utilities;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.Utilities;

internal sealed class RadListBoxSelectionHandler<T>
{
    private readonly RadListBox listBox;
    private readonly Func<T, T, bool> equals;
    private readonly bool allowSameSelection;
    private T? selectedItem;
    private T? previousItem;

    public Action<T?>? SelectionChanged { get; set; }

    public RadListBoxSelectionHandler(RadListBox listBox, Func<T, T, bool>? equals = null, bool allowSameSelection = false)
    {
        this.listBox = listBox ?? throw new ArgumentNullException(nameof(listBox));
        this.equals = equals ?? EqualityComparer<T>.Default.Equals;
        this.allowSameSelection = allowSameSelection;
        this.listBox.SelectionMode = System.Windows.Controls.SelectionMode.Single;
        this.listBox.EnableSelectionCaching = false;
        this.listBox.IsScrollIntoViewEnabled = false;
        this.listBox.SelectionChanged += OnSelectionChanged;
        this.listBox.Items.CollectionChanged += OnCollectionChanged;
    }

    private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        T? newItem = e.AddedItems.OfType<T>().SingleOrDefault();
        // Repeat events for the same item are swallowed: events that clear the selection, the
        // current selection, and an item already reported in the last 100 ms.
        if (equals(newItem, selectedItem) || equals(newItem, default) || equals(newItem, previousItem))
            return;

        previousItem = newItem;
        Task.Run(async () =>
        {
            await Task.Delay(100);
            // The pool task clears previousItem after about 100 ms, ending the window for
            // duplicate events.
            previousItem = default;
        }).RunAndForget();

        if (!allowSameSelection)
            selectedItem = newItem;

        SelectionChanged?.Invoke(newItem);
        // The event is marked handled only when a subscriber received it.
        e.Handled = SelectionChanged != null;

        if (!allowSameSelection)
            return;

        Dispatcher? dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher is null)
            return;

        Task.Run(async () =>
        {
            await Task.Delay(1000);
            // The list is cleared on the UI thread after a second, so the item can be selected
            // again and raise a new event.
            await dispatcher.BeginInvoke(() => listBox.SelectedItem = null);
        }).RunAndForget();
    }

    private void OnCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Nothing is remembered (always the case with allowSameSelection), so there is no
        // selection to restore.
        if (equals(selectedItem, default))
            return;

        // If the remembered item is gone from the new items, FirstOrDefault yields default and the
        // list selection is cleared.
        selectedItem = listBox.Items!.OfType<T>().FirstOrDefault(it => equals(it, selectedItem));
        listBox.SelectedItem = selectedItem;
    }
}
