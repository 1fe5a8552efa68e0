/*
 * Tracks selected object IDs in one set per SelectedObjectType. The constructor creates a set for
 * every defined enum value, so lookups fail only for values outside the enum. Public methods
 * change one set and then raise SelectionChanged for that type on the calling thread. A
 * session-terminated event from the bus clears every set. The instance subscribes to the bus on
 * construction and unsubscribes on Dispose.
 */
using System.Collections.Concurrent;

using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

public sealed class SelectionEventArgs : EventArgs
{
    public SelectionEventArgs(SelectedObjectType type)
    {
        Type = type;
    }

    public SelectedObjectType Type { get; }
}

public sealed class ObjectSelectionManager : IObjectSelectionManager, IDisposable
{
    private readonly IEventBus eventBus;

    public event EventHandler<SelectionEventArgs>? SelectionChanged;

    private readonly ConcurrentDictionary<SelectedObjectType, ConcurrentSet<long>> selectedIds = new();

    public ObjectSelectionManager(
        IEventBus eventBus)
    {
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));

        foreach (var type in Enum.GetValues<SelectedObjectType>())
        {
            selectedIds.TryAdd(type, new ConcurrentSet<long>());
        }

        eventBus.Subscribe(this);
    }

    public void Dispose()
    {
        eventBus.Unsubscribe(this);
    }

    #region Singular Selection Methods

    public bool IsSelected(SelectedObjectType type, long id)
    {
        var selected = GetSelectedIds(type);
        return selected.Contains(id);
    }

    public bool AreSelected(SelectedObjectType type, ICollection<long> ids)
    {
        var selected = GetSelectedIds(type);
        // An empty ids collection returns false rather than true.
        return ids.Count > 0 && ids.All(selected.Contains);
    }

    public void ToggleSelection(SelectedObjectType type, long id)
    {
        var selected = GetSelectedIds(type);
        if (!selected.Contains(id))
        {
            selected.Add(id);
        }
        else
        {
            selected.Remove(id);
        }
        // Raises the event on every call, since a toggle always changes the set.
        RaiseSelectionChanged(type);
    }

    #endregion

    #region Plural Selection Methods

    public void Select(SelectedObjectType type, IEnumerable<long> ids)
    {
        var selected = GetSelectedIds(type);
        foreach (var id in ids)
        {
            selected.Add(id);
        }
        // Raises the event even when ids is empty or every ID was already selected.
        RaiseSelectionChanged(type);
    }

    /// <summary>
    /// Passing notify as false lets a caller remove IDs without raising SelectionChanged.
    /// </summary>
    public void Deselect(SelectedObjectType type, IEnumerable<long> ids, bool notify = true)
    {
        var selected = GetSelectedIds(type);
        foreach (var id in ids)
        {
            selected.Remove(id);
        }

        if (notify)
        {
            RaiseSelectionChanged(type);
        }
    }

    public void DeselectAll(SelectedObjectType type)
    {
        var selected = GetSelectedIds(type);

        // Skips the event when nothing was selected.
        if (selected.Count == 0)
        {
            return;
        }

        selected.Clear();
        RaiseSelectionChanged(type);
    }

    /// <summary>
    /// Returns a new HashSet, so callers can change or keep it without affecting the manager's set.
    /// </summary>
    public HashSet<long> GetSelected(SelectedObjectType type)
    {
        var selected = GetSelectedIds(type);
        var selectedCopy = new HashSet<long>();

        foreach (var id in selected.AsEnumerable())
        {
            selectedCopy.Add(id);
        }

        return selectedCopy;
    }

    #endregion

    #region Private Helpers

    private ConcurrentSet<long> GetSelectedIds(SelectedObjectType type)
    {
        if (!selectedIds.TryGetValue(type, out var selected))
        {
            // Only reachable with a value cast from outside the enum, since the constructor added
            // every defined value.
            throw new ArgumentOutOfRangeException(nameof(type));
        }
        return selected;
    }

    private void RaiseSelectionChanged(SelectedObjectType type)
    {
        SelectionChanged?.Invoke(this, new SelectionEventArgs(type));
    }

    /// <summary>
    /// Clears all sets before raising any event, so a handler for one type already sees every type
    /// cleared; each type is raised even if it was already empty.
    /// </summary>
    private void DeselectAll()
    {
        foreach (var selected in selectedIds.Values)
        {
            selected.Clear();
        }

        // All types changed; notify every type.
        foreach (var type in selectedIds.Keys)
        {
            RaiseSelectionChanged(type);
        }
    }

    #endregion

    #region Event Handlers

    [Subscribe]
    private void OnSessionTerminated(SessionTerminatedEvent @event)
    {
        DeselectAll();
    }

    #endregion
}
