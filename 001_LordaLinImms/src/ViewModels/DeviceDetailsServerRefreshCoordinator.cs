/*
 * Adds a separate child-refresh lifecycle to the shared details coordinator; resetting or
 * disposing this object applies to both, the base first.
 */
using LordaLin.Imms.Actions;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Owns Device details refresh lifecycle and the independent child-refresh lifecycle.
/// </summary>
internal sealed class DeviceDetailsServerRefreshCoordinator : DetailsServerRefreshLifecycleCoordinator {
    private readonly DeviceDetailsChildRefreshLifecycleCoordinator childRefreshLifecycle = new();

    public DeviceDetailsServerRefreshCoordinator(INetworkActionMonitor networkActionMonitor, System.Action<int> retryAfterAuthentication) : base(networkActionMonitor, retryAfterAuthentication) { }

    /// <summary>
    /// Delegates to the child lifecycle, independent of the base semaphore and generation checks.
    /// </summary>
    public System.Threading.Tasks.Task RunChildRefreshAsync(System.Threading.CancellationToken disposeToken, System.Func<System.Threading.CancellationToken, System.Threading.Tasks.Task> refresh)
        => childRefreshLifecycle.RunAsync(disposeToken, refresh);

    public override void Reset() {
        base.Reset();
        childRefreshLifecycle.Reset();
    }

    public override void Dispose() {
        base.Dispose();
        childRefreshLifecycle.Dispose();
    }
}
