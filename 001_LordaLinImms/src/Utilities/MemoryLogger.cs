/*
 * Writes a memory-usage log entry at Information level whenever a LogMemoryEvent reaches this
 * object through the event bus. The constructor registers the instance with the bus and Dispose
 * removes it. UseMemoryLogger resolves it from the container only so that this construction, and
 * with it the subscription, takes place.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities
{
    internal sealed class MemoryLogger : IDisposable
    {
        private readonly ILogger logger = Diagnostics.Logging.GetLogger<MemoryLogger>();
        private readonly IEventBus eventBus;
        private readonly IMemoryUsageProvider memoryUsageProvider;

        public MemoryLogger(IEventBus eventBus, IMemoryUsageProvider memoryUsageProvider)
        {
            this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
            this.memoryUsageProvider = memoryUsageProvider ?? throw new ArgumentNullException(nameof(memoryUsageProvider));

            eventBus.Subscribe(this);
        }

        public void Dispose()
        {
            eventBus.Unsubscribe(this);
        }

        /// <summary>
        /// The provider is queried per event, so each entry shows usage at that moment.
        /// </summary>
        [Subscribe]
        private void OnLogMemory(Models.LogMemoryEvent @event)
        {
            logger.LogMemoryUsage(LogLevel.Information, memoryUsageProvider.GetMemoryUsage());
        }
    }

    internal static class MemoryLoggerExtensions
    {
        public static void UseMemoryLogger(this IServiceProvider serviceProvider)
        {
            serviceProvider.GetRequiredService<MemoryLogger>();
        }
    }
}
