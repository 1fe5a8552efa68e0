/*
 * Holds live view models in a concurrent dictionary keyed by string. Every add and remove logs the
 * whole set, and a removal also raises ViewModelRemoved. Removing by instance finds every key that
 * maps to it and removes each one through the key-based Remove, so the log line and the event
 * happen once per key.
 */
using System.Collections.Concurrent;
using LordaLin.Imms.Diagnostics;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.ViewModels;

public sealed class ViewModelStore : IViewModelStore
{
    private readonly Microsoft.Extensions.Logging.ILogger logger = Logging.GetLogger<ViewModelStore>();
    private readonly ConcurrentDictionary<string, IViewModel> store = new();

    public event EventHandler<ViewModelEventArgs> ViewModelRemoved = (_, _) => { };

    public IEnumerable<string> Keys => store.Keys;

    /// <summary>
    /// Compares by reference and returns the first matching key in enumeration order, or null when
    /// the instance is not stored.
    /// </summary>
    public string GetKey(IViewModel viewModel)
        => store.FirstOrDefault(it => it.Value == viewModel).Key;

    public void Add(string key, IViewModel viewModel)
    {
        // Logging happens before TryAdd, so a duplicate key is logged as an addition before the
        // exception is thrown.
        LogUpdate(key, viewModel, added: true);
        if (!store.TryAdd(key, viewModel))
            throw new InvalidOperationException(key + " already exists");
    }

    public IViewModel? Get(string key) => store.TryGetValue(key, out var viewModel) ? viewModel : null;

    public IViewModel? Remove(string key)
    {
        // An absent key leaves vm null, so nothing is logged or raised and null is returned.
        store.TryRemove(key, out var vm);
        if (vm is not null)
        {
            LogUpdate(key, vm, added: false);
            ViewModelRemoved(this, new ViewModelEventArgs(vm));
        }

        return vm;
    }

    public bool Remove(IViewModel viewModel)
    {
        var keys = store.Where(it => it.Value == viewModel).Select(it => it.Key).ToArray();
        foreach (var key in keys)
            Remove(key);
        return keys.Length > 0;
    }

    public IEnumerator<IViewModel> GetEnumerator() => store.Values.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// For an add, the pair is not in the store yet, and appending it shows it with '+'. For a
    /// remove, it has already left the store, and appending it shows it again with '-'. That is why
    /// the logged count adds one only when adding.
    /// </summary>
    private void LogUpdate(string key, IViewModel vm, bool added)
    {
        var updated = store.Append(System.Collections.Generic.KeyValuePair.Create(key, vm));

        var all = updated.OrderBy(it => it.Key).ToArray();
        // Types held by more than one view model are marked '!'. On removal the removed instance
        // is left out of the grouping. Example: adding a third view model of type A marks the
        // other two with '!' and the new one with '+'.
        var multi = all
            .Where(it => added || it.Value != vm)
            .GroupBy(it => it.Value.GetType())
            .Where(it => it.Count() > 1)
            .Select(it => it.Key)
            .ToHashSet();

        char Which(System.Collections.Generic.KeyValuePair<string, IViewModel> it)
            => (it.Value == vm)
                // viewModel added/removed
                ? added ? '+' : '-'
                // a view model was replaced
                : multi.Contains(it.Value.GetType()) ? '!' : ' ';

        var entries = Environment.NewLine + string.Join(Environment.NewLine, all.Select(it => $" {Which(it)} {it.Key}->{it.Value.Metadata.Id} [{it.Value.Metadata.ViewState}]"));

        logger.LogInformation("Has {Count} view model(s):{ViewModels}", store.Count + (added ? 1 : 0), entries);
    }
}
