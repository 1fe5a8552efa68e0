/*
 * Works out which session cache entries a refresh has made stale and evicts them. The public entry
 * points gather sync IDs from caller arguments and from DTO payloads walked by DataModelWalker,
 * then ResolveLocalIdsAsync queries the DataContext to turn them into local IDs and follows links
 * from tasks to cases, devices and work tickets, and from work tickets to cases. Invalidate then
 * removes exact keys right away and queues prefix and ID-set scans. Each cache gets at most one
 * RemoveWhere pass at the end. The default cache holds case, work ticket, device and task entries,
 * and the user cache holds user entries keyed by user sync ID.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions.Network;

/// <summary>
/// Submission-specific cache invalidation for refreshes that already hold the payload. Refresh writes send
/// their roots through <see cref="DataModelWalker"/>, SyncIds are resolved to local IDs, and then exact
/// local-ID and scope keys are evicted in one pass.
/// </summary>
internal static class RefreshSessionMemoryCacheInvalidator
{
    public static RefreshCacheInvalidationScope BeginRefreshScope() => new();

    /// <summary>
    /// Evicts only the three calendar projection method prefixes. It is one scan of the default
    /// cache and needs no database lookup.
    /// </summary>
    public static void InvalidateCalendarProjectionCaches()
    {
        var batch = new CacheScanBatch();
        batch.AddMethodPrefix(typeof(GetCalendarModelAction), "GetActivitiesAsync");
        batch.AddMethodPrefix(typeof(GetCalendarModelAction), "GetCasesAsync");
        batch.AddMethodPrefix(typeof(GetCalendarModelAction), "GetWorkTicketsAsync");
        batch.RemoveFrom(SessionMemoryCache.Default);
    }

    /// <summary>
    /// Use when a submit holds the fresh SR_MDTO payloads.
    /// </summary>
    public static async Task InvalidateSrDetailsRefreshAsync(
        DataContext dc,
        MobileListResult<SR_MDTO>? content,
        long? localCaseId,
        long caseSyncId,
        long? localWorkTicketId,
        long? workTicketSyncId,
        CancellationToken ct)
    {
        // Caller IDs and payload IDs share one target set, so a case named both ways is
        // invalidated once. AddPositive drops null, zero and negative values, so a caseSyncId of 0
        // adds nothing.
        var targets = new RefreshCacheTargets();
        AddPositive(targets.CaseIds, localCaseId);
        AddPositive(targets.CaseSyncIds, caseSyncId);
        AddPositive(targets.WorkTicketIds, localWorkTicketId);
        AddPositive(targets.WorkTicketSyncIds, workTicketSyncId);
        AddPayload(targets, content?.Data);
        await ResolveLocalIdsAsync(dc, targets, ct);
        Invalidate(targets);
    }

    /// <summary>
    /// Use for PM task submits that return PMTask_DTO payloads.
    /// </summary>
    public static async Task InvalidatePmTaskRefreshAsync(
        DataContext dc,
        IEnumerable<PMTask_DTO>? tasks,
        CancellationToken ct)
    {
        var targets = new RefreshCacheTargets();
        // Only payload DTOs feed the targets here. Linked cases, devices and work tickets come
        // from the database during resolution.
        AddPayload(targets, tasks);
        await ResolveLocalIdsAsync(dc, targets, ct);
        Invalidate(targets);
    }

    /// <summary>
    /// Device-owned refreshes for a single changed device sync ID plus any loaded payload groups.
    /// </summary>
    public static Task InvalidateDeviceRefreshAsync(
        DataContext dc,
        long deviceSyncId,
        CancellationToken ct,
        params IEnumerable<IClassCode>[] payloadGroups)
        => InvalidateDeviceRefreshAsync(dc, [deviceSyncId], ct, payloadGroups);

    /// <summary>
    /// Preserve multiple changed device sync IDs instead of collapsing them to the first row.
    /// </summary>
    public static async Task InvalidateDeviceRefreshAsync(
        DataContext dc,
        IEnumerable<long> deviceSyncIds,
        CancellationToken ct,
        params IEnumerable<IClassCode>[] payloadGroups)
    {
        var targets = new RefreshCacheTargets();
        foreach (var deviceSyncId in deviceSyncIds)
            AddPositive(targets.DeviceSyncIds, deviceSyncId);
        foreach (var payloadGroup in payloadGroups)
            AddPayload(targets, payloadGroup);
        await ResolveLocalIdsAsync(dc, targets, ct);
        Invalidate(targets);
    }

    /// <summary>
    /// A null payload is treated as empty and null elements are skipped. Each node the walker
    /// visits matches at most one branch of the if/else chain, so it lands in a single sync-ID set.
    /// </summary>
    private static void AddPayload<T>(RefreshCacheTargets targets, IEnumerable<T>? values)
        where T : IClassCode
    {
        values ??= Array.Empty<T>();
        foreach (var value in values)
        {
            if (value is null)
                continue;
            DataModelWalker.Walk(
                value,
                (dto, _) =>
                {
                    // DTO Ids are recorded as sync IDs, never as local IDs, and only when greater
                    // than zero. ResolveLocalIdsAsync maps them to local rows later.
                    if (dto is SR_DTO { Id: > 0L } sr)
                        targets.CaseSyncIds.Add(sr.Id);
                    else if (dto is WT_DTO { Id: > 0L } wt)
                        targets.WorkTicketSyncIds.Add(wt.Id);
                    else if (dto is Device_DTO { Id: > 0L } device)
                        targets.DeviceSyncIds.Add(device.Id);
                    else if (dto is ImmsTask_DTO { Id: > 0L } task)
                        targets.TaskSyncIds.Add(task.Id);
                    else if (dto is User_DTO { Id: > 0L } user)
                        targets.UserSyncIds.Add(user.Id);
                    // Returns true for every visited node, whatever its type.
                    return true;
                });
        }
    }

    /// <summary>
    /// The steps run in this order because later steps read sets filled by earlier ones. Tasks add
    /// cases and devices, tasks then add work tickets, and work tickets finally add their cases.
    /// Example: task sync ID 500 resolves to task 12 with SrId 7 and DeviceId 3. A TaskWT row links
    /// task 12 to work ticket 9, and work ticket 9's SrId adds case 7 again, which the set ignores.
    /// Each query runs per chunk and checks cancellation before it starts.
    /// </summary>
    private static async Task ResolveLocalIdsAsync(DataContext dc, RefreshCacheTargets targets, CancellationToken ct)
    {
        if (targets.CaseSyncIds.Count != 0)
        {
            foreach (var chunk in targets.CaseSyncIds.Chunk())
            {
                ct.ThrowIfCancellationRequested();
                // Rows with a null SyncId are excluded, and sync IDs with no local row add
                // nothing.
                var ids = await dc.Set<SR>()
                    .Where(it => it.SyncId.HasValue && chunk.Contains(it.SyncId.Value))
                    .Select(it => it.Id)
                    .ToListAsync(ct);
                AddRange(targets.CaseIds, ids);
            }
        }

        if (targets.WorkTicketSyncIds.Count != 0)
        {
            foreach (var chunk in targets.WorkTicketSyncIds.Chunk())
            {
                ct.ThrowIfCancellationRequested();
                var ids = await dc.Set<WT>()
                    .Where(it => it.SyncId.HasValue && chunk.Contains(it.SyncId.Value))
                    .Select(it => it.Id)
                    .ToListAsync(ct);
                AddRange(targets.WorkTicketIds, ids);
            }
        }

        if (targets.DeviceSyncIds.Count != 0)
        {
            foreach (var chunk in targets.DeviceSyncIds.Chunk())
            {
                ct.ThrowIfCancellationRequested();
                var ids = await dc.Set<Device>()
                    .Where(it => it.SyncId.HasValue && chunk.Contains(it.SyncId.Value))
                    .Select(it => it.Id)
                    .ToListAsync(ct);
                AddRange(targets.DeviceIds, ids);
            }
        }

        // Tasks are looked up both by sync ID and by local ID, and each returns its own ID with
        // its optional case and device foreign keys.
        if (targets.TaskSyncIds.Count != 0 || targets.TaskIds.Count != 0)
        {
            var tasks = new List<(long TaskId, long? CaseId, long? DeviceId)>();
            foreach (var chunk in targets.TaskSyncIds.Chunk())
            {
                ct.ThrowIfCancellationRequested();
                tasks.AddRange(await dc.Set<ImmsTask>()
                    .Where(it => it.SyncId.HasValue && chunk.Contains(it.SyncId.Value))
                    .Select(it => new ValueTuple<long, long?, long?>(it.Id, it.SrId, it.DeviceId))
                    .ToListAsync(ct));
            }
            foreach (var chunk in targets.TaskIds.Chunk())
            {
                ct.ThrowIfCancellationRequested();
                tasks.AddRange(await dc.Set<ImmsTask>()
                    .Where(it => chunk.Contains(it.Id))
                    .Select(it => new ValueTuple<long, long?, long?>(it.Id, it.SrId, it.DeviceId))
                    .ToListAsync(ct));
            }
            // Rows are buffered in the list first, so TaskIds is not modified while its chunks are
            // still being enumerated above. A null or non-positive case or device ID is dropped.
            foreach (var task in tasks)
            {
                targets.TaskIds.Add(task.TaskId);
                AddPositive(targets.CaseIds, task.CaseId);
                AddPositive(targets.DeviceIds, task.DeviceId);
            }
        }

        if (targets.TaskIds.Count != 0)
        {
            foreach (var chunk in targets.TaskIds.Chunk())
            {
                ct.ThrowIfCancellationRequested();
                // Only link rows where both TaskId and WtId are present contribute a work ticket
                // ID.
                var workTicketIds = await dc.Set<TaskWT>()
                    .Where(it => it.TaskId.HasValue && chunk.Contains(it.TaskId.Value) && it.WtId.HasValue)
                    .Select(it => it.WtId!.Value)
                    .ToListAsync(ct);
                AddRange(targets.WorkTicketIds, workTicketIds);
            }
        }

        if (targets.WorkTicketIds.Count != 0)
        {
            // Read the SR foreign key explicitly instead of relying on a materialised navigation.
            foreach (var chunk in targets.WorkTicketIds.Chunk())
            {
                ct.ThrowIfCancellationRequested();
                // Work tickets with no SrId contribute no case.
                var caseIds = await dc.Set<WT>()
                    .Where(it => chunk.Contains(it.Id) && it.SrId.HasValue)
                    .Select(it => it.SrId!.Value)
                    .ToListAsync(ct);
                AddRange(targets.CaseIds, caseIds);
            }
        }
    }

    /// <summary>
    /// Exact keys are removed straight away. Prefix and set scans are only queued, so each cache is
    /// walked once at the end instead of once per ID.
    /// </summary>
    private static void Invalidate(RefreshCacheTargets targets)
    {
        var local = SessionMemoryCache.Default;
        var user = SessionMemoryCache.User;
        var localScan = new CacheScanBatch();
        var userScan = new CacheScanBatch();

        foreach (var caseId in targets.CaseIds)
        {
            RemoveExact(local, typeof(CaseQueries), nameof(CaseQueries.GetCaseAsync), caseId);
            RemoveExact(local, typeof(CaseQueries), nameof(CaseQueries.GetCaseWithContractAsync), caseId);
            RemoveExact(local, typeof(CaseQueries), nameof(CaseQueries.GetCaseWithCustomFieldsAsync), caseId);
            RemoveExact(local, typeof(CaseQueries), nameof(CaseQueries.GetCaseTaskCountAsync), caseId);
            RemoveExact(local, typeof(CaseQueries), nameof(CaseQueries.GetCaseWorkTicketCountAsync), caseId);
            RemoveExact(local, typeof(CaseQueries), nameof(CaseQueries.GetCaseUpdateAttachmentsCountAsync), caseId);
            // Other-task lists are keyed by case and possibly further segments, so this uses an ID
            // prefix rather than an exact key.
            localScan.AddIdPrefix(typeof(CaseQueries), nameof(CaseQueries.GetOtherTasksAsync), caseId);

            RemoveExact(local, typeof(CaseAction), "GetCaseAsync", caseId);
            RemoveExact(local, typeof(CaseAction), nameof(CaseAction.GetTaskSetTemplateIdAsync), caseId);
            RemoveExact(local, typeof(CaseCustomFieldsEntity), "GetCaseCustomFieldValuesAsync", caseId);
            RemoveExact(local, typeof(CaseTransitionUtils), "GetCaseAsync", caseId);
            RemoveExact(local, typeof(FormActionManager), "GetCaseAsync", caseId);
            RemoveTitle(local, typeof(SR), caseId);
            RemoveCaseAutomaticTransitionCaches(local, typeof(GetCaseAutomaticTransitionAfterDeviceTaskUpdateAction), caseId);
            RemoveCaseAutomaticTransitionCaches(local, typeof(GetCaseAutomaticTransitionAfterPmTaskUpdateAction), caseId);
        }

        // The state list is not per case, so any case change clears every GetSrStatesAsync entry
        // through one method prefix.
        if (targets.CaseIds.Count != 0)
            localScan.AddMethodPrefix(typeof(CaseQueries), nameof(CaseQueries.GetSrStatesAsync));

        foreach (var workTicketId in targets.WorkTicketIds)
        {
            RemoveExact(local, typeof(WorkTicketQueries), nameof(WorkTicketQueries.GetWorkTicketAsync), workTicketId);
            localScan.AddIdPrefix(typeof(WorkTicketQueries), nameof(WorkTicketQueries.GetOtherTasksAsync), workTicketId);
            RemoveExact(local, typeof(WorkTicketActionManager), "GetWorkTicketCaseIdAsync", workTicketId);
            RemoveTitle(local, typeof(WT), workTicketId);
        }

        if (targets.WorkTicketIds.Count != 0)
        {
            // Task-count and attachment-count entries can cover several work tickets, so a set
            // scan matches any key segment that parses to one of the changed IDs.
            localScan.AddSetScan(typeof(WorkTicketQueries), nameof(WorkTicketQueries.GetWorkTicketsTaskCountAsync), targets.WorkTicketIds);
            localScan.AddSetScan(typeof(WorkTicketQueries), nameof(WorkTicketQueries.GetWorkTicketUpdateAttachmentsCountAsync), targets.WorkTicketIds);
            localScan.AddMethodPrefix(typeof(WorkTicketQueries), nameof(WorkTicketQueries.GetWtStatesAsync));
        }

        // Calendar projections list both cases and work tickets, so a change to either clears all
        // three calendar method prefixes.
        if (targets.CaseIds.Count != 0 || targets.WorkTicketIds.Count != 0)
        {
            localScan.AddMethodPrefix(typeof(GetCalendarModelAction), "GetActivitiesAsync");
            localScan.AddMethodPrefix(typeof(GetCalendarModelAction), "GetCasesAsync");
            localScan.AddMethodPrefix(typeof(GetCalendarModelAction), "GetWorkTicketsAsync");
        }

        foreach (var deviceId in targets.DeviceIds)
        {
            RemoveExact(local, typeof(DeviceQueries), nameof(DeviceQueries.GetDeviceAsync), deviceId);
            RemoveExact(local, typeof(DeviceQueries), nameof(DeviceQueries.GetDeviceLastStatusUpdateAsync), deviceId);
            RemoveExact(local, typeof(DeviceQueries), nameof(DeviceQueries.GetDeviceTerminationAsync), deviceId);
            RemoveExact(local, typeof(DeviceQueries), nameof(DeviceQueries.GetDeviceConnectionsCountAsync), deviceId);
            RemoveExact(local, typeof(DeviceContractQueries), nameof(DeviceContractQueries.GetContractIdsAsync), deviceId);
            RemoveExact(local, typeof(DeviceContractQueries), nameof(DeviceContractQueries.GetContractsAsync), deviceId);
            RemoveExact(local, typeof(DeviceBaseCustomFieldsEntity), "GetDeviceCustomFieldValuesAsync", deviceId);
            RemoveExact(local, typeof(DeviceAction), "GetDeviceWithDetailsAsync", deviceId);
            RemoveExact(local, typeof(DeviceAction), "GetDeviceActiveContractsAsync", deviceId);
            RemoveExact(local, typeof(DeviceAction), nameof(DeviceAction.GetDeviceAsync), deviceId);
            RemoveExact(local, typeof(DeviceAction), "GetSrTaskRuleDeviceTaskSetTemplatesAsync", deviceId);
            RemoveExact(local, typeof(DeviceActionManager), "GetPmTasksAsync", deviceId);
            RemoveExact(local, typeof(DeviceSelectAssetViewModel), "GetSelectableAssetsAsync", deviceId);
            localScan.AddIdPrefix(typeof(GetDeviceWorkflowModelAction), "GetOtherDeviceTasksAsync", deviceId);
            RemoveTitle(local, typeof(Device), deviceId);
        }

        if (targets.DeviceIds.Count != 0)
        {
            // Removes the GetContractsAsync key built without an ID, in addition to the per-device
            // keys removed in the loop above.
            local.Remove(CacheKey.For(typeof(DeviceContractQueries), nameof(DeviceContractQueries.GetContractsAsync)));
            localScan.AddMethodPrefix(typeof(DeviceQueries), nameof(DeviceQueries.GetSelectedDeviceIdsInHierarchyAsync));
            localScan.AddSetScan(typeof(DeviceAction), "GetMachineIdsAsync", targets.DeviceIds);
            localScan.AddSetScan(typeof(DeviceAction), "GetTaskTemplatesWithoutTaskSetTemplateAsync", targets.DeviceIds);
            localScan.AddSetScan(typeof(CaseUpdateViewModel), "GetDevicesAsync", targets.DeviceIds);
            localScan.AddSetScan(typeof(GetDeviceBulkActionModelAction), "GetDevicesAsync", targets.DeviceIds);
            localScan.AddSetScan(typeof(GetDeviceBulkActionModelAction), "GetDeviceStateUpdatesAsync", targets.DeviceIds);
            localScan.AddSetScan(typeof(GetDeviceBulkActionModelAction), "GetTasksAsync", targets.DeviceIds);
            localScan.AddSetScan(typeof(GetDeviceBulkActionModelAction), "GetIncompletePmTasksAsync", targets.DeviceIds);
            localScan.AddMethodPrefix(typeof(DeviceListViewModel), "GetDeviceStatesAsync");
            localScan.AddMethodPrefix(typeof(DeviceListViewModel), "GetDeviceTypesAsync");
        }

        // Task entries are cleared by local task ID, which includes tasks found through payload
        // sync IDs.
        foreach (var taskId in targets.TaskIds)
            RemoveExact(local, typeof(DeviceTaskAction), "GetDeviceTaskAsync", taskId);

        foreach (var userSyncId in targets.UserSyncIds)
        {
            // User entries are keyed by sync ID and live in the user cache, so no local-ID lookup
            // is needed. Contract variants may carry extra key segments, so they use ID-prefix
            // scans.
            RemoveExact(user, typeof(UserQueries), nameof(UserQueries.GetUserForSyncIdAsync), userSyncId);
            userScan.AddIdPrefix(typeof(UserQueries), nameof(UserQueries.GetUserForSyncIdContractAsync), userSyncId);
            userScan.AddIdPrefix(typeof(UserQueries), nameof(UserQueries.GetUserForSyncIdContractsAsync), userSyncId);
        }

        // The default cache and the user cache are scanned separately, each with only its own
        // queued patterns.
        localScan.RemoveFrom(local);
        userScan.RemoveFrom(user);
    }

    /// <summary>
    /// Automatic transition checks are keyed by case, so clear their caller-specific entry points for the case.
    /// </summary>
    private static void RemoveCaseAutomaticTransitionCaches(ISessionMemoryCache cache, Type type, long caseId)
    {
        // The same six method names are cleared for each caller type passed in, all keyed by the
        // one case ID.
        RemoveExact(cache, type, "GetWorkTicketStatesAsync", caseId);
        RemoveExact(cache, type, "GetTaskStatusAsync", caseId);
        RemoveExact(cache, type, "HasStartedPmTasksAsync", caseId);
        RemoveExact(cache, type, "HasFailedPmTasksWithNoFollowupAsync", caseId);
        RemoveExact(cache, type, "GetFormTasksAsync", caseId);
        RemoveExact(cache, type, "GetCaseForAutoTransitionAsync", caseId);
    }

    private static void RemoveExact(ISessionMemoryCache cache, Type type, string action, long id)
        => cache.Remove(CacheKey.For(type, action, id));

    private static void RemoveTitle(ISessionMemoryCache cache, Type type, long id)
        => cache.Remove(CacheKey.For(type, "Title", id));

    /// <summary>
    /// Accepts only values above zero. Null, 0 and -5 are all ignored.
    /// </summary>
    private static void AddPositive(HashSet<long> values, long? value)
    {
        if (value is > 0)
            values.Add(value.Value);
    }

    private static void AddRange(HashSet<long> target, IEnumerable<long> values)
    {
        foreach (var value in values)
            AddPositive(target, value);
    }

    /// <summary>
    /// Collects three kinds of key patterns and applies them together in a single RemoveWhere call.
    /// </summary>
    private sealed class CacheScanBatch
    {
        private readonly List<string> methodPrefixes = [];
        private readonly List<string> idPrefixes = [];
        private readonly List<(string Prefix, ISet<long> Ids)> setScans = [];

        public void AddMethodPrefix(Type type, string action)
            => methodPrefixes.Add(CacheKey.For(type, action));

        public void AddIdPrefix(Type type, string action, long id)
            => idPrefixes.Add(CacheKey.For(type, action, id));

        public void AddSetScan(Type type, string action, ISet<long> ids)
        {
            // An empty ID set could never match, so it is not queued.
            if (ids.Count == 0)
                return;
            setScans.Add((CacheKey.For(type, action), ids));
        }

        public void RemoveFrom(ISessionMemoryCache cache)
        {
            // When nothing is queued, the cache is not scanned at all.
            if (methodPrefixes.Count == 0 && idPrefixes.Count == 0 && setScans.Count == 0)
                return;
            // Keys that are not strings are never removed by a scan.
            cache.RemoveWhere(key => key is string text && Matches(text));
        }

        private bool Matches(string text)
        {
            foreach (var prefix in methodPrefixes)
            {
                // A method prefix matches any key that starts with it, whatever follows.
                if (text.StartsWith(prefix, StringComparison.Ordinal))
                    return true;
            }

            foreach (var prefix in idPrefixes)
            {
                if (!text.StartsWith(prefix, StringComparison.Ordinal))
                    continue;
                // The prefix must be the whole key or be followed by ':'. A key that only
                // continues the prefix's last token, such as a longer number, is rejected.
                if (text.Length == prefix.Length || text[prefix.Length] == ':')
                    return true;
            }

            foreach (var (prefix, ids) in setScans)
            {
                if (!text.StartsWith(prefix, StringComparison.Ordinal))
                    continue;
                // The text after the prefix is split on ':' and any segment that parses as a long
                // in the set counts as a match. For example, a suffix ":4:17" gives segments "",
                // "4" and "17". The empty one fails to parse, and 17 matches if the set holds 17.
                var suffix = text.AsSpan(prefix.Length);
                foreach (var range in suffix.Split(':'))
                {
                    if (long.TryParse(suffix[range], out var value) && ids.Contains(value))
                        return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Nine hash sets hold the sync IDs gathered from the inputs and the local IDs resolved from
    /// them. The sets drop duplicates, so an ID reached several ways is invalidated only once.
    /// </summary>
    private sealed class RefreshCacheTargets
    {
        public HashSet<long> CaseIds { get; } = [];
        public HashSet<long> CaseSyncIds { get; } = [];
        public HashSet<long> WorkTicketIds { get; } = [];
        public HashSet<long> WorkTicketSyncIds { get; } = [];
        public HashSet<long> DeviceIds { get; } = [];
        public HashSet<long> DeviceSyncIds { get; } = [];
        public HashSet<long> TaskIds { get; } = [];
        public HashSet<long> TaskSyncIds { get; } = [];
        public HashSet<long> UserSyncIds { get; } = [];
    }
}
