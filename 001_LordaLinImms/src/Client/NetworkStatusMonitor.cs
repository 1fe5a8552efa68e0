using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Client;

/// <summary>
/// Monitors network status.
/// </summary>
public sealed class NetworkStatusMonitor : BackgroundService, INetworkStatusMonitor
{
    /// <summary>
    /// Just-available-ness we can give to the status, to rule-out network protocol weirdnesses, by forcing <see cref="NetworkStatus.Available"/>
    /// immediately after a <see cref="NetworkAvailableEvent"/>.
    /// </summary>
    private static readonly TimeSpan ObservedAvailabilityTtl = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Just-unavailable-ness we can give to the status, to rule-out network protocol weirdnesses, by keeping <see cref="NetworkStatus.Unavailable"/>
    /// even if <see cref="INetworkStatusProvider.Status"/> says 'available' shortly after a <see cref="NetworkUnavailableEvent"/>.
    /// </summary>
    private static readonly TimeSpan ObservedUnavailabilityTtl = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Occurs when <see cref="NetworkStatus"/> or <see cref="Authenticated"/> changed.
    /// </summary>
    public event EventHandler<NetworkStatusEventArgs>? StatusChanged;

    /// <summary>
    /// The event bus.
    /// </summary>
    private readonly IEventBus eventBus;

    /// <summary>
    /// The user session
    /// </summary>
    private readonly IHasUserSession hasUserSession;

    /// <summary>
    /// The physical-network status source.
    /// </summary>
    private readonly INetworkStatusProvider networkStatusProvider;

    /// <summary>
    /// The last raised network status.
    /// </summary>
    private NetworkStatus lastStatus;

    /// <summary>
    /// The time of the last observed availability.
    /// </summary>
    private DateTime lastObservedAvailable = DateTime.MinValue;

    /// <summary>
    /// The time of the last observed unavailability.
    /// </summary>
    private DateTime lastObservedUnavailable = DateTime.MinValue;

    /// <summary>
    /// Initializes a new instance of the <see cref="NetworkStatusMonitor"/> class.
    /// </summary>
    /// <param name="eventBus">The event bus.</param>
    /// <param name="hasUserSession">The session availability.</param>
    /// <param name="networkStatusProvider">The physical network status provider.</param>
    /// <exception cref="ArgumentNullException"><paramref name="eventBus"/> is <see langword="null"/>. -or-
    /// <paramref name="hasUserSession"/> is <see langword="null"/>. -or-
    /// <paramref name="networkStatusProvider"/> is <see langword="null"/>.</exception>
    public NetworkStatusMonitor(IEventBus eventBus, IHasUserSession hasUserSession, INetworkStatusProvider networkStatusProvider)
    {
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.networkStatusProvider = networkStatusProvider ?? throw new ArgumentNullException(nameof(networkStatusProvider));
    }

    /// <summary>
    /// Gets the current human-facing network status.
    /// </summary>
    public NetworkStatus NetworkStatus
    {
        get
        {
            var status = GetEffectiveNetworkStatus();
            // Reading this property can raise StatusChanged as a side effect, but it does not
            // update lastStatus, so repeated reads raise again until a handler does.
            if (status != lastStatus)
            {
                OnStatusChanged(this, EventArgs.Empty);
            }

            return status;
        }
    }

    /// <summary>
    /// Gets a value indicating whether the user is authenticated.
    /// </summary>
    public bool Authenticated { get; private set; }

    /// <summary>
    /// Gets the server compatibility status.
    /// </summary>
    public ServerCompatibilityStatus ServerCompatibilityStatus { get; private set; }

    /// <inheritdoc />
    protected override Task DoStart(CancellationToken ct)
    {
        networkStatusProvider.Refresh();

        lastStatus = GetEffectiveNetworkStatus();
        Authenticated = hasUserSession.UserSession != null;
        // Starts as Compatible until a ServerCompatibilityEvent says otherwise.
        ServerCompatibilityStatus = ServerCompatibilityStatus.Compatible;

        // Raised before subscribing, so the first snapshot is sent once and not duplicated by an
        // event arriving during start.
        RaiseStatusChanged(new NetworkStatusEventArgs(NetworkStatus, Authenticated, ServerCompatibilityStatus));

        eventBus.Subscribe(this);

        networkStatusProvider.StatusChanged += OnStatusChanged;

        return Task.CompletedTask;
    }

    protected override Task DoStop(CancellationToken ct)
    {
        eventBus.Unsubscribe(this);
        networkStatusProvider.StatusChanged -= OnStatusChanged;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Performs an explicit physical network check when the underlying provider supports one.
    /// </summary>
    public void Refresh()
    {
        networkStatusProvider.Refresh();
    }

    /// <summary>
    /// Handles status changes from the physical network provider.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The event arguments.</param>
    private void OnStatusChanged(object? sender, EventArgs e)
    {
        var status = GetEffectiveNetworkStatus();
        if (lastStatus == status)
        {
            return;
        }

        lastStatus = status;
        RaiseStatusChanged(new NetworkStatusEventArgs(status, Authenticated, ServerCompatibilityStatus));
    }

    /// <summary>
    /// Handles <see cref="AuthenticationRequiredEvent"/>.
    /// </summary>
    /// <param name="event">The event.</param>
    [Subscribe(EventHandlerType.MainThread)]
    private void OnAuthenticationRequired(AuthenticationRequiredEvent @event)
    {
        if (!Authenticated)
        {
            // we are already unauthenticated.
            return;
        }
        Authenticated = false;

        // immediately notify
        RaiseStatusChanged(new NetworkStatusEventArgs(NetworkStatus, Authenticated, ServerCompatibilityStatus));
    }

    /// <summary>
    /// Handles <see cref="AuthenticationCompletedEvent"/>.
    /// </summary>
    /// <param name="event">The event.</param>
    [Subscribe(EventHandlerType.MainThread)]
    private void OnAuthenticationCompleted(AuthenticationCompletedEvent @event)
    {
        // Ignores events for a session that is no longer current, so a late completion of an old
        // sign-in cannot mark the user authenticated.
        if (@event.Session == null || !ReferenceEquals(hasUserSession.UserSession, @event.Session))
        {
            return;
        }

        if (Authenticated)
        {
            // we are already authenticated.
            return;
        }
        Authenticated = true;

        // immediately notify
        RaiseStatusChanged(new NetworkStatusEventArgs(NetworkStatus, Authenticated, ServerCompatibilityStatus));
    }

    /// <summary>
    /// Handles <see cref="SessionInitiatedEvent"/>.
    /// </summary>
    /// <param name="event">The event.</param>
    [Subscribe(EventHandlerType.MainThread)]
    private void OnSessionInitiated(SessionInitiatedEvent @event)
    {
        if (@event.Session == null || !ReferenceEquals(hasUserSession.UserSession, @event.Session))
        {
            return;
        }

        if (Authenticated)
        {
            // we are already authenticated.
            return;
        }
        Authenticated = true;

        // immediately notify
        RaiseStatusChanged(new NetworkStatusEventArgs(NetworkStatus, Authenticated, ServerCompatibilityStatus));
    }

    /// <summary>
    /// Handles <see cref="SessionTerminatedEvent"/>.
    /// </summary>
    /// <param name="event">The event.</param>
    [Subscribe(EventHandlerType.MainThread)]
    private void OnSessionTerminated(SessionTerminatedEvent @event)
    {
        // A terminated event while a session exists means a new session already replaced it, so
        // authentication stays.
        if (hasUserSession.UserSession != null)
        {
            // we received a new session
            return;
        }

        if (!Authenticated)
        {
            // we are already not authenticated.
            return;
        }
        Authenticated = false;

        // immediately notify
        RaiseStatusChanged(new NetworkStatusEventArgs(NetworkStatus, Authenticated, ServerCompatibilityStatus));
    }

    /// <summary>
    /// Handles <see cref="ServerCompatibilityEvent"/>.
    /// </summary>
    /// <param name="event">The event.</param>
    [Subscribe(EventHandlerType.MainThread)]
    private void OnServerCompatibilityEvent(ServerCompatibilityEvent @event)
    {
        var compatibilityStatus = @event.CompatibilityResult.Status;
        if (compatibilityStatus == ServerCompatibilityStatus)
        {
            // no change
            return;
        }

        ServerCompatibilityStatus = compatibilityStatus;

        // immediately notify
        RaiseStatusChanged(new NetworkStatusEventArgs(NetworkStatus, Authenticated, ServerCompatibilityStatus));
    }

    /// <summary>
    /// Raises <see cref="StatusChanged"/>.
    /// </summary>
    /// <param name="args">The event arguments.</param>
    private void RaiseStatusChanged(NetworkStatusEventArgs args)
    {
        Logger.LogInformation("Status: {NetworkStatus}, Authenticated: {Authenticated}, ServerCompatibility: {ServerCompatibilityStatus}", args.NetworkStatus, args.Authenticated, args.ServerCompatibilityStatus);
        StatusChanged?.Invoke(this, args);
    }

    /// <summary>
    /// Gets the human-facing status while preserving short-lived physical observations.
    /// </summary>
    /// <returns>The network status.</returns>
    private NetworkStatus GetEffectiveNetworkStatus()
    {
        var observedPhysicalStatus = networkStatusProvider.Status;
        var currentTime = DateTime.Now;
        // A recent unavailable observation wins for 10 seconds even if the provider says
        // available.
        if (currentTime.Subtract(lastObservedUnavailable) <= ObservedUnavailabilityTtl)
        {
            return NetworkStatus.Unavailable;
        }

        if (observedPhysicalStatus == NetworkStatus.Available)
        {
            return NetworkStatus.Available;
        }

        // For 30 seconds after an availability event, Unavailable or Unknown from the provider is
        // overridden to Available.
        return currentTime.Subtract(lastObservedAvailable) <= ObservedAvailabilityTtl
            ? NetworkStatus.Available
            : observedPhysicalStatus;
    }

    /// <summary>
    /// Handles <see cref="EnterForegroundEvent"/> and requests a physical provider refresh.
    /// </summary>
    /// <param name="event">The event.</param>
    [Subscribe(EventHandlerType.MainThread)]
    private void OnEnterForeground(EnterForegroundEvent @event)
    {
        // Refresh may already raise StatusChanged through the provider; this only logs the before
        // and after.
        var nsBefore = networkStatusProvider.Status;
        networkStatusProvider.Refresh();
        var nsAfter = networkStatusProvider.Status;
        if (nsBefore != nsAfter)
        {
            Logger.LogInformation("Connectivity refreshed: {Before} -> {After}", nsBefore, nsAfter);
        }
    }

    /// <summary>
    /// Records a network availability observation.
    /// </summary>
    /// <param name="event">The event.</param>
    [Subscribe(EventHandlerType.MainThread)]
    private void OnNetworkAvailable(NetworkAvailableEvent @event)
    {
        lastObservedAvailable = DateTime.Now;
        // An availability observation cancels any pending unavailable window, so Available can
        // apply at once.
        lastObservedUnavailable = DateTime.MinValue;

        var status = GetEffectiveNetworkStatus();
        if (lastStatus == status)
        {
            return;
        }
        lastStatus = status;

        Logger.LogInformation("Network availability observed (event).");
        RaiseStatusChanged(new NetworkStatusEventArgs(status, Authenticated, ServerCompatibilityStatus));
    }

    /// <summary>
    /// Records a network unavailability observation.
    /// </summary>
    /// <param name="event">The event.</param>
    [Subscribe(EventHandlerType.MainThread)]
    private void OnNetworkUnavailable(NetworkUnavailableEvent @event)
    {
        // The availability window is not cleared, but the unavailable check runs first and takes
        // precedence.
        lastObservedUnavailable = DateTime.Now;
        var status = GetEffectiveNetworkStatus();
        if (lastStatus == status)
        {
            return;
        }
        lastStatus = status;

        Logger.LogInformation("Network unavailability observed (event).");
        RaiseStatusChanged(new NetworkStatusEventArgs(status, Authenticated, ServerCompatibilityStatus));
    }
}
