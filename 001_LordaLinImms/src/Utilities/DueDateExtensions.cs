/*
 * Maps each DueDate value to its localized resource text, throwing ArgumentOutOfRangeException for
 * any value outside the three handled cases.
 */
using System;

namespace LordaLin.Imms.Utilities;

public static class DueDateExtensions
{
    public static string DueDateToReadableString(this DueDate dueDate) =>
        dueDate switch
        {
            DueDate.Today => AppResources.Today,
            DueDate.PastDue => AppResources.PastDue,
            DueDate.All => AppResources.All,
            _ => throw new ArgumentOutOfRangeException(nameof(dueDate))
        };
}
