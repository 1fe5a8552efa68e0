namespace LordaLin.Imms.Utilities;

/// <summary>
/// Carries an event that was posted on the bus while no subscriber was there to receive it.
/// </summary>
public sealed class DeadEventArgs : EventArgs
{
    public object Event { get; }

    public DeadEventArgs(object @event)
    {
        Event = @event;
    }
}
