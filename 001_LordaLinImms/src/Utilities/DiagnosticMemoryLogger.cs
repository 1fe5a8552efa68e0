/*
 * Writes memory checkpoints to the log. A snapshot collects managed memory, raw pressure and the
 * pressure level, plus total, used and free memory when a memory usage provider is registered. One
 * structured information entry is logged, and then a throttled app-run activity is recorded for
 * the same operation and phase.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Diagnostics;

namespace LordaLin.Imms.Utilities;

public static class DiagnosticMemoryLogger
{
    private const long Megabyte = 1024L * 1024L;

    /// <summary>
    /// This extension block adds LogDiagnosticMemory as a member callable on any ILogger.
    /// </summary>
    extension(ILogger logger)
    {
        public void LogDiagnosticMemory(string operation, string phase)
        {
            var snapshot = CaptureSnapshot();

            logger.LogInformation(
                "{Operation} {Phase}: ManagedMemory={ManagedMemoryMb} MB, RawMemoryPressure={RawMemoryPressure:P2}, PressureLevel={PressureLevel}, TotalMemory={TotalMemoryMb} MB, UsedMemory={UsedMemoryMb} MB, FreeMemory={FreeMemoryMb} MB",
                operation,
                phase,
                snapshot.ManagedMemoryMb,
                snapshot.RawMemoryPressure,
                snapshot.PressureLevel,
                snapshot.TotalMemoryMb,
                snapshot.UsedMemoryMb,
                snapshot.FreeMemoryMb);
            RecordAppRunActivity(operation, phase);
        }
    }

    public static DiagnosticMemorySnapshot CaptureSnapshot()
    {
        var memoryUsage = GetMemoryUsage();

        // Byte counts are divided by Megabyte with integer division, so 1,572,864 bytes becomes 1.
        // A null usage leaves all three fields null.
        return new DiagnosticMemorySnapshot
        {
            ManagedMemoryMb = MemoryPressureMonitor.GetManagedMemoryMb(),
            RawMemoryPressure = MemoryPressureMonitor.GetRawMemoryPressure(),
            PressureLevel = MemoryPressureMonitor.GetPressureLevel(),
            TotalMemoryMb = memoryUsage?.TotalMemory / Megabyte,
            UsedMemoryMb = memoryUsage?.UsedMemory / Megabyte,
            FreeMemoryMb = memoryUsage?.FreeMemory / Megabyte
        };
    }

    /// <summary>
    /// Any exception while resolving the provider or reading usage is swallowed and gives null, so
    /// logging never fails on it.
    /// </summary>
    private static MemoryUsage? GetMemoryUsage()
    {
        try
        {
            return App.Services.GetService<IMemoryUsageProvider>()?.GetMemoryUsage();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// The activity is recorded under "MemoryCheckpoint" with the phase as its only detail and
    /// throttled persistence.
    /// </summary>
    private static void RecordAppRunActivity(string operation, string phase)
    {
        AppRunDiagnosticsRecorder.RecordActivity(
            "MemoryCheckpoint",
            operation,
            new Dictionary<string, string?>
            {
                ["Phase"] = phase
            },
            AppRunActivityPersistence.Throttled);
    }
}

/// <summary>
/// The three nullable fields stay null when device memory usage could not be read.
/// </summary>
public sealed class DiagnosticMemorySnapshot
{
    public long ManagedMemoryMb { get; set; }
    public double RawMemoryPressure { get; set; }
    public MemoryPressureLevel PressureLevel { get; set; }
    public long? TotalMemoryMb { get; set; }
    public long? UsedMemoryMb { get; set; }
    public long? FreeMemoryMb { get; set; }
}
