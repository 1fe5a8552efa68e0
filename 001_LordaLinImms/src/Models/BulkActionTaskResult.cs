namespace LordaLin.Imms.Models;

/// <summary>
/// Outcome chosen for every task in a bulk action.
/// </summary>
public enum BulkActionTaskResult
{
    Complete,
    Save,
    SaveOpenForm,
    // Results that leave the task in progress instead of completing it.
    Cancelled,
    TechnicianNotAuthorized,
}
