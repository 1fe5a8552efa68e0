using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

public static class MemoryUsageLoggerExtensions
{
    /// <summary>
    /// Writes one line with the memory figures in megabytes; an undefined usage (all zero) is
    /// written as unknown.
    /// </summary>
    public static void LogMemoryUsage(this ILogger logger, LogLevel level, MemoryUsage memoryUsage)
    {
        if (memoryUsage.TotalMemory == 0)
        {
            logger.Log(level, "Memory: unknown (managed {Managed} MB)", ToMegabytes(memoryUsage.ManagedMemory));
            return;
        }

        logger.Log(level, "Memory: total {Total} MB, used {Used} MB, free {Free} MB, managed {Managed} MB",
            ToMegabytes(memoryUsage.TotalMemory), ToMegabytes(memoryUsage.UsedMemory),
            ToMegabytes(memoryUsage.FreeMemory), ToMegabytes(memoryUsage.ManagedMemory));

        static long ToMegabytes(long bytes) => bytes / (1024 * 1024);
    }
}
