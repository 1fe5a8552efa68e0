/*
 * Measures memory pressure from GC data and gates memory-heavy work on it. GetMemoryPressure
 * returns the system memory load divided by the GC's high-load threshold, but only once the
 * managed heap passes an activation threshold; below that it returns 0.0. GetPressureLevel maps
 * the ratio to a level using thresholds chosen once per process from total available memory.
 * CheckBeforeOperation and its async twin log at Medium and High. At Critical they can force an
 * aggressive full collection and retry with doubling waits, throwing OutOfMemoryException if
 * pressure stays critical. All state is static.
 */
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities
{
    public static class MemoryPressureMonitor
    {
        /// <summary>
        /// One logger serves every static method, including the device-profile detection that runs
        /// inside the Lazy factory.
        /// </summary>
        private static readonly ILogger Logger = Diagnostics.Logging.GetLogger(typeof(MemoryPressureMonitor));

        // 内存计算常量
        private const long BytesPerMegabyte = 1024 * 1024; // 1 MB = 1,048,576 bytes
        /// <summary>
        /// 1024^3 = 1,073,741,824 still fits in int, so this product needs no long suffix. The 2 GB
        /// constant below is 2,147,483,648, which exceeds int.MaxValue, so it starts with 2L to
        /// avoid overflow.
        /// </summary>
        private const long BytesPerGigabyte = 1024 * 1024 * 1024; // 1 GB = 1,073,741,824 bytes

        /// <summary>
        /// 最小激活阈值（Minimum activation threshold）: 2 GB
        /// </summary>
        /// <remarks>
        /// 只有当托管堆内存使用量超过此阈值，且总内存压力超过当前设备的判断比例时，才会触发内存压力检查；总可用内存不足此值的设备不用此阈值。
        /// </remarks>
        private const long MinActivationThresholdBytes = 2L * 1024 * 1024 * 1024; // 2 GB

        /// <summary>
        /// 激活阈值比例（Activation threshold ratio）
        /// </summary>
        /// <remarks>
        /// 当托管堆使用量超过总可用内存的指定比例时触发内存压力检查。
        /// 例如，<see cref="ActivationThresholdRatio"/> = 0.6 时，如果设备有 8 GB 内存，
        /// 则当托管堆使用量超过 4.8 GB 时触发检查。
        /// </remarks>
        private const double ActivationThresholdRatio = 0.6; // 60%

        // 设备内存分类边界
        private const long LowEndDeviceMaxBytes = 1_500_000_000L;   // < 1.5 GB
        /// <summary>
        /// The profile boundaries are decimal byte counts, not multiples of BytesPerGigabyte. A
        /// device reporting 2,000,000,000 bytes is mid-range, and one reporting 3,000,000,000 or
        /// more is high-end.
        /// </summary>
        private const long MidRangeDeviceMaxBytes = 3_000_000_000L; // < 3 GB

        // 指数退避延迟的基准时间（毫秒）
        private const int BaseBackoffDelayMs = 1000;            

        /// <summary>
        /// 设备内存分类配置（设备能力配置）
        /// </summary>
        private record DeviceMemoryProfile(
            double Critical,
            double High,
            double Medium,
            string Description
        );

        /// <summary>
        /// 设备检测结果缓存（Device detection result cache）
        /// </summary>
        /// <remarks>
        /// 使用 Lazy 保证线程安全，结果会被缓存整个应用会话，避免重复检测。
        /// </remarks>
        private static readonly Lazy<DeviceMemoryProfile> Profile = new(DetectDeviceProfile);

        /// <summary>
        /// 获取当前托管内存使用量（单位：MB，Megabytes）
        /// </summary>
        /// <returns>当前托管堆的内存使用量（MB）</returns>
        /// <remarks>
        /// 只统计 .NET 托管对象占用的内存，不包括原生内存（Native Memory）。
        /// iOS 或 Android 的系统内存回收机制通常更关注进程的总物理内存占用。
        /// </remarks>
        public static long GetManagedMemoryMb()
        {
            // GetTotalMemory(false) reads the current estimate without waiting for a collection.
            // Integer division truncates, so 1,572,863 bytes reports as 1 MB.
            return GC.GetTotalMemory(false) / BytesPerMegabyte;
        }

        /// <summary>
        /// 获取原始内存压力值（无论是否激活）
        /// </summary>
        /// <returns>内存压力值（0.0 - 1.0+）</returns>
        /// <remarks>
        /// <para>此方法返回不受激活阈值影响的原始内存压力。当内存使用量很低时，返回值也会很低。</para>
        /// <para>适用于调试和测试场景。</para>
        /// </remarks>
        public static double GetRawMemoryPressure()
        {
            try
            {
                var memInfo = GC.GetGCMemoryInfo();
                // Dividing a double by 0 gives Infinity or NaN rather than throwing, so a
                // non-positive threshold is reported as 0.0 instead.
                if (memInfo.HighMemoryLoadThresholdBytes <= 0)
                {
                    return 0.0;
                }
                // A load of 7.2 GB against an 8 GB threshold gives 0.9. The ratio is not clamped,
                // so values above 1.0 come through.
                return (double)memInfo.MemoryLoadBytes / memInfo.HighMemoryLoadThresholdBytes;
            }
            catch
            {
                // Any failure while reading GC info also gives 0.0, so this method does not throw.
                return 0.0;
            }
        }

        /// <summary>
        /// 获取当前内存压力的归一化值（0.0 - 1.0+）
        /// </summary>
        /// <returns>内存压力值，>= 1.0 表示超过 GC 高负载阈值</returns>
        /// <remarks>
        /// <para>内存压力通常由 GC 的几个指标组合计算：</para>
        /// <list type="number">
        /// <item>当前应用程序的托管堆（Managed Heap）估计内存使用量</item>
        /// <item>GC 认为"系统足够低内存"所能允许的托管堆总空间（即"软内存限制"）</item>
        /// </list>
        /// <para><b>激活机制：</b>只有当托管堆内存使用量超过最小激活阈值（2 GB）<b>且</b>超过
        /// 动态激活阈值（总可用内存的 <see cref="ActivationThresholdRatio"/>（默认 60%））时，
        /// 才会返回真实的内存压力值；否则返回 0.0。总可用内存不足 2 GB 时只比较动态激活阈值。</para>
        /// <para>这样可以避免在内存充足时进行不必要的检查。</para>
        /// </remarks>
        public static double GetMemoryPressure()
        {
            try
            {
                // This is the managed heap size, used only against the activation threshold. The
                // pressure value itself comes from MemoryLoadBytes.
                var totalMemory = GC.GetTotalMemory(false);
                // The activation threshold comes from TotalAvailableMemoryBytes: 8 GB gives max(2
                // GB, 4.8 GB) = 4.8 GB, 3 GB gives max(2 GB, 1.8 GB) = 2 GB, and 1 GB, being under
                // 2 GB, gives 0.6 GB.
                var memInfo = GC.GetGCMemoryInfo();

                // 激活阈值 = max(2GB, 总可用内存 × 60%)；总内存不足 2GB 时仅用 总可用内存 × 60%
                var activationThreshold = memInfo.TotalAvailableMemoryBytes < MinActivationThresholdBytes
                    ? memInfo.TotalAvailableMemoryBytes * ActivationThresholdRatio
                    : Math.Max(
                        MinActivationThresholdBytes,
                        memInfo.TotalAvailableMemoryBytes * ActivationThresholdRatio
                    );

                // 只有当超过激活阈值时才返回内存压力（Memory pressure）
                if (totalMemory < activationThreshold)
                {
                    // 0.0 is below every profile's Medium threshold, so GetPressureLevel reports
                    // Normal while the heap is under the activation threshold.
                    return 0.0; // 内存充足，不需要检查
                }

                // 计算相对压力值（Relative memory pressure）0-1+
                if (memInfo.HighMemoryLoadThresholdBytes <= 0)
                {
                    // Same guard as in GetRawMemoryPressure: a non-positive GC threshold leaves no
                    // usable ratio.
                    return 0.0;
                }
                return (double)memInfo.MemoryLoadBytes / memInfo.HighMemoryLoadThresholdBytes; // ≥1.0 = 超过 GC 高负载阈值
            }
            catch
            {
                // Exceptions also map to 0.0, so pressure checks fall back to Normal rather than
                // blocking work.
                return 0.0;
            }
        }

        /// <summary>
        /// 获取当前内存压力级别
        /// </summary>
        /// <returns>内存压力级别枚举值（Memory pressure level enum）</returns>
        /// <remarks>
        /// 根据当前设备类型使用相应的阈值分类内存压力等级：
        /// <list type="bullet">
        /// <item><description>Critical（严重）：内存压力 ≥ 临界阈值</description></item>
        /// <item><description>High（高）：内存压力 ≥ 高负载阈值</description></item>
        /// <item><description>Medium（中）：内存压力 ≥ 中负载阈值</description></item>
        /// <item><description>Normal（正常）：内存压力较低</description></item>
        /// </list>
        /// </remarks>
        public static MemoryPressureLevel GetPressureLevel()
        {
            // Pressure is read fresh on every call; only the thresholds are cached.
            double pressure = GetMemoryPressure();
            // The first access runs DetectDeviceProfile and later calls reuse its result. Under
            // Lazy's default thread-safety mode, concurrent first callers wait for a single run.
            var profile = Profile.Value;  // 使用缓存的设备配置
            // Thresholds are checked from the highest down, so the first match is the most severe
            // level. For example, on the mid-range profile 0.9 misses Critical (0.95) and matches
            // High (0.85).
            if (pressure >= profile.Critical) return MemoryPressureLevel.Critical;
            if (pressure >= profile.High) return MemoryPressureLevel.High;
            if (pressure >= profile.Medium) return MemoryPressureLevel.Medium;
            return MemoryPressureLevel.Normal;
        }

        /// <summary>
        /// 检测设备内存配置并创建相应的阈值配置
        /// </summary>
        /// <returns>设备内存配置。</returns>
        private static DeviceMemoryProfile DetectDeviceProfile()
        {
            try
            {
                var memInfo = GC.GetGCMemoryInfo();
                // Classification uses the same TotalAvailableMemoryBytes figure that
                // GetMemoryPressure scales for its activation threshold.
                var totalMemoryBytes = memInfo.TotalAvailableMemoryBytes;
                var totalMemoryGB = totalMemoryBytes / (double)BytesPerGigabyte;

                // The log shows binary gigabytes while the switch compares raw bytes. For example,
                // 1,400,000,000 bytes logs as about 1.30 GB and, being under 1.5e9, gets the
                // low-end profile (0.9/0.75/0.6).
                Logger.LogInformation("Detected device memory: {MemoryGB:F2} GB", totalMemoryGB);

                // 根据总内存分类配置
                var profile = totalMemoryBytes switch
                {
                    < LowEndDeviceMaxBytes => new DeviceMemoryProfile(
                        Critical: 0.9, High: 0.75, Medium: 0.6,
                        Description: "Low-end device (<1.5GB)"
                    ),
                    < MidRangeDeviceMaxBytes => new DeviceMemoryProfile(
                        Critical: 0.95, High: 0.85, Medium: 0.7,
                        Description: "Mid-range device (1.5-3GB)"
                    ),
                    _ => new DeviceMemoryProfile(
                        Critical: 0.97, High: 0.9, Medium: 0.75,
                        Description: "High-end device (>3GB)"
                    )
                };

                // Thresholds are formatted with P0, so they appear as percentages such as 95%.
                Logger.LogInformation(
                    "Memory profile: {Profile}. Thresholds: Critical={Critical:P0}, High={High:P0}, Medium={Medium:P0}",
                    profile.Description,
                    profile.Critical,
                    profile.High,
                    profile.Medium
                );

                // The Lazy keeps this value for the rest of the process.
                return profile;
            }
            catch (Exception ex)
            {
                // On any failure the mid-range thresholds are used, labelled as the fallback.
                Logger.LogWarning(ex, "Failed to detect device profile, using default thresholds");
                // 默认使用 mid-range 配置
                return new DeviceMemoryProfile(Critical: 0.95, High: 0.85, Medium: 0.7, Description: "Default (fallback)");
            }
        }

        /// <summary>
        /// 在执行内存密集型操作（如加载大文件、图片处理等）之前检查内存压力
        /// </summary>
        /// <param name="operationName">操作名称（用于日志和异常消息）。</param>
        /// <param name="forceGcOnCritical">严重内存压力时是否发起紧急 GC 尝试释放内存。（默认为 <c>true</c>）</param>
        /// <param name="maxRetries">内存严重不足时最大重试检查次数（默认为 2）。</param>
        public static void CheckBeforeOperation(
            string operationName,
            bool forceGcOnCritical = true,
            int maxRetries = 2)
        {
            // Runs at most maxRetries + 1 times. Only the critical-and-retry path loops; every
            // other outcome returns or throws within its attempt. A negative maxRetries skips the
            // loop, so nothing is checked.
            for (int attempt = 0; attempt <= maxRetries; attempt++) {
                var level = GetPressureLevel();
                // The level decides the branch; pressure is read again only for the log and
                // exception messages.
                var pressure = GetMemoryPressure();

                switch (level) {
                    case MemoryPressureLevel.Critical:
                        // With the default maxRetries of 2, the first attempt logs " (attempt
                        // 1/3)"; with 0 the suffix is empty.
                        var attemptInfo = maxRetries > 0 ? $" (attempt {attempt + 1}/{maxRetries + 1})" : "";
                        Logger.LogWarning(
                            "CRITICAL memory pressure ({Pressure:P0}) before {Operation}{AttemptInfo}",
                            pressure,
                            operationName,
                            attemptInfo
                        );

                        // forceGcOnCritical chooses between an immediate throw and the
                        // GC-and-retry path.
                        if (forceGcOnCritical) {
                            Logger.LogWarning("Attempting emergency GC to free memory...");
                            // Blocks the calling thread through two full compacting collections
                            // before pressure is measured again.
                            ForceEmergencyGc();

                            // 重新测量内存压力 - 只有当压力仍然达到严重级别时才阻止操作
                            var newPressure = GetMemoryPressure();
                            // Success means the level fell below Critical, even if it is still
                            // High.
                            if (GetPressureLevel() != MemoryPressureLevel.Critical) {
                                Logger.LogInformation(
                                    "Emergency GC succeeded: {OldPressure:P0} -> {NewPressure:P0}",
                                    pressure,
                                    newPressure
                                );
                                return; // 压力已缓解到 Critical 以下，继续执行
                            }

                            // 压力仍然为 Critical - 检查是否允许重试
                            if (attempt < maxRetries) {
                                // The wait doubles per attempt: attempt 0 waits 1000 ms and
                                // attempt 1 waits 2000 ms. With maxRetries 2, the third attempt
                                // throws instead of waiting. Thread.Sleep blocks the calling
                                // thread for the whole wait.
                                Logger.LogWarning(
                                    "Emergency GC helped but pressure still high ({NewPressure:P0}). Waiting before retry...",
                                    newPressure
                                );

                                // 指数退避：1秒、2秒、4秒，给操作系统时间回收内存后再重试
                                Thread.Sleep((int)(BaseBackoffDelayMs * Math.Pow(2, attempt)));
                                break; // 退出 switch，在 for 循环中重试
                            } else {
                                Logger.LogError(
                                    "Emergency GC failed to relieve memory pressure after {Retries} attempts ({OldPressure:P0} -> {NewPressure:P0})",
                                    maxRetries,
                                    pressure,
                                    newPressure
                                );

                                // Reached only on the last attempt; the message carries the
                                // pressure measured after the GC.
                                throw new OutOfMemoryException(
                                    $"Critical memory pressure ({newPressure:P0}) detected before {operationName}. " +
                                    $"Emergency GC failed after {maxRetries} retry attempts."
                                );
                            }
                        } else {
                            // With forced GC off, Critical throws on the first attempt regardless
                            // of maxRetries.
                            throw new OutOfMemoryException(
                                $"Critical memory pressure ({pressure:P0}) detected before {operationName}."
                            );
                        }

                    case MemoryPressureLevel.High:
                        // High only logs a diagnostic snapshot and lets the operation go ahead.
                        var memInfo = GC.GetGCMemoryInfo();
                        // The megabyte figures use integer division and so truncate.
                        Logger.LogWarning(
                            "High memory pressure ({Pressure:P0}) before {Operation}. Managed={MemoryMB:N0}MB, Cache={UniqueStrings}, GC Limit={LimitMB:N0}MB, System Load={LoadMB:N0}MB",
                            pressure,
                            operationName,
                            GC.GetTotalMemory(false) / BytesPerMegabyte,
                            StringCache.GetStats().CachedCount,
                            memInfo.HighMemoryLoadThresholdBytes / BytesPerMegabyte,
                            memInfo.MemoryLoadBytes / BytesPerMegabyte
                        );
                        return;

                    // Medium is logged at Debug level only, and Normal returns through default
                    // without logging.
                    case MemoryPressureLevel.Medium:
                        Logger.LogDebug(
                            "Elevated memory pressure ({Pressure:P0}) before {Operation}",
                            pressure,
                            operationName
                        );
                        return;

                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// 异步版本的 <see cref="CheckBeforeOperation(string, bool, int)"/>。
        /// </summary>
        public static async Task CheckBeforeOperationAsync(string operationName,
            bool forceGcOnCritical = true,
            int maxRetries = 2,
            CancellationToken cancellationToken = default)
        {
            // Follows CheckBeforeOperation step for step, except that it honours cancellation and
            // waits with Task.Delay instead of blocking a thread.
            for (int attempt = 0; attempt <= maxRetries; attempt++) {
                // Checked at the start of every attempt. If cancellation happens during the wait,
                // Task.Delay throws TaskCanceledException, which derives from
                // OperationCanceledException.
                cancellationToken.ThrowIfCancellationRequested();

                var level = GetPressureLevel();
                var pressure = GetMemoryPressure();

                switch (level) {
                    case MemoryPressureLevel.Critical:
                        var attemptInfo = maxRetries > 0 ? $" (attempt {attempt + 1}/{maxRetries + 1})" : "";
                        Logger.LogWarning(
                            "CRITICAL memory pressure ({Pressure:P0}) before {Operation}{AttemptInfo}",
                            pressure,
                            operationName,
                            attemptInfo
                        );

                        if (forceGcOnCritical) {
                            Logger.LogWarning("Attempting emergency GC to free memory...");
                            // ForceEmergencyGc is synchronous, so the collections still block the
                            // calling thread here.
                            ForceEmergencyGc();

                            // 重新测量内存压力 - 只有当压力仍然达到严重级别时才阻止操作
                            var newPressure = GetMemoryPressure();
                            if (GetPressureLevel() != MemoryPressureLevel.Critical) {
                                Logger.LogInformation(
                                    "Emergency GC succeeded: {OldPressure:P0} -> {NewPressure:P0}",
                                    pressure,
                                    newPressure
                                );
                                return; // 压力已缓解到 Critical 以下，继续执行
                            }

                            // 压力仍然为 Critical - 检查是否允许重试
                            if (attempt < maxRetries) {
                                // Because of ConfigureAwait(false), the retry may resume on a
                                // thread-pool thread rather than the caller's context.
                                Logger.LogWarning(
                                    "Emergency GC helped but pressure still high ({NewPressure:P0}). Waiting before retry...",
                                    newPressure
                                );

                                // 指数退避：1秒、2秒、4秒，给操作系统时间回收内存后再重试
                                await Task.Delay(
                                    (int)(BaseBackoffDelayMs * Math.Pow(2, attempt)),
                                    cancellationToken
                                ).ConfigureAwait(false);
                                // Going back to the loop top re-checks cancellation before the
                                // level is read again.
                                continue; // 在 for 循环中重试
                            } else {
                                Logger.LogError(
                                    "Emergency GC failed to relieve memory pressure after {Retries} attempts ({OldPressure:P0} -> {NewPressure:P0})",
                                    maxRetries,
                                    pressure,
                                    newPressure
                                );

                                throw new OutOfMemoryException(
                                    $"Critical memory pressure ({newPressure:P0}) detected before {operationName}. " +
                                    $"Emergency GC failed after {maxRetries} retry attempts."
                                );
                            }
                        } else {
                            // Same immediate throw as the synchronous version when forced GC is
                            // off.
                            throw new OutOfMemoryException(
                                $"Critical memory pressure ({pressure:P0}) detected before {operationName}."
                            );
                        }

                    case MemoryPressureLevel.High:
                        var memInfo = GC.GetGCMemoryInfo();
                        // StringCache.GetStats().CachedCount appears only as a figure in this log
                        // entry.
                        Logger.LogWarning(
                            "High memory pressure ({Pressure:P0}) before {Operation}. Managed={MemoryMB:N0}MB, Cache={UniqueStrings}, GC Limit={LimitMB:N0}MB, System Load={LoadMB:N0}MB",
                            pressure,
                            operationName,
                            GC.GetTotalMemory(false) / BytesPerMegabyte,
                            StringCache.GetStats().CachedCount,
                            memInfo.HighMemoryLoadThresholdBytes / BytesPerMegabyte,
                            memInfo.MemoryLoadBytes / BytesPerMegabyte
                        );
                        return;

                    case MemoryPressureLevel.Medium:
                        Logger.LogDebug(
                            "Elevated memory pressure ({Pressure:P0}) before {Operation}",
                            pressure,
                            operationName
                        );
                        // Medium falls through to the return after the switch, and so does Normal,
                        // which has no case here.
                        break;
                }

                return;
            }
        }

        /// <summary>
        /// 强制执行激进的紧急垃圾回收（Aggressive emergency garbage collection）
        /// </summary>
        /// <remarks>
        /// <para>这是最激进的内存回收方式。</para>
        /// <para>应谨慎使用，因为会暂停所有线程。</para>
        /// </remarks>
        public static void ForceEmergencyGc()
        {
            // The first collection frees unreachable objects and queues their finalizers. Waiting
            // lets those finalizers run, and the second collection reclaims what they released.
            // All three calls block the current thread.
            GC.Collect(2, GCCollectionMode.Aggressive, blocking: true, compacting: true);
            GC.WaitForPendingFinalizers();
            GC.Collect(2, GCCollectionMode.Aggressive, blocking: true, compacting: true);
        }
    }
}
