/*
 * Holds task and unit progress as counts and derives a completion percentage clamped to 0–100,
 * which is 0 when the total is zero or negative.
 */
using System;

namespace LordaLin.Imms.Models;

public sealed record TaskProgressRecord
{
    public int TotalTaskCount { get; init; }

    public int CompletedTasksCount { get; init; }

    public double CompletedPercentage
    {
        get
        {
            if (TotalTaskCount <= 0)
            {
                return 0;
            }

            // The double cast avoids integer division: 3 of 4 tasks gives 75.0 rather than 0.
            var percentage = (double)CompletedTasksCount / TotalTaskCount * 100.0;
            return Math.Clamp(percentage, 0.0, 100.0);
        }
    }
}

public sealed record UnitsProgressRecord
{
    public double TotalUnits { get; init; }

    public double CompletedUnits { get; init; }

    public double CompletedPercentage
    {
        get
        {
            if (TotalUnits <= 0.0)
            {
                return 0.0;
            }

            var percentage = CompletedUnits / TotalUnits * 100.0;
            return Math.Clamp(percentage, 0.0, 100.0);
        }
    }
}
