/*
 * Holds the current ButtonState of each known button and raises StateChanged only when a stored
 * state is replaced by a different one.
 */
using System.Collections.Concurrent;

namespace LordaLin.Imms.Utilities;

public sealed class ButtonStateManager : IButtonStateManager
{
    private readonly ConcurrentDictionary<ButtonIdentifier, ButtonState> stateMap;

    public event EventHandler<ButtonStateChangedEventArgs>? StateChanged;

    public ButtonStateManager()
    {
        stateMap = [];
        // Only identifiers seeded here accept states; SetState ignores any other identifier and
        // raises no event.
        stateMap.TryAdd(ButtonIdentifier.WorkActivity, ButtonState.Default);
        stateMap.TryAdd(ButtonIdentifier.CaseFilter, ButtonState.Default);
    }

    public void SetState(ButtonIdentifier identifier, ButtonState state)
    {
        if (!stateMap.TryGetValue(identifier, out var existingState))
            return;
        stateMap[identifier] = state;
        // States are compared by value, so an equal state is stored but no event is raised.
        if (existingState != state)
            RaiseStateChanged(identifier, state);
    }

    private void RaiseStateChanged(ButtonIdentifier identifier, ButtonState state)
        => StateChanged?.Invoke(this, new ButtonStateChangedEventArgs(identifier, state));
}
