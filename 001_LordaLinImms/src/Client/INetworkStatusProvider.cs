/*
 * Reports a NetworkStatus, raises a plain event on change, and can refresh.
 */
namespace LordaLin.Imms.Client;

public interface INetworkStatusProvider
{
    event EventHandler<EventArgs> StatusChanged;

    NetworkStatus Status { get; }

    void Refresh();
}
