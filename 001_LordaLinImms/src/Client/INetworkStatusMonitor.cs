/*
 * Combines a background service and status snapshot with change events and manual refresh.
 */
using LordaLin.Imms.Services;

namespace LordaLin.Imms.Client;

public interface INetworkStatusMonitor : IBackgroundService, INetworkStatusSnapshot
{
    event EventHandler<NetworkStatusEventArgs> StatusChanged;

    void Refresh();
}
