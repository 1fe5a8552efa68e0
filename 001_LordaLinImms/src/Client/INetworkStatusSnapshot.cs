/*
 * Read-only view of network status, authentication flag and server compatibility.
 */
namespace LordaLin.Imms.Client;

public interface INetworkStatusSnapshot
{
    NetworkStatus NetworkStatus { get; }
    
    bool Authenticated { get; }

    ServerCompatibilityStatus ServerCompatibilityStatus { get; }
}
