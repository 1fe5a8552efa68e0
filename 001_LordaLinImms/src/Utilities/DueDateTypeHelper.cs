/*
 * Classifies an item's due-date state, checking cancellation first, then closure, then open items.
 */
using System;
namespace LordaLin.Imms.Utilities
{
    public static class DueDateTypeHelper
    {
        public static DueDateType Calculate(bool isCancelled, bool isClosed, DateTime? closed, DateTime? dueDate)
        {
            if (isCancelled) return DueDateType.Normal;

            if (isClosed)
                return closed is not null && dueDate is not null && closed > dueDate
                    ? DueDateType.ClosedPastDue
                    : DueDateType.Normal;

            // Open items compare calendar dates only, so an item due earlier today is not past
            // due.
            return dueDate is not null && dueDate.Value.Date < DateTime.Today
                ? DueDateType.PastDue
                : DueDateType.Normal;
        }
    }
}
