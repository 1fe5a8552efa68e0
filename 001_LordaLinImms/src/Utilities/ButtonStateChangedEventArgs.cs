/*
 * Carries which button changed, and its new state, to StateChanged handlers.
 */
namespace LordaLin.Imms.Utilities;

public sealed class ButtonStateChangedEventArgs(ButtonIdentifier identifier, ButtonState state) : EventArgs
{
    public ButtonIdentifier Identifier { get; } = identifier;

    public ButtonState State { get; } = state;
}
