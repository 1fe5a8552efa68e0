/*
 * Carries the new repositioning state to RepositionStateChanged handlers.
 */
namespace LordaLin.Imms.Utilities;

public sealed class DrawingPinRepositionEventArgs(DrawingPinRepositionState state) : EventArgs
{
    public DrawingPinRepositionState State { get; } = state;
}
