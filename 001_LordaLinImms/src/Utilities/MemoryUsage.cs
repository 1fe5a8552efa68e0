namespace LordaLin.Imms.Utilities;

/// <summary>
/// A snapshot of the machine's physical memory (bytes) and of the managed heap at the time it
/// was taken. <see cref="Undefined"/> (all zero) stands for "unknown".
/// </summary>
public readonly struct MemoryUsage(long totalMemory, long freeMemory)
{
    public static MemoryUsage Undefined => default;

    public long TotalMemory { get; } = totalMemory;
    public long FreeMemory { get; } = freeMemory;
    public long UsedMemory => TotalMemory - FreeMemory;
    public long ManagedMemory { get; } = GC.GetTotalMemory(false);
}
