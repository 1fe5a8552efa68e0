namespace LordaLin.Imms.ViewModels;

/// <summary>How saving goes on after the unassigned-case prompt.</summary>
public enum UnassignedCaseResultAction
{
    ContinueSave,
    UnassignedContinueSave,
    AssignMeContinueSave,
    ShowAssignedUsers,
    Cancel,
}
