namespace LordaLin.Imms.Client;

/// <summary>
/// Event arguments which contain the current human-facing network status.
/// </summary>
public sealed class NetworkStatusEventArgs : EventArgs, INetworkStatusSnapshot
{
    /// <summary>
    /// Gets the current network status.
    /// </summary>
    public NetworkStatus NetworkStatus { get; }

    /// <summary>
    /// Gets a value indicating whether the user is authenticated.
    /// </summary>
    public bool Authenticated { get; }

    /// <summary>
    /// Gets the server compatibility status.
    /// </summary>
    public ServerCompatibilityStatus ServerCompatibilityStatus { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="NetworkStatusEventArgs"/> class.
    /// </summary>
    /// <param name="networkStatus">The current network status.</param>
    /// <param name="authenticated">The value indicating whether the user is authenticated.</param>
    /// <param name="serverCompatibilityStatus">The server compatibility status.</param>
    public NetworkStatusEventArgs(NetworkStatus networkStatus, bool authenticated, ServerCompatibilityStatus serverCompatibilityStatus)
    {
        // An immutable snapshot, so handlers see the values as of when the event was raised.
        NetworkStatus = networkStatus;
        Authenticated = authenticated;
        ServerCompatibilityStatus = serverCompatibilityStatus;
    }
}
