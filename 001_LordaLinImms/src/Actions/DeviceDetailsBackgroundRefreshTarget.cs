namespace LordaLin.Imms.Actions;

/// <summary>
/// Device Details background refresh target flags used for deduplicating
/// and prioritizing happy path server refreshes.
/// </summary>
public enum DeviceDetailsBackgroundRefreshTarget
{
    /// <summary>
    /// Each target is refreshed independently, so requests for the same target can be merged into
    /// one.
    /// </summary>
    Components = 0,
    Connections = 1,
}
