using LordaLin.Imms.Services;

namespace LordaLin.Imms.Utilities.AppRouter;

/// <summary>
/// Session-scoped background service that routes app URIs.
/// </summary>
public interface IAppUriRouterService : ISessionScopedService, IBackgroundService
{
    /// <summary>
    /// Wait until the next existing app router handling attempt completes.
    /// If the app router registered after this lifecycle event occurred and had
    /// no initial login/startup route to execute, the uri has already
    /// emitted and does not qualify as initial routing.
    /// </summary>
    Task WaitForInitialRoutingAsync(CancellationToken ct);
}
