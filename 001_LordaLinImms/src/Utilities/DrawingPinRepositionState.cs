/*
 * Stages of moving a drawing pin: default, reposition allowed, repositioned, confirmed.
 */
namespace LordaLin.Imms.Utilities
{
    public enum DrawingPinRepositionState
    {
        Default,
        AllowReposition,
        Repositioned,
        Confirmed
    }
}
