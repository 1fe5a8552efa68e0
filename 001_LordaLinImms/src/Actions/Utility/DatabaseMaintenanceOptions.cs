namespace LordaLin.Imms.Actions.Utility;

/// <summary>
/// Configuration for database maintenance operations.
/// </summary>
public sealed class DatabaseMaintenanceOptions
{
    /// <summary>
    /// Default database size above which compaction uses full VACUUM when
    /// preconditions allow. Mobile: 1.5 GB.
    /// </summary>
    public long FullVacuumSizeThresholdBytes { get; init; } = 1_610_612_736L; // 1.5 GB

    /// <summary>Default free-memory threshold for low-memory devices: 1.5 GB.</summary>
    public long LowMemoryFreeBytesThreshold { get; init; } = 1_610_612_736L; // 1.5 GB

    /// <summary>
    /// Default free filesystem headroom multiplier for full VACUUM.
    /// 2x the database size in free space is required by default.
    /// </summary>
    public int FullVacuumDiskHeadroomMultiplier { get; init; } = 2;

    /// <summary>Default incremental vacuum batch size in pages: 2048.</summary>
    public int IncrementalVacuumBatchPageCount { get; init; } = 2048;

    /// <summary>
    /// Default target free page count for incremental compaction.
    /// </summary>
    public long IncrementalVacuumTargetFreePages { get; init; } = 2048L;

    /// <summary>
    /// Default inter-batch sleep between incremental compaction steps:
    /// 250 ms.
    /// </summary>
    public TimeSpan IncrementalVacuumDelay { get; init; } = TimeSpan.FromMilliseconds(250);

    /// <summary>
    /// Default options used when no specific configuration is supplied.
    /// </summary>
    public static DatabaseMaintenanceOptions Default { get; } = new();
}
