/*
 * Reads and writes three timestamps that a LocalSetting row stores as Unix milliseconds, and
 * returns them as local DateTime values. Each value is cached after the first read. A generation
 * counter under a lock stops a slow database read from caching a value that a concurrent save or
 * session end has already replaced. The constructor subscribes to the event bus so
 * OnSessionTerminated can clear the cache, and Dispose unsubscribes. GetLastSyncText turns the
 * last sync into a localized "time since" string.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities;

public sealed class LocalSettingManager : ILocalSettingManager, IDisposable
{
    private readonly IEventBus eventBus;
    /// <summary>
    /// The lock guards cacheGeneration and the three cached fields only. Database queries run
    /// outside it, so the lock is never held across an await.
    /// </summary>
    private readonly Lock cacheLock = new();

    /// <summary>
    /// Every save and every session termination increments this counter. A getter only caches its
    /// query result if the counter is unchanged since the getter started.
    /// </summary>
    private long cacheGeneration;
    private DateTime? lastSyncDate;
    private DateTime? lastStaticDataSyncDate;
    private DateTime? initialPreloadDate;

    public LocalSettingManager(IEventBus eventBus)
    {
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));

        eventBus.Subscribe(this);
    }

    public void Dispose() => eventBus.Unsubscribe(this);

    public async Task<DateTime?> GetLastSync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        long readGeneration;
        using (cacheLock.EnterScope())
        {
            // Only a found value is cached. When the setting is absent, every call queries the
            // database again.
            if (lastSyncDate.HasValue) return lastSyncDate.Value;
            readGeneration = cacheGeneration;
        }

        // The query takes the first row with a non-null LastSync, without any ordering, and relies
        // on there being a single settings row.
        var lastSync = await dc.Set<LocalSetting>()
            .Where(it => it.LastSync.HasValue)
            .Select(it => it.LastSync)
            .FirstOrDefaultAsync(ct);
        if (!lastSync.HasValue) return null;

        var dateTime = DateTimeOffset.FromUnixTimeMilliseconds(lastSync.Value).LocalDateTime;
        using (cacheLock.EnterScope())
        {
            // Suppose a getter captures generation 4, and a save then bumps it to 5 and caches a
            // newer value. When the query returns, 4 differs from 5, so the older database value
            // is returned to this caller but is not cached.
            if (readGeneration == cacheGeneration) lastSyncDate = dateTime;
        }
        return dateTime;
    }

    public async Task SaveLastSync(DbContext dc, DateTime lastSync, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // The cache is updated before the database write. If SaveChangesAsync fails or is
        // cancelled, the cache still holds the new value until a session ends.
        using (cacheLock.EnterScope())
        {
            ++cacheGeneration;
            lastSyncDate = lastSync;
        }

        // This assumes at most one LocalSetting row, because SingleOrDefaultAsync throws if there
        // are more. When no row exists, a new one is created.
        var localSetting = await dc.Set<LocalSetting>().SingleOrDefaultAsync(ct) ?? new LocalSetting();
        localSetting.LastSync = lastSync.ToUnixTimeMilliseconds();
        await dc.AddIfDetachedAsync(localSetting, ct);

        await dc.SaveChangesAsync(ct);
    }

    /// <summary>
    /// This follows the same cache and generation pattern as GetLastSync, applied to the static
    /// data sync timestamp.
    /// </summary>
    public async Task<DateTime?> GetLastStaticDataSync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        long readGeneration;
        using (cacheLock.EnterScope())
        {
            if (lastStaticDataSyncDate.HasValue) return lastStaticDataSyncDate.Value;
            readGeneration = cacheGeneration;
        }

        var lastStaticDataSync = await dc.Set<LocalSetting>()
            .Where(it => it.LastStaticDataSync.HasValue)
            .Select(it => it.LastStaticDataSync)
            .FirstOrDefaultAsync(ct);
        if (!lastStaticDataSync.HasValue) return null;

        var dateTime = DateTimeOffset.FromUnixTimeMilliseconds(lastStaticDataSync.Value).LocalDateTime;
        using (cacheLock.EnterScope())
        {
            if (readGeneration == cacheGeneration) lastStaticDataSyncDate = dateTime;
        }
        return dateTime;
    }

    /// <summary>
    /// Like SaveLastSync, this updates the cache first and then writes to the single settings row.
    /// </summary>
    public async Task SaveLastStaticDataSync(DbContext dc, DateTime lastStaticDataSync, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        using (cacheLock.EnterScope())
        {
            ++cacheGeneration;
            lastStaticDataSyncDate = lastStaticDataSync;
        }

        var localSetting = await dc.Set<LocalSetting>().SingleOrDefaultAsync(ct) ?? new LocalSetting();
        localSetting.LastStaticDataSync = lastStaticDataSync.ToUnixTimeMilliseconds();
        await dc.AddIfDetachedAsync(localSetting, ct);

        await dc.SaveChangesAsync(ct);
    }

    /// <summary>
    /// This follows the same cache and generation pattern as GetLastSync, applied to the initial
    /// preload timestamp.
    /// </summary>
    public async Task<DateTime?> GetInitialPreload(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        long readGeneration;
        using (cacheLock.EnterScope())
        {
            if (initialPreloadDate.HasValue) return initialPreloadDate.Value;
            readGeneration = cacheGeneration;
        }

        var initialPreload = await dc.Set<LocalSetting>()
            .Where(it => it.InitialPreload.HasValue)
            .Select(it => it.InitialPreload)
            .FirstOrDefaultAsync(ct);
        if (!initialPreload.HasValue) return null;

        var dateTime = DateTimeOffset.FromUnixTimeMilliseconds(initialPreload.Value).LocalDateTime;
        using (cacheLock.EnterScope())
        {
            if (readGeneration == cacheGeneration) initialPreloadDate = dateTime;
        }
        return dateTime;
    }

    public async Task SaveInitialPreload(DbContext dc, DateTime initialPreload, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        using (cacheLock.EnterScope())
        {
            ++cacheGeneration;
            initialPreloadDate = initialPreload;
        }

        var localSetting = await dc.Set<LocalSetting>().SingleOrDefaultAsync(ct) ?? new LocalSetting();
        localSetting.InitialPreload = initialPreload.ToUnixTimeMilliseconds();
        await dc.AddIfDetachedAsync(localSetting, ct);

        await dc.SaveChangesAsync(ct);
    }

    /// <summary>
    /// The initial preload is consulted only when no last sync is stored, so both lookups may hit
    /// the database.
    /// </summary>
    public async Task<DateTime?> GetLastSyncOrInitialPreload(DbContext dc, CancellationToken ct = default)
    {
        var lastSync = await GetLastSync(dc, ct);
        return lastSync ?? await GetInitialPreload(dc, ct);
    }

    public async Task<string> GetLastSyncText(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var lastSync = await GetLastSync(dc, ct);
        return lastSync.HasValue ? GetTimeSince(lastSync.Value) : AppResources.LastSyncColonNeverSynchronized;
    }

    /// <summary>
    /// The method uses TimeSpan components, not totals, and reports only the largest non-zero unit.
    /// For example, 1 day 5 hours gives "1 day", 2 hours 59 minutes gives "2 hours", and 45 seconds
    /// gives the less-than-a-minute text. A future time produces negative components, which also
    /// ends at that text.
    /// </summary>
    private static string GetTimeSince(DateTime dateTime)
    {
        var timeSpan = DateTime.Now.Subtract(dateTime);

        var days = timeSpan.Days;
        var hours = timeSpan.Hours;
        var minutes = timeSpan.Minutes;
        if (days > 0) return GetTimeSinceText(days, AppResources.DayLowercase, AppResources.DaysLowercase);
        if (hours > 0) return GetTimeSinceText(hours, AppResources.HourLowercase, AppResources.HoursLowercase);
        if (minutes > 0) return GetTimeSinceText(minutes, AppResources.MinuteLowercase, AppResources.MinutesLowercase);

        return AppResources.LastSyncColonLessThanAMinuteAgo;
    }

    /// <summary>
    /// Only a value of exactly 1 takes the singular word. The callers here never pass 0.
    /// </summary>
    private static string GetTimeSinceText(int value, string? componentSingular = null, string? componentPlural = null)
    {
        var component = value == 1 ? componentSingular : componentPlural;
        return AppResources.LastSyncColon + " " +
            string.Format(AppResources.CountComponentsAgoLowercase, value, component);
    }

    /// <summary>
    /// The event bus finds this handler through the attribute after the constructor registers the
    /// instance. Bumping the generation stops reads that are still running from the old session
    /// from repopulating the cache.
    /// </summary>
    [Subscribe]
    private void OnSessionTerminated(SessionTerminatedEvent _)
    {
        using (cacheLock.EnterScope())
        {
            ++cacheGeneration;
            lastSyncDate = null;
            lastStaticDataSyncDate = null;
            initialPreloadDate = null;
        }
    }
}
