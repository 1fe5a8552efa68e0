using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Writes a warning with the current memory usage to the log each time the memory monitor reports
/// low memory. It stays subscribed from construction until Dispose.
/// </summary>
public sealed class LowMemoryEventLogger : IDisposable
{
    private readonly ILogger logger = Diagnostics.Logging.GetLogger<LowMemoryEventLogger>();
    private readonly IMemoryMonitor memoryMonitor;
    private readonly IMemoryAvailabilityService memoryAvailabilityService;

    public LowMemoryEventLogger(IMemoryMonitor memoryMonitor, IMemoryAvailabilityService memoryAvailabilityService)
    {
        this.memoryMonitor = memoryMonitor ?? throw new ArgumentNullException(nameof(memoryMonitor));
        this.memoryAvailabilityService = memoryAvailabilityService ?? throw new ArgumentNullException(nameof(memoryAvailabilityService));

        memoryMonitor.LowMemory += OnLowMemory;
    }

    public void Dispose()
    {
        memoryMonitor.LowMemory -= OnLowMemory;
    }

    private void OnLowMemory(object? sender, Models.LowMemoryEvent e)
    {
        logger.LogWarning("Low memory reported");
        logger.LogMemoryUsage(LogLevel.Warning, memoryAvailabilityService.GetCurrentUsage());
    }
}
