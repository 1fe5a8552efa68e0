/*
 * Records when detail data was last refreshed, per sync id, in four dictionaries on the user
 * session: devices, cases, work tickets and PmTask items. Each kind has overloads that take either
 * the session holder or the session itself, and the holder form checks its input before forwarding
 * to the session form. Ids that are null, zero or negative are ignored, batches are filtered and
 * deduplicated, and an empty or null batch does nothing. Each write reads the dictionary from the
 * session, sets the entries so a later refresh overwrites an earlier one, and assigns the
 * dictionary back so the session's setter runs.
 */
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

public static class DetailsRefreshTimestampStore
{
    public static void StoreDeviceRefreshTimestamp(IHasUserSession hasUserSession, long? deviceSyncId, DateTime refreshedAt)
    {
        ArgumentNullException.ThrowIfNull(hasUserSession);
        // The id is checked before UserSession is read, so an invalid id never touches the
        // session.
        if (deviceSyncId == null || deviceSyncId.Value <= 0)
            return;

        // A null session from the holder is caught by ThrowIfNull in the overload below.
        StoreDeviceRefreshTimestamp(hasUserSession.UserSession, deviceSyncId, refreshedAt);
    }

    public static void StoreDeviceRefreshTimestamp(UserSession userSession, long? deviceSyncId, DateTime refreshedAt)
    {
        // Repeats the id check because this overload is also called directly with a session.
        ArgumentNullException.ThrowIfNull(userSession);
        if (deviceSyncId == null || deviceSyncId.Value <= 0)
            return;

        Dictionary<long, DateTime> timestamps = userSession.DeviceDetailsRefreshTimestamps;
        // The indexer adds or replaces, so storing the same id twice keeps only the newest time.
        timestamps[deviceSyncId.Value] = refreshedAt;
        // Assigned back instead of relying only on the in-place change, so the property setter
        // sees the update.
        userSession.DeviceDetailsRefreshTimestamps = timestamps;
    }

    public static void StoreDeviceRefreshTimestamps(IHasUserSession hasUserSession, IEnumerable<long> deviceSyncIds, DateTime refreshedAt)
    {
        ArgumentNullException.ThrowIfNull(hasUserSession);
        // For example {5, 0, 5, -3, 7} becomes {5, 7}, and a null sequence becomes an empty array.
        long[] distinctDeviceSyncIds = deviceSyncIds?.Where(it => it > 0).Distinct().ToArray() ?? [];
        if (distinctDeviceSyncIds.Length == 0)
            return;

        // Passes the filtered array; the overload filters it again with no change.
        StoreDeviceRefreshTimestamps(hasUserSession.UserSession, distinctDeviceSyncIds, refreshedAt);
    }

    public static void StoreDeviceRefreshTimestamps(UserSession userSession, IEnumerable<long> deviceSyncIds, DateTime refreshedAt)
    {
        ArgumentNullException.ThrowIfNull(userSession);
        // The same filtering as the holder overload, needed when callers pass a session directly.
        long[] distinctDeviceSyncIds = deviceSyncIds?.Where(it => it > 0).Distinct().ToArray() ?? [];
        if (distinctDeviceSyncIds.Length == 0)
            return;

        // All ids in the batch get the same timestamp, and one setter call follows the loop.
        Dictionary<long, DateTime> timestamps = userSession.DeviceDetailsRefreshTimestamps;
        foreach (long deviceSyncId in distinctDeviceSyncIds)
        {
            timestamps[deviceSyncId] = refreshedAt;
        }

        userSession.DeviceDetailsRefreshTimestamps = timestamps;
    }

    /// <summary>
    /// Newly created cases use the same store as refreshed ones.
    /// </summary>
    public static void StoreCreatedCaseRefreshTimestamp(IHasUserSession hasUserSession, long? caseSyncId, DateTime refreshedAt)
        => StoreCaseRefreshTimestamp(hasUserSession, caseSyncId, refreshedAt);

    /// <summary>
    /// Newly created work tickets use the same store as refreshed ones.
    /// </summary>
    public static void StoreCreatedWorkTicketRefreshTimestamp(IHasUserSession hasUserSession, long? workTicketSyncId, DateTime refreshedAt)
        => StoreWorkTicketRefreshTimestamp(hasUserSession, workTicketSyncId, refreshedAt);

    public static void StoreCaseRefreshTimestamp(IHasUserSession hasUserSession, long? caseSyncId, DateTime refreshedAt)
    {
        ArgumentNullException.ThrowIfNull(hasUserSession);
        // Same validation as for devices: null or non-positive ids are skipped silently.
        if (caseSyncId == null || caseSyncId.Value <= 0)
            return;

        StoreCaseRefreshTimestamp(hasUserSession.UserSession, caseSyncId, refreshedAt);
    }

    public static void StoreCaseRefreshTimestamp(UserSession userSession, long? caseSyncId, DateTime refreshedAt)
    {
        ArgumentNullException.ThrowIfNull(userSession);
        if (caseSyncId == null || caseSyncId.Value <= 0)
            return;

        // The case dictionary is separate, so a case and a device with equal ids do not collide.
        Dictionary<long, DateTime> timestamps = userSession.CaseDetailsRefreshTimestamps;
        timestamps[caseSyncId.Value] = refreshedAt;
        userSession.CaseDetailsRefreshTimestamps = timestamps;
    }

    public static void StoreCaseRefreshTimestamps(IHasUserSession hasUserSession, IEnumerable<long> caseSyncIds, DateTime refreshedAt)
    {
        ArgumentNullException.ThrowIfNull(hasUserSession);
        // Duplicates collapse here, so each id is written once per call.
        long[] distinctCaseSyncIds = caseSyncIds?.Where(it => it > 0).Distinct().ToArray() ?? [];
        if (distinctCaseSyncIds.Length == 0)
            return;

        StoreCaseRefreshTimestamps(hasUserSession.UserSession, distinctCaseSyncIds, refreshedAt);
    }

    public static void StoreCaseRefreshTimestamps(UserSession userSession, IEnumerable<long> caseSyncIds, DateTime refreshedAt)
    {
        ArgumentNullException.ThrowIfNull(userSession);
        long[] distinctCaseSyncIds = caseSyncIds?.Where(it => it > 0).Distinct().ToArray() ?? [];
        if (distinctCaseSyncIds.Length == 0)
            return;

        // Same read, write in a loop and assign back as the device batch.
        Dictionary<long, DateTime> timestamps = userSession.CaseDetailsRefreshTimestamps;
        foreach (long caseSyncId in distinctCaseSyncIds)
        {
            timestamps[caseSyncId] = refreshedAt;
        }

        userSession.CaseDetailsRefreshTimestamps = timestamps;
    }

    public static void StoreWorkTicketRefreshTimestamp(IHasUserSession hasUserSession, long? workTicketSyncId, DateTime refreshedAt)
    {
        ArgumentNullException.ThrowIfNull(hasUserSession);
        // Skips null and non-positive ids before the session is read.
        if (workTicketSyncId == null || workTicketSyncId.Value <= 0)
            return;

        StoreWorkTicketRefreshTimestamp(hasUserSession.UserSession, workTicketSyncId, refreshedAt);
    }

    public static void StoreWorkTicketRefreshTimestamp(UserSession userSession, long? workTicketSyncId, DateTime refreshedAt)
    {
        ArgumentNullException.ThrowIfNull(userSession);
        if (workTicketSyncId == null || workTicketSyncId.Value <= 0)
            return;

        // Work ticket timestamps live in their own dictionary on the session.
        Dictionary<long, DateTime> timestamps = userSession.WorkTicketDetailsRefreshTimestamps;
        timestamps[workTicketSyncId.Value] = refreshedAt;
        userSession.WorkTicketDetailsRefreshTimestamps = timestamps;
    }

    public static void StoreWorkTicketRefreshTimestamps(IHasUserSession hasUserSession, IEnumerable<long> workTicketSyncIds, DateTime refreshedAt)
    {
        ArgumentNullException.ThrowIfNull(hasUserSession);
        // Filtering and deduplication as in the other batch overloads.
        long[] distinctWorkTicketSyncIds = workTicketSyncIds?.Where(it => it > 0).Distinct().ToArray() ?? [];
        if (distinctWorkTicketSyncIds.Length == 0)
            return;

        StoreWorkTicketRefreshTimestamps(hasUserSession.UserSession, distinctWorkTicketSyncIds, refreshedAt);
    }

    public static void StoreWorkTicketRefreshTimestamps(UserSession userSession, IEnumerable<long> workTicketSyncIds, DateTime refreshedAt)
    {
        ArgumentNullException.ThrowIfNull(userSession);
        long[] distinctWorkTicketSyncIds = workTicketSyncIds?.Where(it => it > 0).Distinct().ToArray() ?? [];
        if (distinctWorkTicketSyncIds.Length == 0)
            return;

        // One assignment after the loop, not one per id.
        Dictionary<long, DateTime> timestamps = userSession.WorkTicketDetailsRefreshTimestamps;
        foreach (long workTicketSyncId in distinctWorkTicketSyncIds)
        {
            timestamps[workTicketSyncId] = refreshedAt;
        }

        userSession.WorkTicketDetailsRefreshTimestamps = timestamps;
    }

    /// <summary>
    /// PmTask items have only batch overloads; a single id is stored by passing a one-item
    /// sequence.
    /// </summary>
    public static void StorePmTaskRefreshTimestamps(IHasUserSession hasUserSession, IEnumerable<long> pmTaskSyncIds, DateTime refreshedAt)
    {
        ArgumentNullException.ThrowIfNull(hasUserSession);
        // Non-positive ids are dropped and duplicates removed before the empty check.
        long[] distinctPmTaskSyncIds = pmTaskSyncIds?.Where(it => it > 0).Distinct().ToArray() ?? [];
        if (distinctPmTaskSyncIds.Length == 0)
            return;

        StorePmTaskRefreshTimestamps(hasUserSession.UserSession, distinctPmTaskSyncIds, refreshedAt);
    }

    public static void StorePmTaskRefreshTimestamps(UserSession userSession, IEnumerable<long> pmTaskSyncIds, DateTime refreshedAt)
    {
        ArgumentNullException.ThrowIfNull(userSession);
        long[] distinctPmTaskSyncIds = pmTaskSyncIds?.Where(it => it > 0).Distinct().ToArray() ?? [];
        if (distinctPmTaskSyncIds.Length == 0)
            return;

        // Same pattern: read the PmTask dictionary, overwrite entries, assign it back.
        Dictionary<long, DateTime> timestamps = userSession.PmTaskDetailsRefreshTimestamps;
        foreach (long pmTaskSyncId in distinctPmTaskSyncIds)
        {
            timestamps[pmTaskSyncId] = refreshedAt;
        }

        userSession.PmTaskDetailsRefreshTimestamps = timestamps;
    }
}
