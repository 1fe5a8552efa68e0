
/*
 * Holds the enums for the Bte task details presentation: push modes, last torque statuses, preset
 * presence states, request types and presentation states. Several of them begin with None, which
 * is their zero default.
 */
namespace LordaLin.Imms.Models;

public enum BtePushButtonMode
{
    Push,
    Rewrite,
    SetActive
}

public enum BteLastTorqueStatus
{
    None,
    Accepted,
    AcceptedWithReview,
    ReworkRequiredUnder,
    ReworkRequiredOver,
    Void
}

public enum BtePresetPresenceState
{
    None,
    Checking,
    OnWrenchActive,
    OnWrench,
    NotOnWrench,
    Error
}

public enum BteTaskDetailsPresentationRequestType
{
    Connect,
    Push
}

public enum BteTaskDetailsPresentationState
{
    None,
    Unavailable,
    Disconnected,
    Connected,
    Completed
}
