namespace LordaLin.Imms.Actions.Network;

/// <summary>
/// Controls how details refresh behaves when opening a case or work ticket detail page.
/// </summary>
public enum DetailsRefreshMode
{
    /// <summary>
    /// Existing behavior: SignalR-based refresh based on user levels (≤2 enabled, >2 disabled).
    /// </summary>
    Automatic,
    /// <summary>
    /// Disable automatic refresh; manual refresh only when explicitly triggered.
    /// </summary>
    Manual,
}

/// <summary>
/// Identifies whether a details refresh belongs to a case or a work ticket.
/// Used to scope which events should be reflected in the current details view.
/// </summary>
public enum SrDetailsRefreshEntityType
{
    /// <summary>
    /// Used to decide which events are reflected in the details view that is currently open.
    /// </summary>
    Case,
    WorkTicket,
}
