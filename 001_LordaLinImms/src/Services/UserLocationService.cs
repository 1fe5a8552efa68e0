/*
 * Keeps a recent device location and reports it to the server while the app is in the foreground
 * and location pull is enabled. A timer fires at once and then every five minutes. Each tick
 * checks the session and the profile permission, reads the sensor on the main thread, caches the
 * reading, and uploads it when the server connection is ready and the user is authenticated. The
 * foreground lifetime is a cancellation source linked to the service's stop token: it is replaced
 * on entering the foreground and cancelled on going to background or stopping. GetLocation serves
 * callers from that cache or from a fresh read. Authentication and session-initiated events start
 * an immediate refresh.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Services;

using Location = Microsoft.Maui.Devices.Sensors.Location;
using DeviceType = Microsoft.Maui.Devices.DeviceType;

public class UserLocationService: BackgroundService, IUserLocationService, ISessionScopedService
{
	private const bool IsUsingServerActionQueue = false;
	/// <summary>
	/// Default freshness window used by GetLocation when the caller passes a zero valid period.
	/// </summary>
	private static readonly TimeSpan UpdateLocationValidPeriod = TimeSpan.FromMinutes(1);
	/// <summary>
	/// Default timeout for each sensor read in GetLocation when the caller passes zero.
	/// </summary>
	private static readonly TimeSpan UpdateLocationTimeout = TimeSpan.FromSeconds(3);
	/// <summary>
	/// Interval between timer-driven refreshes; the first tick fires immediately when the timer is
	/// created.
	/// </summary>
	private static readonly TimeSpan GeoLocationResolutionTriggerPeriod = TimeSpan.FromMinutes(5);
	/// <summary>
	/// Timeout for each timer-driven read, longer than the on-demand default.
	/// </summary>
	private static readonly TimeSpan GeoLocationResolutionTimeout = TimeSpan.FromSeconds(10);
	private bool enabled;
	private bool isInBackground;
	private readonly IUserLocationActionManager userLocationActionManager;
	private readonly INetworkStatusMonitor networkStatusMonitor;
	private readonly IDataActionExecutor dataActionExecutor;
	private readonly IImmsClientFactory clientFactory;
	private readonly IHasUserSession hasUserSession;
	private readonly IMainThread mainThread;
	private readonly IGeolocation geolocation;
	private readonly IEventBus eventBus;
	private readonly IDeviceInfo deviceInfo;
	private readonly INetworkActionMonitor networkActionMonitor;
	private readonly INetworkActionExecutor networkActionExecutor;
	private readonly IBackgroundMonitor? backgroundMonitor;
	private readonly TimeProvider timeProvider;
	/// <summary>
	/// Taken around changes to enabled, isInBackground, foregroundCts and timer, so the timer is
	/// created or disposed in step with the foreground state.
	/// </summary>
	private readonly Lock foregroundLock = new Lock();
	/// <summary>
	/// Allows one refresh at a time; a refresh that finds it held skips its turn rather than
	/// waiting.
	/// </summary>
	private readonly SemaphoreSlim semaphore = new(1, 1);
	private Timer? timer;
	private CancellationTokenSource? foregroundCts;
	private IDisposable? eventBusSubscription;
	/// <summary>
	/// Set from the network monitor on start and by authentication events; cleared on a 401 reply,
	/// which stops uploads until the next authentication.
	/// </summary>
	private bool userAuthenticated;
	/// <summary>
	/// Most recent accepted reading, written by timer refreshes and GetLocation and used by
	/// GetLocation as a cache.
	/// </summary>
	private Location? lastLocation;

	public UserLocationService(IUserLocationActionManager userLocationActionManager, INetworkStatusMonitor networkStatusMonitor, IDataActionExecutor dataActionExecutor, IImmsClientFactory clientFactory, IHasUserSession hasUserSession, IMainThread mainThread, IGeolocation geolocation, IDeviceInfo deviceInfo, INetworkActionMonitor networkActionMonitor, INetworkActionExecutor networkActionExecutor, IEventBus eventBus, IBackgroundMonitor? backgroundMonitor = null, TimeProvider? timeProvider = null)
	{
		this.userLocationActionManager = userLocationActionManager ?? throw new ArgumentNullException(nameof(userLocationActionManager));
		this.networkStatusMonitor = networkStatusMonitor ?? throw new ArgumentNullException(nameof(networkStatusMonitor));
		this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
		this.clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
		this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
		this.mainThread = mainThread ?? throw new ArgumentNullException(nameof(mainThread));
		this.geolocation = geolocation ?? throw new ArgumentNullException(nameof(geolocation));
		this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
		this.deviceInfo = deviceInfo ?? throw new ArgumentNullException(nameof(deviceInfo));
		this.networkActionMonitor = networkActionMonitor ?? throw new ArgumentNullException(nameof(networkActionMonitor));
		this.networkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
		this.backgroundMonitor = backgroundMonitor;
		this.timeProvider = timeProvider ?? TimeProvider.System;
	}

	/// <summary>
	/// Captures the current authentication state and subscribes to events, then enters whichever
	/// state the background monitor reports; with no monitor the service starts in the foreground.
	/// </summary>
	protected override Task DoStart(CancellationToken ct)
	{
		userAuthenticated = networkStatusMonitor.Authenticated;
		networkActionMonitor.AddEventHandler(UserAuthenticated);
		eventBusSubscription = eventBus.Subscribe(this);
		if (backgroundMonitor?.IsInBackground() ?? false)
			StopForegroundLifetime();
		else
			StartForegroundLifetime();
		return Task.CompletedTask;
	}

	/// <summary>
	/// Cancels the foreground lifetime first, so in-flight reads and refreshes see their token
	/// cancelled before the handlers are detached.
	/// </summary>
	protected override Task DoStop(CancellationToken ct)
	{
		StopForegroundLifetime();
		networkActionMonitor.RemoveEventHandler(UserAuthenticated);
		eventBusSubscription?.Dispose();
		eventBusSubscription = null;
		return Task.CompletedTask;
	}

	/// <summary>
	/// Returns null when the service is not running or pull is disabled. Example with defaults: a
	/// cached reading stamped 40 seconds ago is returned at once; one 90 seconds old triggers up to
	/// two fresh reads, and if both are null or older than a minute the cache is cleared and null
	/// is returned.
	/// </summary>
	public async Task<Location?> GetLocation(TimeSpan validPeriod = default, TimeSpan timeout = default, CancellationToken ct = default)
	{
		if (State != ServiceState.Running || !enabled)
			return null;

		if (validPeriod == TimeSpan.Zero)
			validPeriod = UpdateLocationValidPeriod;
		if (timeout == TimeSpan.Zero)
			timeout = UpdateLocationTimeout;

		Stopwatch totalWatch = Stopwatch.StartNew();

		if (lastLocation != null && lastLocation.Timestamp >= timeProvider.GetUtcNow() - validPeriod)
		{
			Logger.LogInformation("Device geolocation pull completed. Elapsed: {Elapsed}", totalWatch.Elapsed);
			return lastLocation;
		}

		// In the background or when disabled, the sensor is not read.
		if (!TryGetForegroundToken(out var foregroundToken))
			return null;

		// The linked token ties the read to both the caller's token and the foreground lifetime,
		// so going to background aborts it.
		using var operationCts = CancellationTokenSource.CreateLinkedTokenSource(ct, foregroundToken);
		var operationToken = operationCts.Token;
		try
		{
			lastLocation = await GetLocationAsync(timeout, operationToken);
			if (lastLocation == null ||
				lastLocation.Timestamp < timeProvider.GetUtcNow() - validPeriod)
			{
				lastLocation = await GetLocationAsync(timeout, operationToken);
				if (lastLocation == null ||
					lastLocation.Timestamp < timeProvider.GetUtcNow() - validPeriod)
				{
					lastLocation = null;
					Logger.LogInformation("Device geolocation pull completed. Elapsed: {Elapsed}", totalWatch.Elapsed);
					return null;
				}
			}
		}
		catch (OperationCanceledException) when (foregroundToken.IsCancellationRequested && !ct.IsCancellationRequested)
		{
			return null;
		}

		Logger.LogInformation("Device geolocation pull completed. Elapsed: {Elapsed}", totalWatch.Elapsed);
		return lastLocation;
	}

	/// <summary>
	/// Only an actual change of value starts or stops the timer.
	/// </summary>
	public void EnableLocationPull(bool isEnabled)
	{
		using (foregroundLock.EnterScope())
		{
			if (enabled == isEnabled)
				return;

			enabled = isEnabled;
			UpdateTimerState();
		}
	}

	/// <summary>
	/// Called with foregroundLock held. The timer's state is the foreground token current at
	/// creation, so every tick runs under that lifetime; an existing timer is left unchanged.
	/// </summary>
	private void UpdateTimerState()
	{
		if (TryGetForegroundToken(out var token))
		{
			if (timer == null)
				timer = new Timer(TimerCallback, token, TimeSpan.Zero, GeoLocationResolutionTriggerPeriod);
		}
		else
		{
			StopAndDisposeTimerIfNeeded();
		}
	}

	private void StopAndDisposeTimerIfNeeded()
	{
		if (timer == null)
			return;

		// Stops further ticks before disposal; a tick already in progress is not waited for.
		timer.Change(Timeout.Infinite, Timeout.Infinite);
		timer.Dispose();
		timer = null;
	}

	/// <summary>
	/// Runs the refresh detached, with failures routed to OnUnhandledException.
	/// </summary>
	private void TimerCallback(object? state)
		=> RefreshUserLocationAsync((CancellationToken)state!).RunAndForget(OnUnhandledException);

	/// <summary>
	/// Cheap checks run first, then the permission query, then the semaphore; enablement is checked
	/// again after the semaphore is taken because the query awaited in between.
	/// </summary>
	private async Task RefreshUserLocationAsync(CancellationToken ct)
	{
		try
		{
			if (!IsForegroundLocationPullEnabled())
				return;

			if (!await UserHasPermissionsToUpdateProfile(ct))
				return;

			if (IsStopping)
				return;

			// A zero wait means an overlapping tick or authentication-triggered refresh returns at
			// once instead of queueing.
			if (!await semaphore.WaitAsync(0, ct))
				return;

			try
			{
				if (!IsForegroundLocationPullEnabled())
					return;

				Location? location = await GetLocationAsync(GeoLocationResolutionTimeout, ct);
				if (location == null)
				{
					Logger.LogWarning("Geolocation resolution returned null value");
					return;
				}
				// Mock-provider or virtual-device readings are dropped without being cached or
				// uploaded.
				if (location.IsFromMockProvider || deviceInfo.DeviceType == DeviceType.Virtual)
					return;
				Logger.LogDebug("Latitude: {Latitude}, Longitude: {Longitude}, Altitude: {Altitude}",
							location.Latitude, location.Longitude, location.Altitude);
				// Cached before the server-readiness check, so GetLocation can reuse it while
				// offline.
				lastLocation = location;
				if (!networkStatusMonitor.IsServerConnectionReady())
					return;

				await UpdateGeoLocationAsync(location, ct);
			}
			finally
			{
				semaphore.Release();
			}
		}
		catch (OperationCanceledException) when (ct.IsCancellationRequested) { }
		catch (Exception ex)
		{
			Logger.LogError(ex, "Geolocation feature exception: {Message}", ex.Message);
		}
	}

	private async Task<Location?> GetLocationAsync(TimeSpan timeout, CancellationToken ct)
	{
		// Requests the best accuracy within the given timeout and marshals the call onto the main
		// thread.
		var request = new GeolocationRequest(GeolocationAccuracy.Best, timeout);
		return await mainThread.InvokeOnMainThreadAsync(() => geolocation.GetLocationAsync(request, ct));
	}

	/// <summary>
	/// Sends an authentication test request first; its failures are not caught here and propagate
	/// to the caller. Coordinates are narrowed from double to float and stamped with local time.
	/// </summary>
	private async Task UpdateGeoLocationAsync(Location location, CancellationToken ct)
	{
		await DoCheckNetworkConnectionAsync(ct);
		if (!userAuthenticated)
		{
			Logger.LogDebug("User not authenticated");
			return;
		}

		// A factory returning no client raises an exception, which the refresh's catch logs.
		ImmsClient client = clientFactory.NewImmsClient(hasUserSession.UserSession.Uri)
			?? throw new InvalidOperationException(nameof(IImmsClientFactory.NewImmsClient));
		User_MDTO user = new()
		{
			Id = hasUserSession.UserSession.UserId,
			CurrentGeolocation = new()
			{
				Geolocation = new()
				{
					Latitude = Convert.ToSingle(location.Latitude),
					Longitude = Convert.ToSingle(location.Longitude)
				},
				Reported = timeProvider.GetLocalNow().LocalDateTime,
			}
		};
		UserCurrentGeolocationUpdate update = new()
		{
			ActionId = Guid.NewGuid().ToString(),
			SkipDependencies = true,
			Entity = user,
		};
		try
		{
			await client.User.UpdateGeolocation(update, ct);
		}
		catch (Exception e)
		{
			Logger.LogError(e, "Geolocation feature exception: {Message}", e.Message);
			// Only a 401 reply clears the authenticated flag; any other failure is just logged.
			if (e is HttpStatusCodeException { StatusCode: HttpStatusCode.Unauthorized })
				userAuthenticated = false;
		}
	}

	/// <summary>
	/// False without an active user session or when the user cannot be loaded.
	/// </summary>
	private async Task<bool> UserHasPermissionsToUpdateProfile(CancellationToken ct)
	{
		if (!hasUserSession.HasActiveUserSession(Logger))
			return false;

		var user = await dataActionExecutor.Run((dc, ct) => dc.GetUserAsync(hasUserSession, ct), ct);
		return user?.CanUpdateProfile() ?? false;
	}

	/// <summary>
	/// Marks the user authenticated even in the background, but starts an immediate refresh only in
	/// the foreground. The token is read under the lock and the refresh is started after releasing
	/// it.
	/// </summary>
	void UserAuthenticated(object? sender, EventArgs e)
	{
		userAuthenticated = true;
		CancellationToken foregroundToken;
		using (foregroundLock.EnterScope())
		{
			if (isInBackground || foregroundCts is null)
				return;

			foregroundToken = foregroundCts.Token;
		}

		RefreshUserLocationAsync(foregroundToken).RunAndForget(OnUnhandledException);
	}

	private Task DoCheckNetworkConnectionAsync(CancellationToken ct)
	{
		return networkActionExecutor.Run(
			(client, ct) => client.Authentication.Test(ct), NetworkActionType.NonInteractive, ct);
	}

	[Subscribe]
	private void OnSessionInitiated(SessionInitiatedEvent @event)
	{
		if (hasUserSession.UserSession != @event.Session)
			return;

		UserAuthenticated(this, EventArgs.Empty);
	}

	[Subscribe]
	private void OnEnterBackground(EnterBackgroundEvent @event)
	{
		Logger.LogInformation("App entered background - pausing location timer");

		StopForegroundLifetime();
	}

	[Subscribe]
	private void OnEnterForeground(EnterForegroundEvent @event)
	{
		Logger.LogInformation("App entered foreground - resuming location timer");
		StartForegroundLifetime();
	}

	private bool IsForegroundLocationPullEnabled()
		=> TryGetForegroundToken(out _);

	/// <summary>
	/// On failure the out token is already cancelled.
	/// </summary>
	private bool TryGetForegroundToken(out CancellationToken token)
	{
		using (foregroundLock.EnterScope())
		{
			if (!enabled || isInBackground || foregroundCts is null || foregroundCts.IsCancellationRequested)
			{
				token = new CancellationToken(canceled: true);
				return false;
			}

			token = foregroundCts.Token;
			return true;
		}
	}

	/// <summary>
	/// Does nothing when already in the foreground with a live source. Otherwise it replaces the
	/// source with one linked to StopToken, so stopping the service also cancels it, and restarts
	/// the timer if pull is enabled.
	/// </summary>
	private void StartForegroundLifetime()
	{
		using (foregroundLock.EnterScope())
		{
			if (!isInBackground && foregroundCts is { IsCancellationRequested: false })
				return;

			isInBackground = false;
			foregroundCts?.Dispose();
			foregroundCts = CancellationTokenSource.CreateLinkedTokenSource(StopToken);
			UpdateTimerState();
		}
	}

	/// <summary>
	/// The old source is cancelled and disposed outside the lock, so callbacks registered on its
	/// token run without foregroundLock held.
	/// </summary>
	private void StopForegroundLifetime()
	{
		CancellationTokenSource? ctsToStop;
		using (foregroundLock.EnterScope())
		{
			isInBackground = true;
			StopAndDisposeTimerIfNeeded();
			ctsToStop = foregroundCts;
			foregroundCts = null;
		}

		if (ctsToStop is null)
			return;

		ctsToStop.Cancel();
		ctsToStop.Dispose();
	}
}
