/*
 * Reports current memory usage without letting a failure escape. It resolves an
 * IMemoryUsageProvider from the service provider on every call. A missing provider yields
 * MemoryUsage.Undefined, and so does an exception, which is also logged as a warning.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Diagnostics;

namespace LordaLin.Imms.Utilities
{
    public sealed class MemoryAvailabilityService : IMemoryAvailabilityService
    {
        private readonly ILogger logger;
        private readonly IServiceProvider serviceProvider;

        public MemoryAvailabilityService(IServiceProvider serviceProvider)
        {
            logger = this.GetLogger();
            this.serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        }

        /// <summary>
        /// 获取当前内存使用情况。
        /// </summary>
        public MemoryUsage GetCurrentUsage()
        {
            try
            {
                // GetService returns null rather than throwing when no provider is registered, and
                // the ?. below turns that into Undefined.
                var provider = serviceProvider.GetService<IMemoryUsageProvider>();
                return provider?.GetMemoryUsage() ?? MemoryUsage.Undefined;
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "{Service}: Failed to query memory availability",
                    nameof(MemoryAvailabilityService));
                return MemoryUsage.Undefined;
            }
        }
    }
}
