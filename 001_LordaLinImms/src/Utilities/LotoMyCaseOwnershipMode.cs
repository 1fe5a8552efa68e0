namespace LordaLin.Imms.Utilities;

/// <summary>
/// Determines how a supervisor's LOTO My Cases roster resolves which cases the supervisor owns.
/// </summary>
public enum LotoMyCaseOwnershipMode
{
    /// <summary>
    /// Admin / legacy behavior: the supervisor owns only the cases they are directly
    /// assigned (Case.AssignedUserId == supervisorId).
    /// </summary>
    AssignedOnly = 0,

    /// <summary>
    /// LOTO supervisor behavior: the supervisor owns cases they created (CreatedUserId),
    /// cases they are assigned to (AssignedUserId), and cases they have watched to
    /// completion (owns_case user_case row).
    /// </summary>
    CreatedAssignedOrWatched = 1
}
