/*
 * Tracks whether drawing pins may be repositioned, which pin is being moved and the stage of that
 * move, all in one tuple that SetContext replaces as a whole. Every setter goes through
 * SetContext. SetContext raises RepositionStateChanged only when the state value changes, not when
 * only the pin changes.
 */
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

public sealed class DrawingPinRepositionManager : IDrawingPinRepositionManager
{
    private (bool AllowReposition, DrawingPinModel? CurrentPin, DrawingPinRepositionState State) context;

    public event EventHandler<DrawingPinRepositionEventArgs>? RepositionStateChanged;

    public bool AllowReposition => context.AllowReposition;

    public DrawingPinModel? CurrentPin => context.CurrentPin;

    public void SetAllowReposition(bool allowReposition)
    {
        if (AllowReposition == allowReposition)
            return;

        // Ensures that when permission is removed the context is also reset
        var (_, currentPin, state) = allowReposition ? context : default;

        SetContext(allowReposition, currentPin, state);
    }

    public void SetCurrentPin(DrawingPinModel? pinModel, DrawingPinRepositionState state)
        => SetContext(AllowReposition, pinModel, state);

    public void SetState(DrawingPinRepositionState state)
        => SetContext(AllowReposition, CurrentPin, state);

    public void Reset() => SetContext(AllowReposition, null, DrawingPinRepositionState.Default);

    public bool IsRepositioningPin
    {
        get
        {
            // True only while repositioning is allowed, a pin is set, and the state is
            // AllowReposition or Repositioned; any other state gives false.
            return context switch
            {
                { AllowReposition: true, CurrentPin: not null } => context.State switch
                {
                    DrawingPinRepositionState.AllowReposition => true,
                    DrawingPinRepositionState.Repositioned => true,
                    _ => false,
                },
                _ => false,
            };
        }
    }

    private void SetContext(bool allowReposition, DrawingPinModel? pin, DrawingPinRepositionState state)
    {
        if (!allowReposition)
        {
            // While repositioning is off, only a null pin and the Default state are accepted, so
            // SetState or SetCurrentPin with other values throws InvalidOperationException.
            if (pin is not null || state != DrawingPinRepositionState.Default)
                throw new InvalidOperationException();
        }

        var prevState = context.State;
        context = new(allowReposition, pin, state);

        if (state != prevState)
            RaiseStateChanged(state);
    }

    private void RaiseStateChanged(DrawingPinRepositionState state)
        => RepositionStateChanged?.Invoke(this, new DrawingPinRepositionEventArgs(state));
}
