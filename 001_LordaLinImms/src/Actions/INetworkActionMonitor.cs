namespace LordaLin.Imms.Actions;

/// <summary>
/// Interface labels action types for use in network action monitoring.
/// </summary>
public interface INetworkActionMonitor
{
    /// <summary>
    /// Subscribers are notified through these methods rather than through a public event, so each
    /// implementer controls how it stores handlers.
    /// </summary>
    public void AddEventHandler(EventHandler<EventArgs> eventHandler);

    public void RemoveEventHandler(EventHandler<EventArgs> eventHandler);
}
