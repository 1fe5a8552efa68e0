/*
 * Due-date classes: normal, closed past due, and past due.
 */
namespace LordaLin.Imms.Utilities
{
    public enum DueDateType
    {
        Normal,
        ClosedPastDue,
        PastDue
    }
}
