/*
 * Describes a sweep through one drawing for one work package, listing per-device targets, each
 * with a primary task, open and in-progress task counts and a latest activity date.
 */
namespace LordaLin.Imms.Models;

public sealed class WorkPackageSweepPlan
{
    public long WorkPackageId { get; init; }
    public long DrawingId { get; init; }
    public IReadOnlyList<WorkPackageSweepTarget> Targets { get; init; } = [];
}

public sealed class WorkPackageSweepTarget
{
    public long DeviceId { get; init; }
    public long? DeviceSyncId { get; init; }
    public string? DeviceName { get; init; }
    public long PrimaryTaskId { get; init; }
    public int OpenTaskCount { get; init; }
    public int InProgressTaskCount { get; init; }
    public DateTime LatestActivityDate { get; init; }
}
