namespace LordaLin.Imms.ViewModels;

/// <summary>Which maintenance tasks a list shows by due date; the values are picker item ids.</summary>
public enum MaintenanceTaskDueFilter
{
    All,
    Today,
    PastDue,
}
