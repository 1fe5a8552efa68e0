/*
 * Keeps running totals of time with the network available and unavailable. The time since
 * lastUpdate goes into one total when the status changes, when the app enters the background and
 * when a snapshot is requested. Entering the foreground moves lastUpdate to now, so the interval
 * since the last logged update is counted in neither total. Dispose removes the status handler and
 * the event bus subscription.
 */
using System;
using System.Buffers;
using System.Threading;
using LordaLin.Imms.Client;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

public sealed class NetworkStatusLogger : INetworkStatusLogger, IDisposable
{
    public NetworkStatusLogger(
        INetworkStatusMonitor networkStatusMonitor,
        IEventBus eventBus)
    {
        this.networkStatusMonitor = networkStatusMonitor ?? throw new ArgumentNullException(nameof(networkStatusMonitor));
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        // Taking the status at construction lets the first status change charge the opening
        // interval to the right total.
        wasOnline = networkStatusMonitor.NetworkStatus == NetworkStatus.Available;

        networkStatusMonitor.StatusChanged += OnNetworkStatusChanged;
        eventBus.Subscribe(this);
    }

    public void Dispose()
    {
        networkStatusMonitor.StatusChanged -= OnNetworkStatusChanged;
        eventBus.Unsubscribe(this);
    }

    public NetworkStatusData GetNetworkStatusData()
    {
        // Time up to now is added under the current status before the copy, so the snapshot is up
        // to date; this also moves lastUpdate forward.
        AddToLog(networkStatusMonitor.NetworkStatus == NetworkStatus.Available);
        return new NetworkStatusData(online, offline);
    }

    private void OnNetworkStatusChanged(
        object? sender,
        NetworkStatusEventArgs e)
    {
        // The interval since lastUpdate belongs to the status that held before this event; sign-in
        // and server compatibility changes raise it too, with the status unchanged.
        AddToLog(wasOnline);
        wasOnline = e.NetworkStatus == NetworkStatus.Available;
    }

    private void AddToLog(bool isOnline)
    {
        using var _ = locker.EnterScope();
        var now = DateTime.Now;
        if (isOnline)
        {
            // The whole interval goes to the status passed in, so it is taken to have
            // held since lastUpdate.
            online += now.Subtract(lastUpdate);
        }
        else
        {
            // If lastUpdate was 10:00 and now is 10:05, offline grows by five minutes.
            offline += now.Subtract(lastUpdate);
        }
        // Moving lastUpdate here means no span is ever added twice.
        lastUpdate = now;
    }

    [Subscribe]
    private void OnEnterBackground(EnterBackgroundEvent @event)
    {
        AddToLog(networkStatusMonitor.NetworkStatus == NetworkStatus.Available);
    }

    [Subscribe]
    private void OnEnterForeground(EnterForegroundEvent @event)
    {
        lastUpdate = DateTime.Now;
    }

    private readonly INetworkStatusMonitor networkStatusMonitor;
    private readonly IEventBus eventBus;
    /// <summary>
    /// Timing starts when the logger is constructed.
    /// </summary>
    private DateTime lastUpdate = DateTime.Now;
    private bool wasOnline;
    private TimeSpan online = TimeSpan.Zero;
    private TimeSpan offline = TimeSpan.Zero;
    /// <summary>
    /// Guards the totals and lastUpdate while AddToLog reads and updates them.
    /// </summary>
    private readonly Lock locker = new();
}
