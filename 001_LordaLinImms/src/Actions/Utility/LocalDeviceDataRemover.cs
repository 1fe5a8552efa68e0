/*
 * Deletes every locally stored row tied to a set of device ids across twenty entity tables and
 * logs how long it took. Remove picks one of two ways to filter by id. For sets no larger than
 * AppConstants.SqliteInChunkSize it uses LINQ Contains filters. For larger sets it creates a temp
 * table scope from the ids and deletes by join. Both GetEntityOperations overloads return the same
 * twenty named, deferred delete actions in the same order, ending with Device itself. Remove hands
 * that list to DeleteOperationRunner with the logger, threshold, message template and a step
 * stopwatch.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using System.Runtime.InteropServices;
using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;

namespace LordaLin.Imms.Actions.Utility;

/// <summary>
/// Handles removal of local device data from the database
/// </summary>
public static class LocalDeviceDataRemover
{
    /// <summary>
    /// Five-second threshold handed to DeleteOperationRunner together with SlowDeleteLogTemplate,
    /// whose named placeholders are Count, EntityName and Elapsed.
    /// </summary>
    private static readonly TimeSpan LoggingThreshold = TimeSpan.FromSeconds(5);
    private static readonly ILogger Logger = Logging.GetLogger(typeof(LocalDeviceDataRemover));
    private const string SlowDeleteLogTemplate = "{Count} {EntityName} Deleted. Time Elapsed: {Elapsed}";

    /// <summary>
    /// Removes device data from local database
    /// </summary>
    public static async Task Remove(
        DataContext dc,
        HashSet<long> deviceIds,
        CancellationToken ct)
    {
        // A null context throws, but a null or empty id set below counts as nothing to do and
        // returns without logging anything.
        ArgumentNullException.ThrowIfNull(dc);

        if (deviceIds is null || deviceIds.Count == 0)
        {
            return;
        }

        // The count is of distinct ids, since the HashSet has already collapsed any duplicates.
        Logger.LogInformation("Removing {Count} devices", deviceIds.Count);
        // totalWatch spans the whole removal for the final log line, while stepWatch is a separate
        // timer handed to DeleteOperationRunner; both start here.
        var totalWatch = System.Diagnostics.Stopwatch.StartNew();
        var stepWatch = System.Diagnostics.Stopwatch.StartNew();

        // Use simple IN clauses for small sets, temp tables for large sets
        if (deviceIds.Count <= AppConstants.SqliteInChunkSize)
        {
            // On the small path each filter captures the HashSet directly, so with 3 ids every
            // table is filtered on those same 3 values.
            await DeleteOperationRunner.ExecuteAsync(
                Logger,
                LoggingThreshold,
                SlowDeleteLogTemplate,
                GetEntityOperations(dc, deviceIds, ct),
                stepWatch);
        }
        else
        {
            Logger.LogInformation("Using temp table deletes for {Count} devices", deviceIds.Count);

            // await using keeps the scope alive until Remove returns, so it outlives every join
            // delete run below; it is built from deviceIds before any operation is created.
            await using var deviceScope = await dc.CreateTempTableScopeAsync("TempDelete_DeviceIds", deviceIds, ct);

            await DeleteOperationRunner.ExecuteAsync(
                Logger,
                LoggingThreshold,
                SlowDeleteLogTemplate,
                GetEntityOperations(dc, deviceScope, ct),
                stepWatch);
        }

        Logger.LogInformation("Total time elapsed: {Elapsed} to remove {Count} devices", totalWatch.Elapsed, deviceIds.Count);
    }

    /// <summary>
    /// Gets entity deletion operations for simple IN clause approach (small sets)
    /// </summary>
    private static List<(string EntityName, Func<Task<int>> DeleteAction)> GetEntityOperations(DataContext dc, HashSet<long> deviceIds, CancellationToken ct)
    {
        // SetCount fills the list with twenty default (null, null) entries so AsSpan exposes slots
        // 0 to 19 for direct assignment. Every slot must be assigned. Adding a table means raising
        // both the capacity and the count here and in the temp table overload.
        var operations = new List<(string, Func<Task<int>>)>(20);
        CollectionsMarshal.SetCount(operations, 20);
        Span<(string, Func<Task<int>>)> span = CollectionsMarshal.AsSpan(operations);

        // Each lambda builds and runs its query only when invoked, capturing dc, deviceIds and ct.
        // Nullable DeviceId columns are null-checked before the cast to long, so rows with no
        // device never match.
        span[0] = ("DeviceAttributeChoice", () => dc.Set<DeviceAttributeChoice>()
            .Where(it => it.DeviceId != null && deviceIds.Contains((long)it.DeviceId))
            .ExecuteDeleteWithBackoffAsync(ct));
        span[1] = ("DeviceAttributeDatetime", () => dc.Set<DeviceAttributeDatetime>()
            .Where(it => it.DeviceId != null && deviceIds.Contains((long)it.DeviceId))
            .ExecuteDeleteWithBackoffAsync(ct));
        span[2] = ("DeviceAttributeDouble", () => dc.Set<DeviceAttributeDouble>()
            .Where(it => it.DeviceId != null && deviceIds.Contains((long)it.DeviceId))
            .ExecuteDeleteWithBackoffAsync(ct));
        span[3] = ("DeviceAttributeFile", () => dc.Set<DeviceAttributeFile>()
            .Where(it => it.DeviceId != null && deviceIds.Contains((long)it.DeviceId))
            .ExecuteDeleteWithBackoffAsync(ct));
        span[4] = ("DeviceAttributeLong", () => dc.Set<DeviceAttributeLong>()
            .Where(it => it.DeviceId != null && deviceIds.Contains((long)it.DeviceId))
            .ExecuteDeleteWithBackoffAsync(ct));
        span[5] = ("DeviceAttributeString", () => dc.Set<DeviceAttributeString>()
            .Where(it => it.DeviceId != null && deviceIds.Contains((long)it.DeviceId))
            .ExecuteDeleteWithBackoffAsync(ct));
        span[6] = ("DrawingAssembly", () => dc.Set<DrawingAssembly>()
            .Where(it => it.DeviceId != null && deviceIds.Contains((long)it.DeviceId))
            .ExecuteDeleteWithBackoffAsync(ct));
        span[7] = ("DeviceHistory", () => dc.Set<DeviceHistory>()
            .Where(it => it.DeviceId != null && deviceIds.Contains((long)it.DeviceId))
            .ExecuteDeleteWithBackoffAsync(ct));
        // InitialDeviceIssue, DeviceIssue, DeviceConnection and DeviceContract have a plain long
        // DeviceId, so they compare it with no null check or cast.
        span[8] = ("InitialDeviceIssue", () => dc.Set<InitialDeviceIssue>()
            .Where(it => deviceIds.Contains(it.DeviceId))
            .ExecuteDeleteWithBackoffAsync(ct));
        span[9] = ("DeviceIssue", () => dc.Set<DeviceIssue>()
            .Where(it => deviceIds.Contains(it.DeviceId))
            .ExecuteDeleteWithBackoffAsync(ct));
        span[10] = ("SRTaskRuleDevice", () => dc.Set<SRTaskRuleDevice>()
            .Where(it => it.DeviceId != null && deviceIds.Contains((long)it.DeviceId))
            .ExecuteDeleteWithBackoffAsync(ct));
        span[11] = ("DeviceConnection", () => dc.Set<DeviceConnection>()
            .Where(it => deviceIds.Contains(it.DeviceId))
            .ExecuteDeleteWithBackoffAsync(ct));
        span[12] = ("DeviceTask", () => dc.Set<DeviceTask>()
            .Where(it => it.DeviceId != null && deviceIds.Contains((long)it.DeviceId))
            .ExecuteDeleteWithBackoffAsync(ct));
        span[13] = ("PMTask", () => dc.Set<PMTask>()
            .Where(it => it.DeviceId != null && deviceIds.Contains((long)it.DeviceId))
            .ExecuteDeleteWithBackoffAsync(ct));
        // A link is removed if any of its five endpoint columns holds one of the ids, so a link
        // between a removed device and a kept one goes too.
        span[14] = ("DeviceLink", () => dc.Set<DeviceLink>()
            .Where(it => (it.FromPointId != null && deviceIds.Contains((long)it.FromPointId))
                         || (it.ToPointId != null && deviceIds.Contains((long)it.ToPointId))
                         || (it.FromId != null && deviceIds.Contains((long)it.FromId))
                         || (it.ToId != null && deviceIds.Contains((long)it.ToId))
                         || (it.ProviderId != null && deviceIds.Contains((long)it.ProviderId)))
            .ExecuteDeleteWithBackoffAsync(ct));
        span[15] = ("DeviceStateUpdateRecord", () => dc.Set<DeviceStateUpdateRecord>()
            .Where(it => it.DeviceId != null && deviceIds.Contains((long)it.DeviceId))
            .ExecuteDeleteWithBackoffAsync(ct));
        span[16] = ("DeviceUpdate", () => dc.Set<DeviceUpdate>()
            .Where(it => it.DeviceId != null && deviceIds.Contains((long)it.DeviceId))
            .ExecuteDeleteWithBackoffAsync(ct));
        span[17] = ("DeviceContract", () => dc.Set<DeviceContract>()
            .Where(it => deviceIds.Contains(it.DeviceId))
            .ExecuteDeleteWithBackoffAsync(ct));
        span[18] = ("SR", () => dc.Set<SR>()
            .Where(it => it.DeviceId != null && deviceIds.Contains((long)it.DeviceId))
            .ExecuteDeleteWithBackoffAsync(ct));
        // Device rows match on their own Id and sit last in the list, after every table that
        // refers to device ids.
        span[19] = ("Device", () => dc.Set<Device>()
            .Where(it => deviceIds.Contains(it.Id))
            .ExecuteDeleteWithBackoffAsync(ct));

        return operations;
    }

    /// <summary>
    /// Gets entity deletion operations for temp table JOIN approach (large sets)
    /// </summary>
    private static List<(string EntityName, Func<Task<int>> DeleteAction)> GetEntityOperations(
        DataContext dc, 
        TempTableScope deviceScope,
        CancellationToken ct)
    {
        // Must stay in step with the IN clause overload: the same twenty names in the same slots,
        // so both paths cover the same tables in the same order.
        var operations = new List<(string, Func<Task<int>>)>(20);
        CollectionsMarshal.SetCount(operations, 20);
        Span<(string, Func<Task<int>>)> span = CollectionsMarshal.AsSpan(operations);

        // Column names here are plain strings, so renaming an entity property is not caught by the
        // compiler on this path, unlike the lambda filters in the other overload.
        span[0] = ("DeviceAttributeChoice", () => deviceScope.DeleteViaJoinAsync<DeviceAttributeChoice>(dc, "DeviceId", ct));
        span[1] = ("DeviceAttributeDatetime", () => deviceScope.DeleteViaJoinAsync<DeviceAttributeDatetime>(dc, "DeviceId", ct));
        span[2] = ("DeviceAttributeDouble", () => deviceScope.DeleteViaJoinAsync<DeviceAttributeDouble>(dc, "DeviceId", ct));
        span[3] = ("DeviceAttributeFile", () => deviceScope.DeleteViaJoinAsync<DeviceAttributeFile>(dc, "DeviceId", ct));
        span[4] = ("DeviceAttributeLong", () => deviceScope.DeleteViaJoinAsync<DeviceAttributeLong>(dc, "DeviceId", ct));
        span[5] = ("DeviceAttributeString", () => deviceScope.DeleteViaJoinAsync<DeviceAttributeString>(dc, "DeviceId", ct));
        span[6] = ("DrawingAssembly", () => deviceScope.DeleteViaJoinAsync<DrawingAssembly>(dc, "DeviceId", ct));
        span[7] = ("DeviceHistory", () => deviceScope.DeleteViaJoinAsync<DeviceHistory>(dc, "DeviceId", ct));
        span[8] = ("InitialDeviceIssue", () => deviceScope.DeleteViaJoinAsync<InitialDeviceIssue>(dc, "DeviceId", ct));
        span[9] = ("DeviceIssue", () => deviceScope.DeleteViaJoinAsync<DeviceIssue>(dc, "DeviceId", ct));
        span[10] = ("SRTaskRuleDevice", () => deviceScope.DeleteViaJoinAsync<SRTaskRuleDevice>(dc, "DeviceId", ct));
        span[11] = ("DeviceConnection", () => deviceScope.DeleteViaJoinAsync<DeviceConnection>(dc, "DeviceId", ct));
        span[12] = ("DeviceTask", () => deviceScope.DeleteViaJoinAsync<DeviceTask>(dc, "DeviceId", ct));
        span[13] = ("PMTask", () => deviceScope.DeleteViaJoinAsync<PMTask>(dc, "DeviceId", ct));
        // DeleteViaJoinAnyAsync gets the same five DeviceLink columns that the IN clause filter
        // joins with OR.
        span[14] = ("DeviceLink", () => deviceScope.DeleteViaJoinAnyAsync<DeviceLink>(dc, ["FromPointId", "ToPointId", "FromId", "ToId", "ProviderId"], ct));
        span[15] = ("DeviceStateUpdateRecord", () => deviceScope.DeleteViaJoinAsync<DeviceStateUpdateRecord>(dc, "DeviceId", ct));
        span[16] = ("DeviceUpdate", () => deviceScope.DeleteViaJoinAsync<DeviceUpdate>(dc, "DeviceId", ct));
        span[17] = ("DeviceContract", () => deviceScope.DeleteViaJoinAsync<DeviceContract>(dc, "DeviceId", ct));
        span[18] = ("SR", () => deviceScope.DeleteViaJoinAsync<SR>(dc, "DeviceId", ct));
        // Device is joined on Id rather than DeviceId.
        span[19] = ("Device", () => deviceScope.DeleteViaJoinAsync<Device>(dc, "Id", ct));

        return operations;
    }
}
