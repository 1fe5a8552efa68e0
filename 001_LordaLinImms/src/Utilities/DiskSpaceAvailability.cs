namespace LordaLin.Imms.Utilities;

/// <param name="AvailableBytes">
/// Available free space in bytes. Null means this platform could not prove availability.
/// </param>
/// <param name="UnknownReason">Why the available space is unknown, if it is.</param>
public readonly record struct DiskSpaceAvailability(long? AvailableBytes, string? UnknownReason)
{
    /// <summary>
    /// A known value of zero still counts as known.
    /// </summary>
    public bool IsKnown => AvailableBytes is not null;

    public static DiskSpaceAvailability Unknown { get; } = new(
        AvailableBytes: null,
        UnknownReason: "Disk availability is unknown.");

    public static DiskSpaceAvailability Known(long availableBytes)
    {
        // Negative sizes are rejected. Null is kept to mean unknown.
        ArgumentOutOfRangeException.ThrowIfNegative(availableBytes);

        return new DiskSpaceAvailability(
            AvailableBytes: availableBytes,
            UnknownReason: null);
    }

    /// <summary>
    /// A blank reason is replaced by the default text, so an unknown value always carries a reason.
    /// </summary>
    public static DiskSpaceAvailability UnknownBecause(string reason)
    {
        return new DiskSpaceAvailability(
            AvailableBytes: null,
            UnknownReason: string.IsNullOrWhiteSpace(reason)
                ? Unknown.UnknownReason
                : reason);
    }
}
