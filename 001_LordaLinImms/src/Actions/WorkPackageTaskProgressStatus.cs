namespace LordaLin.Imms.Actions;

/// <summary>
/// Explicit progress status for a work package task (Task-based milestone).
/// Always stored explicitly so aggregate "complete" checks stay simple filters.
/// </summary>
public enum WorkPackageTaskProgressStatus
{
    /// <summary>
    /// Completed has the highest number, so completion checks can compare against a single value.
    /// </summary>
    NotStarted = 0,
    InProgress = 1,
    Completed = 2,
}
