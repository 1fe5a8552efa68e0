using Microsoft.Maui.Networking;

namespace LordaLin.Imms.Client;

/// <summary>
/// Live physical network status source for MAUI applications.
/// </summary>
public sealed class NetworkStatusProvider : INetworkStatusProvider, IDisposable
{
    /// <summary>
    /// The MAUI connectivity service.
    /// </summary>
    private readonly IConnectivity connectivity;

    /// <summary>
    /// The found network status.
    /// </summary>
    private volatile NetworkStatus networkStatus;

    /// <summary>
    /// Initializes a new instance of the <see cref="NetworkStatusProvider"/> class.
    /// </summary>
    /// <param name="connectivity">The MAUI connectivity service.</param>
    /// <exception cref="ArgumentNullException"><paramref name="connectivity"/> is <see langword="null"/>.</exception>
    public NetworkStatusProvider(IConnectivity connectivity)
    {
        this.connectivity = connectivity ?? throw new ArgumentNullException(nameof(connectivity));
        connectivity.ConnectivityChanged += OnConnectivityChanged;

        // The initial state is stored without raising StatusChanged, since nobody has subscribed
        // yet.
        _ = SetNetworkStatus(connectivity.NetworkAccess);
    }

    /// <inheritdoc />
    public event EventHandler<EventArgs>? StatusChanged;

    /// <inheritdoc />
    public NetworkStatus Status => networkStatus;

    /// <inheritdoc />
    public void Dispose()
    {
        // Unsubscribes so the connectivity service no longer holds this instance alive.
        connectivity.ConnectivityChanged -= OnConnectivityChanged;
    }

    /// <summary>
    /// Handles connectivity changes from MAUI.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The event arguments containing the new network access state.</param>
    private void OnConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
    {
        if (SetNetworkStatus(e.NetworkAccess))
        {
            // The MAUI arguments are forwarded as the event arguments, not a network status
            // snapshot.
            StatusChanged?.Invoke(this, e);
        }
    }

    /// <inheritdoc />
    public void Refresh()
    {
        if (SetNetworkStatus(connectivity.NetworkAccess))
        {
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Converts, stores, and reports whether the status changed.
    /// </summary>
    /// <param name="networkAccess">The MAUI network access state.</param>
    /// <returns><see langword="true"/> when <see cref="Status"/> changed; otherwise <see langword="false"/>.</returns>
    private bool SetNetworkStatus(NetworkAccess networkAccess)
    {
        // Constrained internet counts as available; Local, Unknown and any other access map to
        // Unknown.
        var newNetworkStatus = networkAccess switch
        {
            NetworkAccess.None => NetworkStatus.Unavailable,
            NetworkAccess.Internet or NetworkAccess.ConstrainedInternet => NetworkStatus.Available,
            _ => NetworkStatus.Unknown
        };
        var oldNetworkStatus = networkStatus;
        networkStatus = newNetworkStatus;

        // Read and write are not atomic together, so two racing updates may both or neither report
        // a change.
        return oldNetworkStatus != newNetworkStatus;
    }
}
