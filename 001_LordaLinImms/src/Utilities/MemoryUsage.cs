namespace LordaLin.Imms.Utilities;

/// <summary>
/// The machine's physical memory at one moment, in bytes, with the managed heap of this process.
/// <see cref="Undefined"/> (all zero) stands for "unknown", so callers test TotalMemory for 0.
/// </summary>
public readonly struct MemoryUsage
{
    public static readonly MemoryUsage Undefined = default;

    public MemoryUsage(long totalMemory, long freeMemory)
    {
        TotalMemory = totalMemory;
        FreeMemory = freeMemory;
        ManagedMemory = GC.GetTotalMemory(false);
    }

    public long TotalMemory { get; }

    public long FreeMemory { get; }

    public long UsedMemory => TotalMemory - FreeMemory;

    public long ManagedMemory { get; }
}
