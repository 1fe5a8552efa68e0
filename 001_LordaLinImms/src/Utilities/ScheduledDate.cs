/*
 * Lists scheduled date choices in order: Today, PastDue and All.
 */
namespace LordaLin.Imms.Utilities
{
    public enum ScheduledDate
    {
        Today,
        PastDue,
        All
    }
}
