namespace LordaLin.Imms.Actions;

/// <summary>
/// Possible modified model objects that do not matter to most (local) service after success but might need be
/// emphazised when the action is awaited by the user.
/// </summary>
public enum UpdateActionObject
{
    /// <summary>
    /// Each member has an explicit number, so adding or reordering members does not change existing
    /// values.
    /// </summary>
    Device = 0,
    DeviceTask = 1,
    PmTask = 2,
    Case = 3,
    Asset = 4,
    WorkTicket = 5,
    Location = 6,
    CaseFormTask = 7,
    WorkTicketFormTask = 8,
    Activity = 9,
    MaterialUsage = 10,
    MiscellaneousUsage = 11,
    Drawing = 12,
    Comment = 13,
}
