namespace LordaLin.Imms.ViewModels;

/// <summary>The answer to the prompt shown when a case is saved with no assignee.</summary>
public enum UnassignedCaseOptions
{
    ContinueUnassigned,
    AssignMe,
    AssignOthers,
}
