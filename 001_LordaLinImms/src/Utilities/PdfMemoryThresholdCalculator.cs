/*
 * Derives low and critical free-memory thresholds from total memory and wraps them in a struct
 * that compares a free-memory figure against each. With an unknown total, the 2,000,000,000
 * default gives low 600,000,000 and critical 300,000,000. For a total of 500,000,000, critical
 * 75,000,000 is raised to 209,715,200 and low 150,000,000 to 276,824,064.
 */
namespace LordaLin.Imms.Utilities;

public readonly struct PdfMemoryThresholds
{
    /// <summary>
    /// Requires critical above zero and low strictly above critical; Calculate always meets both by
    /// raising critical to its minimum and low above critical.
    /// </summary>
    public PdfMemoryThresholds(long lowMemoryBytes, long criticalMemoryBytes)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(criticalMemoryBytes);
        if (lowMemoryBytes <= criticalMemoryBytes)
        {
            throw new ArgumentOutOfRangeException(nameof(lowMemoryBytes), "Low memory threshold must exceed critical threshold.");
        }

        LowMemoryBytes = lowMemoryBytes;
        CriticalMemoryBytes = criticalMemoryBytes;
    }

    public long LowMemoryBytes { get; }
    public long CriticalMemoryBytes { get; }

    /// <summary>
    /// Both checks are strict, and since low exceeds critical, any critical figure is also low.
    /// </summary>
    public bool IsCritical(long freeMemoryBytes) => freeMemoryBytes < CriticalMemoryBytes;
    public bool IsLow(long freeMemoryBytes) => freeMemoryBytes < LowMemoryBytes;
}

public static class PdfMemoryThresholdCalculator
{
    private const double LowMemoryRatio = 0.30;
    private const double CriticalMemoryRatio = 0.15;
    private const long MinimumCriticalBytes = 200L * 1024 * 1024;
    private const long MinimumLowDeltaBytes = 64L * 1024 * 1024;
    private const long MaxLow = 600_000_000L;
    private const long MaxCritical = 300_000_000L;

    public static PdfMemoryThresholds Calculate(in MemoryUsage memoryUsage)
    {
        var totalMemory = memoryUsage.TotalMemory > 0 ? memoryUsage.TotalMemory : 2_000_000_000L;
        var proportionalLow = (long)(totalMemory * LowMemoryRatio);
        var proportionalCritical = (long)(totalMemory * CriticalMemoryRatio);

        var low = Math.Min(proportionalLow, MaxLow);
        var critical = Math.Min(proportionalCritical, MaxCritical);

        if (critical < MinimumCriticalBytes)
        {
            critical = MinimumCriticalBytes;
        }

        // After critical is raised to its 200 MiB floor, low can fall at or below it, as for
        // totals under about 700,000,000, so it is set 64 MiB above critical.
        if (low <= critical)
        {
            low = critical + MinimumLowDeltaBytes;
        }

        return new PdfMemoryThresholds(low, critical);
    }
}
