/*
 * Resets the client factory's pool once the network comes back after an outage. A wasUnavailable
 * flag is set from two sources: StatusChanged on the network status monitor, and the
 * NetworkUnavailableEvent and NetworkAvailableEvent messages on the event bus. The flag starts as
 * true, so the first NetworkAvailableEvent after construction also triggers a reset. Dispose
 * detaches both subscriptions made in the constructor.
 */
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Client;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Services
{
    /// <summary>
    ///     Resets the HTTP client pool when connectivity is restored after an outage.
    /// </summary>
    /// <remarks>
    ///     The instance subscribes its event bus handlers with <see cref="EventHandlerType.Default" />.
    /// </remarks>
    /// <param name="clientFactory">Factory whose <see cref="ImmsClientFactoryExtensions.Reset" /> discards pooled clients.</param>
    /// <param name="networkStatusMonitor">Raises <see cref="INetworkStatusMonitor.StatusChanged" />.</param>
    /// <param name="eventBus">Delivers network recovery notifications.</param>
    public sealed class NetworkClientResetService : INetworkClientResetService, IDisposable
    {
        public NetworkClientResetService(
            IImmsClientFactory clientFactory,
            INetworkStatusMonitor networkStatusMonitor,
            IEventBus eventBus)
        {
            ArgumentNullException.ThrowIfNull(clientFactory);
            ArgumentNullException.ThrowIfNull(networkStatusMonitor);
            ArgumentNullException.ThrowIfNull(eventBus);

            this.clientFactory = clientFactory;
            this.networkStatusMonitor = networkStatusMonitor;
            this.eventBus = eventBus;

            // Both subscriptions are live from construction onward; only Dispose removes them.
            networkStatusMonitor.StatusChanged += OnNetworkStatusChanged;
            eventBus.Subscribe(this);
        }

        public void Dispose()
        {
            networkStatusMonitor.StatusChanged -= OnNetworkStatusChanged;
            eventBus.Unsubscribe(this);
        }

        private void OnNetworkStatusChanged(object? sender, NetworkStatusEventArgs e)
        {
            // A status report showing a ready connection clears the flag, so a following
            // NetworkAvailableEvent with no outage in between does not reset the pool.
            wasUnavailable = !e.IsNetworkConnectionReady();
        }

        [Subscribe(EventHandlerType.Default)]
        private void OnNetworkUnavailable(NetworkUnavailableEvent @event)
            => wasUnavailable = true;

        [Subscribe(EventHandlerType.Default)]
        private void OnNetworkAvailable(NetworkAvailableEvent @event)
        {
            if (!wasUnavailable)
            {
                return;
            }

            // The flag is cleared before Reset, so repeated available events for the same recovery
            // reset the pool once.
            wasUnavailable = false;
            logger.LogInformation("Network recovered; resetting client pool.");
            clientFactory.Reset();
        }

        private readonly IImmsClientFactory clientFactory;
        private readonly INetworkStatusMonitor networkStatusMonitor;
        private readonly IEventBus eventBus;
        private readonly ILogger<NetworkClientResetService> logger = Logging.GetLogger<NetworkClientResetService>();

        /// <summary>
        /// True at start, so the first recovery signal is treated as coming after an outage.
        /// </summary>
        private bool wasUnavailable = true;
    }
}
