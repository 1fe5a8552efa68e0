using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using Microsoft.Data.Sqlite;

namespace LordaLin.Imms.Actions.Utility;

/// <summary>
/// Provides database maintenance utility methods.
/// </summary>
public static class DatabaseUtils
{
    /// <summary>
    /// TypeName is a const, so it is already set when this static initializer runs, even though it
    /// is declared further down.
    /// </summary>
    private static readonly ILogger Logger = Logging.GetLogger(TypeName);

    /// <summary>
    /// Pairs a byte count with whether it was actually measured, so a failed measurement can be
    /// told apart from a database that really measured zero bytes.
    /// </summary>
    private readonly record struct DatabaseSizeMeasurement(long Size, bool IsKnown)
    {
        /// <summary>
        /// Size 0 with IsKnown false. Callers must check IsKnown rather than test Size for zero.
        /// </summary>
        public static DatabaseSizeMeasurement Unknown { get; } = new(0, false);

        /// <summary>
        /// Negative inputs are clamped to 0, so a known size is never below zero.
        /// </summary>
        public static DatabaseSizeMeasurement Known(long size) => new(Math.Max(size, 0L), true);
    }

    private const string TypeName = "DatabaseUtils";
    /// <summary>
    /// A full vacuum needs free memory of at least three times the database size. For example, a
    /// 200 MB database needs 600 MB free.
    /// </summary>
    private const int VacuumMemoryMultiplier = 3;

    /// <summary>
    /// Recovers unused disk space by cleaning up temporary objects and optionally running a full database vacuum.
    /// </summary>
    /// <param name="dc">The data context instance.</param>
    /// <param name="isAggressiveSqliteSpaceRecoveryEnabled">
    /// <see langword="true"/> to ask SQLite to reclaim page-level space more aggressively after its normal cleanup;
    /// otherwise, disables that additional step. Use for background pruning; omit or pass <see langword="false"/> for
    /// the standard admin workflow.
    /// </param>
    /// <param name="ct">The cancellation token.</param>
    /// <param name="progress">Optional progress reporter.</param>
    /// <param name="options">Optional maintenance options.</param>
    /// <param name="memoryAvailabilityService">Optional memory availability service override.</param>
    /// <param name="diskSpaceAvailabilityService">Optional disk space availability service override.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public static async Task RecoverUnusedDiskSpaceAsync(DataContext dc, bool isAggressiveSqliteSpaceRecoveryEnabled, CancellationToken ct, IProgress<ProgressUpdate>? progress = null, DatabaseMaintenanceOptions? options = null, IMemoryAvailabilityService? memoryAvailabilityService = null, IDiskSpaceAvailabilityService? diskSpaceAvailabilityService = null)
    {
        ArgumentNullException.ThrowIfNull(dc);
        options ??= DatabaseMaintenanceOptions.Default;
        // GetService returns null when nothing is registered. Null services are handled further
        // down as unknown memory or unknown disk.
        memoryAvailabilityService ??= App.Services.GetService<IMemoryAvailabilityService>();
        diskSpaceAvailabilityService ??= App.Services.GetService<IDiskSpaceAvailabilityService>();

        // The temporary-object cleanup runs before any measurement, so the size read below
        // reflects its effect.
        if (isAggressiveSqliteSpaceRecoveryEnabled)
            await CleanupTemporaryObjects(dc, progress, ct);

        progress?.Report("Measuring database health...");

        // When measurement fails, initialSize is 0 and initialSizeIsKnown is false. The zero then
        // makes the memory and disk requirements below come out as 0.
        var (initialSize, initialSizeIsKnown) = await GetDatabaseSizeMeasurementAsync(dc, ct);
        // The memory rules only apply when TotalMemory is nonzero, so a usage that reports zero
        // total memory never blocks a full vacuum on memory grounds.
        var systemMemoryUsage = memoryAvailabilityService?.GetCurrentUsage() ?? MemoryUsage.Undefined;
        var databaseDirectory = GetDatabaseDirectory(dc);
        var diskAvailability = GetDiskAvailability(diskSpaceAvailabilityService, databaseDirectory);

        // Saturating multiplication keeps a very large size from wrapping to a negative
        // requirement that every free-space check would pass.
        var requiredMemoryBytes = MultiplySaturating(initialSize, VacuumMemoryMultiplier);
        var requiredDiskBytes = MultiplySaturating(initialSize, options.FullVacuumDiskHeadroomMultiplier);
        var databaseSizeUnknown = !initialSizeIsKnown;
        // This compares with >=, so a database exactly at the threshold is also skipped. An
        // unmeasured size never triggers this rule; it is handled separately below.
        var skipDueToSize = initialSizeIsKnown && initialSize >= options.FullVacuumSizeThresholdBytes;
        var skipDueToLowMemory = systemMemoryUsage.TotalMemory != 0 && systemMemoryUsage.FreeMemory <= options.LowMemoryFreeBytesThreshold;
        var skipDueToMemory = systemMemoryUsage.TotalMemory != 0 && systemMemoryUsage.FreeMemory < requiredMemoryBytes;
        var unknownDisk = !diskAvailability.IsKnown;
        // Unknown disk space always blocks the full vacuum. A null AvailableBytes reads as 0 and
        // fails the comparison unless the required space is also 0.
        var skipDueToDisk = unknownDisk || diskAvailability.AvailableBytes.GetValueOrDefault() < requiredDiskBytes;

        // Each skip reason is logged on its own, so several warnings can appear for one run.
        if (skipDueToSize)
            Logger.LogInformation("{TypeName}: Skipping full vacuum because database size {Size} exceeds threshold {Threshold}", TypeName, initialSize.GetFileSize(), options.FullVacuumSizeThresholdBytes.GetFileSize());

        if (databaseSizeUnknown)
            Logger.LogWarning("{TypeName}: Skipping full vacuum because database size could not be measured", TypeName);

        if (skipDueToLowMemory)
            Logger.LogWarning("{TypeName}: Skipping full vacuum because only {FreeMemory} free memory remains (threshold {Threshold})", TypeName, systemMemoryUsage.FreeMemory.GetFileSize(), options.LowMemoryFreeBytesThreshold.GetFileSize());

        if (skipDueToMemory)
            Logger.LogWarning("{TypeName}: Skipping full vacuum because free memory {FreeMemory} is less than {Multiplier}x database size {RequiredMemory}", TypeName, systemMemoryUsage.FreeMemory.GetFileSize(), VacuumMemoryMultiplier, requiredMemoryBytes.GetFileSize());

        // When disk space is unknown, the logged reason replaces the shortfall message, because
        // there is no byte count to report.
        if (unknownDisk)
            Logger.LogWarning("{TypeName}: Skipping full vacuum because available disk space is unknown for database directory {Directory}. Reason: {Reason}", TypeName, databaseDirectory ?? "(unknown)", diskAvailability.UnknownReason);
        else if (skipDueToDisk)
            Logger.LogWarning("{TypeName}: Skipping full vacuum because free disk {FreeDisk} in database directory {Directory} is less than {Multiplier}x database size {RequiredDisk}", TypeName, diskAvailability.AvailableBytes.GetValueOrDefault().GetFileSize(), databaseDirectory, options.FullVacuumDiskHeadroomMultiplier, requiredDiskBytes.GetFileSize());

        // A full vacuum needs a measured size and all four checks to pass. Any failure routes to
        // the incremental path instead, including an unmeasured size, which then arrives there as
        // 0.
        var shouldRunFullVacuum = initialSizeIsKnown && !skipDueToSize && !skipDueToLowMemory && !skipDueToMemory && !skipDueToDisk;
        var fullVacuumCompleted = false;

        if (shouldRunFullVacuum)
        {
            fullVacuumCompleted = await VacuumDatabaseWithMetrics(dc, progress, ct);
        }
        else
        {
            // Incremental vacuum swallows its own errors, so this branch always ends with the
            // completion report below.
            await RunIncrementalVacuumAsync(dc, options, initialSize, progress, ct);
        }

        // REINDEX and ANALYZE run only in aggressive mode, and only after a full vacuum that
        // returned true.
        if (isAggressiveSqliteSpaceRecoveryEnabled)
        {
            if (shouldRunFullVacuum)
            {
                if (fullVacuumCompleted)
                    await RebuildIndexesAndAnalyze(dc, progress, ct);
                else if (Logger.IsEnabled(LogLevel.Information))
                    Logger.LogInformation("DatabaseUtils: Skipping REINDEX/ANALYZE because full vacuum did not complete.");
            }
            else if (Logger.IsEnabled(LogLevel.Information))
            {
                Logger.LogInformation("DatabaseUtils: Skipping REINDEX/ANALYZE because resource checks prevented a full vacuum.");
            }
        }

        // Only a failed full vacuum ends early. It reports failure and suppresses the completion
        // message.
        if (shouldRunFullVacuum && !fullVacuumCompleted)
        {
            progress?.Report("Full vacuum failed.");
            return;
        }

        progress?.Report("Database maintenance completed.");
    }

    /// <summary>
    /// Optimizes SQLite for bulk operations.
    /// </summary>
    /// <param name="dc">The data context instance.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public static async Task OptimizeSqliteForBulkOperations(DataContext dc, CancellationToken ct)
    {
        await dc.ExecuteSqlRawAsync("PRAGMA journal_mode = WAL;", ct); // Write-Ahead Logging for better concurrency
        await dc.ExecuteSqlRawAsync("PRAGMA synchronous = NORMAL;", ct); // Balance between safety and performance
        await dc.ExecuteSqlRawAsync("PRAGMA cache_size = 10000;", ct); // Increase cache size
        await dc.ExecuteSqlRawAsync("PRAGMA temp_store = MEMORY;", ct); // Store temp tables in memory
        await dc.ExecuteSqlRawAsync("PRAGMA page_size = 16384;", ct); // Optimize page size for large datasets
        await dc.ExecuteSqlRawAsync("PRAGMA foreign_keys = OFF;", ct); // Disable foreign key enforcement
    }

    /// <summary>
    /// Resets SQLite settings to default values.
    /// </summary>
    /// <param name="dc">The data context instance.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public static async Task ResetSqliteSettingsFromBulkOperationSettings(DataContext dc, CancellationToken ct)
    {
        // These values are fixed literals. They are not read back from the settings that existed
        // before OptimizeSqliteForBulkOperations ran.
        await dc.ExecuteSqlRawAsync("PRAGMA page_size = 4096;", ct);
        await dc.ExecuteSqlRawAsync("PRAGMA foreign_keys = ON;", ct);
        await dc.ExecuteSqlRawAsync("PRAGMA synchronous = FULL;", ct);
        await dc.ExecuteSqlRawAsync("PRAGMA cache_size = 2000;", ct);
    }

    /// <summary>
    /// This drops the IsKnown flag, so a failed measurement reads as 0. For example, if the
    /// after-vacuum read fails, the logged reclaimed space equals the whole before-size.
    /// </summary>
    private static async Task<long> GetDatabaseSizeAsync(DataContext dc, CancellationToken ct)
    {
        return (await GetDatabaseSizeMeasurementAsync(dc, ct)).Size;
    }

    private static async Task<DatabaseSizeMeasurement> GetDatabaseSizeMeasurementAsync(DataContext dc, CancellationToken ct)
    {
        try
        {
            // The command is created on the connection EF Core already holds, so the query sees
            // the same database the context uses.
            var connection = dc.Database.GetDbConnection();
            await using var command = connection.CreateCommand();

            // Total file bytes are the page count times the page size. For example, 25,000 pages
            // of 4096 bytes gives 102,400,000.
            command.CommandText = "SELECT page_count * page_size FROM pragma_page_count(), pragma_page_size()";

            // The connection is opened through EF Core only when it is not already open. An
            // already-open connection is reused as it is.
            if (command.Connection?.State != ConnectionState.Open)
                await dc.Database.OpenConnectionAsync(ct);

            var result = await command.ExecuteScalarAsync(ct);
            // A null scalar becomes 0 but is still reported as Known, unlike an exception, which
            // yields Unknown.
            return DatabaseSizeMeasurement.Known(Convert.ToInt64(result ?? 0));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Logger.LogWarning(ex, "{TypeName}: Failed to get database size", TypeName);
            return DatabaseSizeMeasurement.Unknown;
        }
    }

    /// <summary>
    /// Returns the directory holding the database file, or null for an empty connection string,
    /// ":memory:", or a relative data source. Null leads to unknown disk space and so no full
    /// vacuum. For example, "/var/data/app.db" gives "/var/data".
    /// </summary>
    private static string? GetDatabaseDirectory(DataContext dc)
    {
        try
        {
            var connection = dc.Database.GetDbConnection();
            var connectionString = connection.ConnectionString;
            if (string.IsNullOrWhiteSpace(connectionString))
                return null;

            var builder = new SqliteConnectionStringBuilder(connectionString);
            var dataSource = builder.DataSource;
            if (string.IsNullOrWhiteSpace(dataSource) || string.Equals(dataSource, ":memory:", StringComparison.OrdinalIgnoreCase))
                return null;

            // Relative paths are rejected rather than resolved, so the result never depends on the
            // process's current directory.
            if (!Path.IsPathRooted(dataSource))
                return null;

            var fullPath = Path.GetFullPath(dataSource);
            return Path.GetDirectoryName(fullPath);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "{TypeName}: Failed to read SQLite database directory", TypeName);
            return null;
        }
    }

    /// <summary>
    /// Every way of not getting a byte count becomes an UnknownBecause value with a readable
    /// reason. That reason is what the caller's warning logs.
    /// </summary>
    private static DiskSpaceAvailability GetDiskAvailability(IDiskSpaceAvailabilityService? diskSpaceAvailabilityService, string? databaseDirectory)
    {
        if (string.IsNullOrWhiteSpace(databaseDirectory))
            return DiskSpaceAvailability.UnknownBecause("SQLite data source is not an absolute file path.");

        if (diskSpaceAvailabilityService == null)
            return DiskSpaceAvailability.UnknownBecause("Disk space availability service is not registered.");

        try
        {
            return diskSpaceAvailabilityService.GetAvailableBytes(databaseDirectory);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "{TypeName}: Failed to query disk availability for database directory {Directory}", TypeName, databaseDirectory);
            return DiskSpaceAvailability.UnknownBecause($"Failed to query disk availability for database directory '{databaseDirectory}'.");
        }
    }

    /// <summary>
    /// Non-positive inputs give 0, and products above long.MaxValue are capped there. For example,
    /// 4,000,000,000,000,000,000 × 3 is over about 9.22e18, so it returns long.MaxValue.
    /// </summary>
    private static long MultiplySaturating(long value, int multiplier)
    {
        if (value <= 0 || multiplier <= 0)
            return 0L;

        return value <= long.MaxValue / multiplier ? value * multiplier : long.MaxValue;
    }

    /// <summary>
    /// Cleans up temporary database objects.
    /// </summary>
    /// <param name="dc">The data context instance.</param>
    /// <param name="progress">The progress reporter.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    private static async Task CleanupTemporaryObjects(DataContext dc, IProgress<ProgressUpdate>? progress, CancellationToken ct)
    {
        // Failures are logged and ignored, so a cleanup error does not stop the size checks or the
        // vacuum that follow.
        try
        {
            var stepWatch = Stopwatch.StartNew();
            Logger.LogInformation("{TypeName}: Cleaning up temporary objects", TypeName);

            progress?.Report("Cleaning temporary SQLite objects...");

            // Switches the temp schema's journal mode to DELETE and then to WAL. Both statements
            // run on dc in this order.
            await dc.ExecuteSqlRawAsync("PRAGMA temp.journal_mode = DELETE;", ct);
            await dc.ExecuteSqlRawAsync("PRAGMA temp.journal_mode = WAL;", ct);

            Logger.LogInformation("{TypeName}: Cleaning up temporary objects completed. Elapsed: {Elapsed}", TypeName, stepWatch.Elapsed);
            progress?.Report("Temporary SQLite cleanup completed.");
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Logger.LogWarning(ex, "{TypeName}: Failed to cleanup temporary objects", TypeName);
        }
    }

    /// <summary>
    /// Rebuilds indexes and updates statistics.
    /// </summary>
    /// <param name="dc">The data context instance.</param>
    /// <param name="progress">The progress reporter.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    private static async Task RebuildIndexesAndAnalyze(DataContext dc, IProgress<ProgressUpdate>? progress, CancellationToken ct)
    {
        // Any failure is swallowed, so the caller cannot tell whether the indexes were rebuilt.
        try
        {
            var totalWatch = Stopwatch.StartNew();
            // stepWatch is restarted between REINDEX and ANALYZE to time each one separately,
            // while totalWatch covers both.
            var stepWatch = Stopwatch.StartNew();
            Logger.LogInformation("{TypeName}: Rebuilding indexes and updating statistics", TypeName);

            progress?.Report("Rebuilding indexes...");

            // Rebuild all indexes
            await dc.ExecuteSqlRawAsync("REINDEX;", ct);

            Logger.LogInformation("{TypeName}: Rebuilding indexes completed. Elapsed: {Elapsed}", TypeName, stepWatch.Elapsed);

            progress?.Report("Analyzing database statistics...");
            stepWatch.Restart();

            // Update database statistics for better query planning
            await dc.ExecuteSqlRawAsync("ANALYZE;", ct);

            Logger.LogInformation("{TypeName}: Updating statistics completed. Elapsed: {Elapsed}", TypeName, stepWatch.Elapsed);

            Logger.LogInformation("{TypeName}: Rebuilding indexes and updating statistics completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Logger.LogWarning(ex, "{TypeName}: Failed to rebuild indexes", TypeName);
        }
    }

    /// <summary>
    /// Performs database vacuum operation.
    /// </summary>
    /// <param name="dc">The data context instance.</param>
    /// <param name="progress">The progress reporter.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>A task whose result indicates whether the vacuum completed.</returns>
    private static async Task<bool> VacuumDatabaseWithMetrics(DataContext dc, IProgress<ProgressUpdate>? progress, CancellationToken ct)
    {
        // Returns true only when VACUUM and the surrounding code finish without an exception. The
        // size reads catch their own errors, so a false result mostly comes from VACUUM itself.
        try
        {
            var sizeBefore = await GetDatabaseSizeAsync(dc, ct);
            var vacuumWatch = Stopwatch.StartNew();
            Logger.LogInformation("{TypeName}: Starting database vacuum operation. Database size before: {SizeBefore}", TypeName, sizeBefore.GetFileSize());

            progress?.Report("Running full database vacuum...");

            var stepWatch = Stopwatch.StartNew();
            await dc.ExecuteSqlRawAsync("VACUUM;", ct);

            Logger.LogInformation("{TypeName}: Vacuum operation completed. Elapsed: {Elapsed}", TypeName, stepWatch.Elapsed);

            var sizeAfter = await GetDatabaseSizeAsync(dc, ct);
            // Can be negative, for example if the file grew or the before-size read failed and
            // came back as 0.
            var spaceReclaimed = sizeBefore - sizeAfter;

            Logger.LogInformation("{TypeName}: Database vacuum completed. Database size before: {SizeBefore}, after: {SizeAfter}, space reclaimed: {SpaceReclaimed}. Elapsed: {Elapsed}", TypeName, sizeBefore.GetFileSize(), sizeAfter.GetFileSize(), spaceReclaimed.GetFileSize(), vacuumWatch.Elapsed);

            progress?.Report("Full vacuum completed.");
            return true;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Logger.LogWarning(ex, "{TypeName}: Database vacuum operation failed, but deletion completed successfully", TypeName);
            return false;
        }
    }

    /// <summary>
    /// Frees pages in batches until the freelist drops to IncrementalVacuumTargetFreePages,
    /// re-reading the freelist after each batch. For example, with 12,000 free pages, a target of
    /// 2,000 and a batch size of 5,000: the target reduction is 10,000, and two 5,000-page batches
    /// reach 2,000 free pages, which ends the loop.
    /// </summary>
    private static async Task RunIncrementalVacuumAsync(DataContext dc, DatabaseMaintenanceOptions options, long initialSize, IProgress<ProgressUpdate>? progress, CancellationToken ct)
    {
        try
        {
            var (freePages, pageSize) = await GetFreePageMetricsAsync(dc, ct);
            // No work is done when the freelist is already at or below the target, including when
            // the metrics read failed and returned 0.
            if (freePages <= options.IncrementalVacuumTargetFreePages)
            {
                Logger.LogInformation("{TypeName}: Incremental vacuum skipped because only {FreePages} free pages remain (threshold {Threshold}).", TypeName, freePages, options.IncrementalVacuumTargetFreePages);
                progress?.Report("Incremental vacuum not required.");
                return;
            }

            var targetReduction = freePages - options.IncrementalVacuumTargetFreePages;
            Logger.LogInformation("{TypeName}: Starting incremental vacuum for {FreePages} free pages (target reduction {Target}).", TypeName, freePages, targetReduction);
            progress?.Report("Running incremental database vacuum...");

            // The journal mode is switched to WAL before the batches run.
            await dc.ExecuteSqlRawAsync("PRAGMA journal_mode = WAL;", ct);

            var totalWatch = Stopwatch.StartNew();
            var previousFreePages = freePages;
            long reclaimedPages = 0;
            var batch = 0;

            while (targetReduction > 0 && previousFreePages > 0)
            {
                // Checked once per batch, so cancellation takes effect between batches.
                ct.ThrowIfCancellationRequested();

                // Each batch is capped by both the configured batch size and the remaining
                // reduction, so the last batch does not aim below the target.
                var pagesThisBatch = (int)Math.Min(options.IncrementalVacuumBatchPageCount, targetReduction);
                batch++;
                Logger.LogInformation("{TypeName}: Incremental vacuum batch {Batch} reclaiming up to {Pages} pages (remaining target {Remaining}).", TypeName, batch, pagesThisBatch, targetReduction);
                progress?.Report($"Incremental vacuum batch {batch}...");

                // In SQLite, incremental_vacuum only frees pages when auto_vacuum is set to
                // incremental. Otherwise the freelist stays the same, and the check below stops
                // the loop after the first batch.
                await dc.ExecuteSqlRawAsync($"PRAGMA incremental_vacuum({pagesThisBatch});", ct);

                // The pause between batches happens only for a positive delay, and it can be
                // cancelled.
                if (options.IncrementalVacuumDelay > TimeSpan.Zero)
                    await Task.Delay(options.IncrementalVacuumDelay, ct);

                var (currentFreePages, _) = await GetFreePageMetricsAsync(dc, ct);
                var delta = previousFreePages - currentFreePages;
                // A freelist that grew is counted as zero reclaimed pages, not as a negative
                // amount.
                reclaimedPages += Math.Max(delta, 0L);

                Logger.LogInformation("{TypeName}: Incremental vacuum batch {Batch} reclaimed {Reclaimed} pages. {Remaining} pages remaining to target.", TypeName, batch, Math.Max(delta, 0L), Math.Max(currentFreePages - options.IncrementalVacuumTargetFreePages, 0L));

                // Stops when a batch does not shrink the freelist, which prevents an endless loop.
                if (currentFreePages >= previousFreePages)
                {
                    Logger.LogWarning("{TypeName}: Incremental vacuum no longer reducing free pages; stopping after batch {Batch}.", TypeName, batch);
                    break;
                }

                previousFreePages = currentFreePages;
                // The remaining target is recomputed from the measured freelist, not by
                // subtracting the batch size, so partial batches are accounted for correctly.
                targetReduction = Math.Max(currentFreePages - options.IncrementalVacuumTargetFreePages, 0L);
            }

            var finalSize = await GetDatabaseSizeAsync(dc, ct);
            // Clamped at zero, so a database that grew reports no reduction.
            var sizeChange = Math.Max(initialSize - finalSize, 0L);

            // The byte estimate uses the page size read before the loop.
            Logger.LogInformation("{TypeName}: Incremental vacuum completed. Reclaimed {ReclaimedPages} pages (~{ReclaimedBytes}), final free pages {FreePages}. Elapsed: {Elapsed}", TypeName, reclaimedPages, (reclaimedPages * pageSize).GetFileSize(), previousFreePages, totalWatch.Elapsed);

            if (sizeChange > 0)
                Logger.LogInformation("{TypeName}: Total database size reduced from {Before} to {After} (freed {Freed}).", TypeName, initialSize.GetFileSize(), finalSize.GetFileSize(), sizeChange.GetFileSize());

            progress?.Report("Incremental vacuum completed.");
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Logger.LogWarning(ex, "{TypeName}: Incremental vacuum failed", TypeName);
        }
    }

    /// <summary>
    /// Returns the freelist page count and page size from one query. Missing values, a zero page
    /// size, no row, or an error fall back to 0 free pages and 4096 bytes. A failed read inside the
    /// vacuum loop therefore reads as zero free pages.
    /// </summary>
    private static async Task<(long FreePages, long PageSize)> GetFreePageMetricsAsync(DataContext dc, CancellationToken ct)
    {
        try
        {
            var connection = dc.Database.GetDbConnection();
            await using var command = connection.CreateCommand();

            command.CommandText = "SELECT freelist_count, page_size FROM pragma_freelist_count(), pragma_page_size()";

            if (command.Connection?.State != ConnectionState.Open)
                await dc.Database.OpenConnectionAsync(ct);

            await using var reader = await command.ExecuteReaderAsync(ct);
            if (await reader.ReadAsync(ct))
            {
                var freePages = reader.IsDBNull(0) ? 0L : reader.GetInt64(0);
                var pageSize = reader.IsDBNull(1) ? 4096L : reader.GetInt64(1);
                return (freePages, pageSize == 0 ? 4096L : pageSize);
            }

            return (0L, 4096L);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Logger.LogWarning(ex, "{TypeName}: Failed to read free page metrics", TypeName);
            return (0L, 4096L);
        }
    }
}
