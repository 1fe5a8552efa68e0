namespace LordaLin.Imms.Utilities;

public static class LotoMyCaseOwnershipModeExtensions
{
    /// <summary>Whether a supervisor's own cases include those they created or watched, not only assigned ones.</summary>
    public static bool IncludesCreatedOrWatchedCases(this LotoMyCaseOwnershipMode mode) =>
        mode == LotoMyCaseOwnershipMode.CreatedAssignedOrWatched;
}
