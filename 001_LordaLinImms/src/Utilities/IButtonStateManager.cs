/*
 * Sets a button's state and raises StateChanged for listeners.
 */
using System;

namespace LordaLin.Imms.Utilities
{
    public interface IButtonStateManager
    {
        event EventHandler<ButtonStateChangedEventArgs> StateChanged;

        void SetState(ButtonIdentifier button, ButtonState state);
    }
}
