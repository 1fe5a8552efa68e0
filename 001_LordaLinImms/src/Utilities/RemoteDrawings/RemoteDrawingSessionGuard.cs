/*
 * Decides whether a remote drawing download may start. Both checks must pass: an active user
 * session, then an authenticated network status. Both dependencies are required, and a null one
 * throws at construction.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities.RemoteDrawings;

public sealed class RemoteDrawingSessionGuard : IRemoteDrawingSessionGuard
{
	private static readonly ILogger Logger = Logging.GetLogger<RemoteDrawingSessionGuard>();

	private readonly IHasUserSession hasUserSession;

	private readonly INetworkStatusMonitor networkStatusMonitor;

	public RemoteDrawingSessionGuard(
		IHasUserSession hasUserSession,
		INetworkStatusMonitor networkStatusMonitor)
	{
		this.hasUserSession =
			hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
		this.networkStatusMonitor = networkStatusMonitor
			?? throw new ArgumentNullException(nameof(networkStatusMonitor));
	}

	public bool CanStartRemoteDrawingDownload()
	{
		// The logger is handed to the session check; this method logs nothing of its own when the
		// session is missing.
		if (!this.hasUserSession.HasActiveUserSession(RemoteDrawingSessionGuard.Logger))
		{
			return false;
		}

		// Only reached with an active session. An unauthenticated status is the only case this
		// method logs, at debug level.
		if (this.networkStatusMonitor.Authenticated)
		{
			return true;
		}

		RemoteDrawingSessionGuard.Logger.LogDebug(
			"Remote drawing download skipped because the ZenviVan session is not authenticated.");

		return false;
	}
}
