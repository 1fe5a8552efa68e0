using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Utilities
{
    /// <summary>
    /// Crash log manager.
    /// </summary>
    public sealed class CrashManager : ICrashManager
    {
        /// <summary>
        /// Gets initial number of crashes.
        /// </summary>
        public static readonly int InitialNumberOfCrashes = 1;

        private readonly IDataActionExecutor dataActionExecutor;
        private readonly IAnalyticsManager analyticsManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="CrashManager"/> class.
        /// </summary>
        /// <param name="dataActionExecutor">Database action executor.</param>
        /// <param name="analyticsManager">Analytics manager instance.</param>
        public CrashManager(IDataActionExecutor dataActionExecutor, IAnalyticsManager analyticsManager)
        {
            this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
            this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
        }

        /// <inheritdoc/>
        public event EventHandler<CrashLogsChangedEventArgs> CrashCountChanged;

        /// <inheritdoc/>
        public async Task AddAsync(CrashLog crashLog, CancellationToken ct = default)
        {
            // Ensure crash log has been provided
            if (crashLog == null)
                throw new ArgumentNullException(nameof(crashLog));

            // Check if crash log is a duplicate
            ct.ThrowIfCancellationRequested();
            // A repeat is a stored row with the same CrashData and ApplicationVersion; the same
            // crash data on a different version is stored as a new record. Only the first match is
            // used, so older duplicate rows are never merged.
            var duplicate = await this.GetDuplicateCrashLogAsync(crashLog, ct);
            if (duplicate != null)
                await this.UpdateDuplicateCrashLogAsync(duplicate, ct);
            else
            {
                // Save to database
                await this.dataActionExecutor.Run(
                    async(dc, ct) =>
                    {
                        // InitialCreation, Updated and NumberOfCrashes are set here, overwriting
                        // any caller values, so a new record always starts at
                        // InitialNumberOfCrashes with matching creation and update times.
                        crashLog.InitialCreation = DateTime.Now;
                        crashLog.Updated = crashLog.InitialCreation;
                        crashLog.NumberOfCrashes = InitialNumberOfCrashes;
                        dc.Add(crashLog);
                        await dc.SaveChangesAsync(ct);
                    },
                    ct: ct);
            }

            // Track result
            var properties = new Dictionary<string, string>()
            {
                // Crash log duplication information
                { "CrashLogIsDuplicate", duplicate != null ? AppResources.YesInternal : AppResources.NoInternal },
                { "CrashLogNumberOfCrashes", duplicate?.NumberOfCrashes.ToString() ?? crashLog.NumberOfCrashes.ToString() },

                // Crash log information
                { "CrashLogApplicationInformation", duplicate?.ApplicationInformation ?? crashLog.ApplicationInformation },
            };

            // Analytics is sent only after the save succeeds; if the save throws, no event is
            // tracked and listeners are not told.
            await this.analyticsManager.Add(this.GetType(), "CrashLogGenerated", nameof(this.AddAsync), properties);
            // Listeners get a fresh count of stored records, not of crashes, so a duplicate leaves
            // the reported count unchanged while still raising the event.
            await this.SendCrashLogCountAsync(ct);
        }

        /// <inheritdoc/>
        public async Task DeleteAsync(CrashLog crashLog, CancellationToken ct = default)
        {
            // Ensure crash log has been provided
            if (crashLog == null)
                throw new ArgumentNullException(nameof(crashLog));

            // Save to database
            await this.dataActionExecutor.Run(
                (dc, ct) =>
                {
                    // Remove on an untracked instance attaches it first, so callers can pass a
                    // record obtained from LoadAsync.
                    dc.Remove(crashLog);
                    return dc.SaveChangesAsync(ct);
                },
                ct: ct);
            await this.SendCrashLogCountAsync(ct);
        }

        /// <inheritdoc/>
        public async Task DeleteAsync(IEnumerable<CrashLog> crashLogs, CancellationToken ct = default)
        {
            // Ensure crash logs have been provided
            if (crashLogs == null)
                throw new ArgumentNullException(nameof(crashLogs));

            // Save to database
            await this.dataActionExecutor.Run(
                (dc, ct) =>
                {
                    // All removals share one SaveChangesAsync call, so an empty sequence saves
                    // nothing but still raises the count event.
                    foreach (var crashLog in crashLogs)
                        dc.Remove(crashLog);
                    return dc.SaveChangesAsync(ct);
                },
                ct: ct);
            await this.SendCrashLogCountAsync(ct);
        }

        /// <inheritdoc/>
        public Task<List<CrashLog>> LoadAsync(CancellationToken ct = default)
        {
            // Newest first by first occurrence; a duplicate that keeps recurring does not move up,
            // since only Updated changes.
            return this.dataActionExecutor.Run(
                (dc, ct) => dc.Set<CrashLog>().OrderByDescending(it => it.InitialCreation).ToListAsync(ct),
                ct: ct);
        }

        /// <inheritdoc/>
        public Task<int> CountCrashLogsAsync(CancellationToken ct = default)
        {
            return this.dataActionExecutor.Run(
                (dc, ct) => dc.Set<CrashLog>().CountAsync(ct),
                ct: ct);
        }

        /// <inheritdoc/>
        public string GenerateCrashLogFileData(CrashLog crashLog)
        {
            // The two Environment.NewLine entries are joined with separators on both sides, giving
            // blank lines between the header, application information and details.
            var lines = new List<string>
            {
                $"Initial Crash Date: {crashLog.InitialCreation:MM/dd/yy HH:mm}",
                $"Number of Crashes: {crashLog.NumberOfCrashes}",
                Environment.NewLine,
                crashLog.ApplicationInformation,
                Environment.NewLine,
                "Details:",
                crashLog.CrashData,
            };
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// Gets duplicate crash log, if it exists.
        /// </summary>
        /// <param name="crashLog">Crash log to search for duplicates.</param>
        /// <param name="ct">A cancellation token to use.</param>
        /// <returns>Duplicate crash log; otherwise <see langword="null"/> if none present.</returns>
        private Task<CrashLog> GetDuplicateCrashLogAsync(CrashLog crashLog, CancellationToken ct)
        {
            return this.dataActionExecutor.Run(
                (dc, ct) => dc.Set<CrashLog>().FirstOrDefaultAsync(it => it.CrashData == crashLog.CrashData && it.ApplicationVersion == crashLog.ApplicationVersion, ct),
                ct: ct);
        }

        /// <summary>
        /// Updates duplicate crash log.
        /// </summary>
        /// <param name="crashLog">Crash log to update.</param>
        /// <param name="ct">A cancellation token to use.</param>
        /// <returns>Task.</returns>
        private Task UpdateDuplicateCrashLogAsync(CrashLog crashLog, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            // The count and timestamp change on the loaded instance before saving, so the
            // analytics properties built later in AddAsync read the incremented count from this
            // same object.
            crashLog.NumberOfCrashes++;
            crashLog.Updated = DateTime.Now;
            return this.dataActionExecutor.Run(
                async (dc, ct) =>
                {
                    // Update marks the whole entity as modified, which is needed because the
                    // instance came from a separate Run call and may not be tracked by this
                    // context.
                    dc.Update(crashLog);
                    await dc.SaveChangesAsync(ct);
                },
                ct: ct);
        }

        /// <summary>
        /// Sends crash log count event to subscribers.
        /// </summary>
        /// <param name="ct">A cancellation token to use.</param>
        /// <returns>Task.</returns>
        private async Task SendCrashLogCountAsync(CancellationToken ct)
        {
            var crashLogCount = await this.CountCrashLogsAsync(ct);
            this.SendCrashLogCountEvent(crashLogCount);
        }

        /// <summary>
        /// Sends crash log count event to subscribers.
        /// </summary>
        /// <param name="crashLogCount">Crash log count to send.</param>
        private void SendCrashLogCountEvent(int crashLogCount)
        {
            // Raised on whichever thread finished the count query, so handlers that touch UI must
            // marshal themselves.
            this.CrashCountChanged?.Invoke(this, new CrashLogsChangedEventArgs(crashLogCount));
        }
    }
}
