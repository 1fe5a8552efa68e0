using LordaLin.Imms.Actions;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Owns Case details refresh lifecycle and exclusivity state.
/// </summary>
internal sealed class CaseDetailsServerRefreshCoordinator : DetailsServerRefreshLifecycleCoordinator {
    /// <summary>
    /// Adds nothing to the base; all refresh lifecycle state lives in
    /// DetailsServerRefreshLifecycleCoordinator.
    /// </summary>
    public CaseDetailsServerRefreshCoordinator(INetworkActionMonitor networkActionMonitor, System.Action<int> retryAfterAuthentication) : base(networkActionMonitor, retryAfterAuthentication) { }
}
