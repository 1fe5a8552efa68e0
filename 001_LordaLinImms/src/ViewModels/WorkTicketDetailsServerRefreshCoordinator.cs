using LordaLin.Imms.Actions;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Owns Work Ticket details refresh lifecycle and exclusivity state.
/// </summary>
internal sealed class WorkTicketDetailsServerRefreshCoordinator : DetailsServerRefreshLifecycleCoordinator {
    /// <summary>
    /// Adds nothing to the base; work ticket refreshes share the base gate, generation and retry
    /// rules.
    /// </summary>
    public WorkTicketDetailsServerRefreshCoordinator(INetworkActionMonitor networkActionMonitor, System.Action<int> retryAfterAuthentication) : base(networkActionMonitor, retryAfterAuthentication) { }
}
