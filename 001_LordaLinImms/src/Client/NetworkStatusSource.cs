namespace LordaLin.Imms.Client;

/// <summary>
/// Manual network status provider for tests or explicit application control.
/// </summary>
public sealed class NetworkStatusSource : INetworkStatusProvider
{
    /// <summary>
    /// Settable status for tests or manual control; Refresh does nothing here.
    /// </summary>
    private NetworkStatus status;

    /// <summary>
    /// Occurs when the physical network status changes.
    /// </summary>
    public event EventHandler<EventArgs>? StatusChanged;

    /// <summary>
    /// Gets the physical network status.
    /// </summary>
    public NetworkStatus Status
    {
        get => status;
        set
        {
            // Setting the same value raises no event, so listeners see only real changes.
            if (status == value)
            {
                return;
            }

            status = value;
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Performs no explicit physical network check.
    /// </summary>
    public void Refresh()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="NetworkStatusSource"/> class.
    /// </summary>
    /// <param name="status">The initial physical network status.</param>
    public NetworkStatusSource(NetworkStatus status = NetworkStatus.Unknown)
    {
        this.status = status;
    }
}
