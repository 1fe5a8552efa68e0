using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Client;

/// <summary>
/// Network status snapshot.
/// </summary>
public static class NetworkStatusExtensions
{
    /// <summary>
    /// Gets a value indicating whether the network connection is ready.
    /// </summary>
    /// <returns>A value indicating whether the network connection is ready.</returns>
    public static bool IsNetworkConnectionReady(this INetworkStatusSnapshot snapshot)
    {
        // Only Available counts; Unknown is treated as not ready.
        return snapshot.NetworkStatus is NetworkStatus.Available;
    }

    /// <summary>
    /// Gets a value indicating whether the server connection is ready.
    /// </summary>
    /// <returns>A value indicating whether the server connection is ready.</returns>
    public static bool IsServerConnectionReady(this INetworkStatusSnapshot snapshot)
    {
        // The compatibility requirement is waived when the branch allows dismissing server
        // incompatibility.
        return snapshot.NetworkStatus is NetworkStatus.Available &&
               snapshot.Authenticated &&
               (snapshot.ServerCompatibilityStatus == ServerCompatibilityStatus.Compatible || BranchBehaviors.IsServerCompatibilityDismissAble);
    }
}
