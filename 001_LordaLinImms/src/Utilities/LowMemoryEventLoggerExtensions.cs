using Microsoft.Extensions.DependencyInjection;

namespace LordaLin.Imms.Utilities;

public static class LowMemoryEventLoggerExtensions
{
    /// <summary>
    /// Resolving the logger is what matters: construction subscribes it to the memory monitor.
    /// </summary>
    public static void UseLowMemoryEventLogger(this IServiceProvider serviceProvider)
        => serviceProvider.GetRequiredService<LowMemoryEventLogger>();
}
