/*
 * Turns a MemoryUsage snapshot into four display labels (total, used, managed and free), each
 * scaled from bytes to whole megabytes.
 */
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

public sealed class DebugDiagnosticsModel
{
    public required MemoryUsage MemoryUsage { get; init; }

    public string[] AllMemoryLabels =>
    [
        TotalMemoryText,
        UsedMemoryText,
        ManagedMemoryText,
        FreeMemoryText
    ];

    private string TotalMemoryText => "Total: " + FormatMegabytes(MemoryUsage.TotalMemory);
    private string UsedMemoryText => "Used: " + FormatMegabytes(MemoryUsage.UsedMemory);
    private string ManagedMemoryText => "Managed: " + FormatMegabytes(MemoryUsage.ManagedMemory);
    private string FreeMemoryText => "Free: " + FormatMegabytes(MemoryUsage.FreeMemory);
    
    /// <summary>
    /// Integer division by 1024 twice truncates, so 5,767,168 bytes shows as 5 MB rather than 5.5;
    /// N0 adds group separators.
    /// </summary>
    private static string FormatMegabytes(long bytes) => $"{bytes / 1024 / 1024:N0} MB";
}
