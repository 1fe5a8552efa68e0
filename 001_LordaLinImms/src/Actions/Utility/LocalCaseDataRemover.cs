/*
 * Deletes a set of cases (SR rows) and every dependent row listed here from the local database.
 * There are two strategies. A small id set is filtered in memory with Contains predicates. A
 * larger set is first copied into a temporary table, and each delete then joins against it. Both
 * strategies build the same 26 named delete steps in the same order, with the dependent tables
 * first and SR last. A shared runner then executes the steps and times them. The delete lambdas
 * are deferred, so nothing runs until the runner invokes each one.
 */
using System.Diagnostics;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SRUpdate = LordaLin.Imms.Data.Entities.SRUpdate;

namespace LordaLin.Imms.Actions.Utility;

public static class LocalCaseDataRemover
{
    /// <summary>
    /// The runner is given this template for per-step log lines; Count is presumably the int that
    /// each delete step returns.
    /// </summary>
    private const string SlowDeleteLogTemplate =
        "{Count} {EntityName}(s) deleted. Time Elapsed: {Elapsed}";

    /// <summary>
    /// Passed to the runner together with the template; it is the cutoff the runner weighs each
    /// step's duration against.
    /// </summary>
    private static readonly TimeSpan LoggingThreshold = TimeSpan.FromSeconds(5);
    private static readonly ILogger Logger = Logging.GetLogger(typeof(LocalCaseDataRemover));

    /// <summary>
    /// Null dc throws at once. A null or empty caseIds returns without logging or touching the
    /// database. Exceptions from a delete step propagate to the caller.
    /// </summary>
    public static async Task Remove(
        DataContext dc,
        HashSet<long> caseIds,
        CancellationToken ct
    )
    {
        ArgumentNullException.ThrowIfNull(dc);
        if (caseIds == null || caseIds.Count == 0)
        {
            return;
        }

        Logger.LogInformation("Removing {Count} cases", caseIds.Count);

        var typeName = nameof(LocalCaseDataRemover);
        // The foreign-key setting is only read and logged. The delete order below does not depend
        // on it, because dependents are always removed before SR.
        var fkEnabled = await dc.AreForeignKeysEnabledAsync(ct);
        Logger.LogInformation("{TypeName} foreign_keys are {Enabled}", typeName, fkEnabled);

        // Declared outside the branch so that the finally block in the large-set path can reach
        // it.
        TempTableScope? caseScope = null;

        var totalWatch = Stopwatch.StartNew();
        // Handed to the runner, which uses it to time individual steps; totalWatch measures the
        // whole removal.
        var stepWatch = Stopwatch.StartNew();
        // Sets at or below the chunk size use the direct Contains path. For example, a set of
        // exactly SqliteInChunkSize ids stays on this path, and one more id switches to the
        // temp-table path.
        if (caseIds.Count <= AppConstants.SqliteInChunkSize)
        {
            await DeleteOperationRunner.ExecuteAsync(
                Logger,
                LoggingThreshold,
                SlowDeleteLogTemplate,
                GetEntityOperations(dc, caseIds, ct),
                stepWatch,
                false
            );
        }
        else
        {
            Logger.LogInformation(
                "Using temp table deletes for {Count} cases",
                caseIds.Count
            );
            // Creates the temporary table filled with every id in caseIds. The join-based steps
            // below read from it instead of receiving the ids inline.
            caseScope = await dc.CreateTempTableScopeAsync(
                "TempDelete_CaseIds",
                caseIds,
                ct
            );
            // The try/finally disposes the temporary table scope even when a delete step throws or
            // ct is cancelled.
            try
            {
                await DeleteOperationRunner.ExecuteAsync(
                    Logger,
                    LoggingThreshold,
                    SlowDeleteLogTemplate,
                    GetEntityOperations(dc, caseScope, ct),
                    stepWatch,
                    false
                );
            }
            finally
            {
                if (caseScope != null)
                {
                    await caseScope.DisposeAsync();
                }
            }
        }

        // Reached only when every step completed without throwing.
        Logger.LogInformation(
            "Total time elapsed: {Elapsed} to remove {Count} cases",
            totalWatch.Elapsed,
            caseIds.Count
        );
    }

    /// <summary>
    /// Builds the direct-filter steps. Each lambda captures caseIds, so the set must not change
    /// until the runner has finished invoking them. Entries with a nullable SrId test for null
    /// before calling Value, which leaves rows with no case untouched. DeviceIssue,
    /// InitialDeviceIssue and SRSubscriptionMobile compare SrId directly, with no null test.
    /// </summary>
    private static List<(string EntityName, Func<Task<int>> Delete)> GetEntityOperations(
        DataContext dc,
        HashSet<long> caseIds,
        CancellationToken ct
    )
    {
        // The capacity of 26 equals the entry count. SR comes last so that no dependent row still
        // points at a case when the case row itself is deleted.
        return new List<(string, Func<Task<int>>)>(26)
        {
            // Remove Single Key Foreign Dependencies
            (
                "BillOfMaterial",
                () =>
                    dc.Set<BillOfMaterial>()
                        .Where(it => it.SrId != null && caseIds.Contains(it.SrId.Value))
                        .ExecuteDeleteWithBackoffAsync(ct)
            ),
            (
                "SRLink",
                () =>
                    dc.Set<SRLink>()
                        .Where(it =>
                            (it.FromId != null && caseIds.Contains(it.FromId.Value))
                            || (it.ToId != null && caseIds.Contains(it.ToId.Value))
                        )
                        .ExecuteDeleteWithBackoffAsync(ct)
            ),
            (
                "DeviceIssue",
                () =>
                    dc.Set<DeviceIssue>()
                        .Where(it => caseIds.Contains(it.SrId))
                        .ExecuteDeleteWithBackoffAsync(ct)
            ),
            (
                "InitialDeviceIssue",
                () =>
                    dc.Set<InitialDeviceIssue>()
                        .Where(it => caseIds.Contains(it.SrId))
                        .ExecuteDeleteWithBackoffAsync(ct)
            ),
            (
                "AssetIssue",
                () =>
                    dc.Set<AssetIssue>()
                        .Where(it => it.SrId != null && caseIds.Contains(it.SrId.Value))
                        .ExecuteDeleteWithBackoffAsync(ct)
            ),
            (
                "SRAssignee",
                () =>
                    dc.Set<SRAssignee>()
                        .Where(it => it.SrId != null && caseIds.Contains(it.SrId.Value))
                        .ExecuteDeleteWithBackoffAsync(ct)
            ),
            (
                "SRAttributeChoice",
                () =>
                    dc.Set<SRAttributeChoice>()
                        .Where(it => it.SrId != null && caseIds.Contains(it.SrId.Value))
                        .ExecuteDeleteWithBackoffAsync(ct)
            ),
            (
                "SRAttributeDatetime",
                () =>
                    dc.Set<SRAttributeDatetime>()
                        .Where(it => it.SrId != null && caseIds.Contains(it.SrId.Value))
                        .ExecuteDeleteWithBackoffAsync(ct)
            ),
            (
                "SRAttributeDouble",
                () =>
                    dc.Set<SRAttributeDouble>()
                        .Where(it => it.SrId != null && caseIds.Contains(it.SrId.Value))
                        .ExecuteDeleteWithBackoffAsync(ct)
            ),
            (
                "SRAttributeFile",
                () =>
                    dc.Set<SRAttributeFile>()
                        .Where(it => it.SrId != null && caseIds.Contains(it.SrId.Value))
                        .ExecuteDeleteWithBackoffAsync(ct)
            ),
            (
                "SRAttributeLong",
                () =>
                    dc.Set<SRAttributeLong>()
                        .Where(it => it.SrId != null && caseIds.Contains(it.SrId.Value))
                        .ExecuteDeleteWithBackoffAsync(ct)
            ),
            (
                "SRAttributeString",
                () =>
                    dc.Set<SRAttributeString>()
                        .Where(it => it.SrId != null && caseIds.Contains(it.SrId.Value))
                        .ExecuteDeleteWithBackoffAsync(ct)
            ),
            (
                "SRSymptom",
                () =>
                    dc.Set<SRSymptom>()
                        .Where(it => it.SrId != null && caseIds.Contains(it.SrId.Value))
                        .ExecuteDeleteWithBackoffAsync(ct)
            ),
            (
                "SRHistory",
                () =>
                    dc.Set<SRHistory>()
                        .Where(it => it.SrId != null && caseIds.Contains(it.SrId.Value))
                        .ExecuteDeleteWithBackoffAsync(ct)
            ),
            (
                "SRSubscriptionMobile",
                () =>
                    dc.Set<SRSubscriptionMobile>()
                        .Where(it => caseIds.Contains(it.SrId))
                        .ExecuteDeleteWithBackoffAsync(ct)
            ),
            (
                "SRSubscription",
                () =>
                    dc.Set<SRSubscription>()
                        .Where(it => it.SrId != null && caseIds.Contains(it.SrId.Value))
                        .ExecuteDeleteWithBackoffAsync(ct)
            ),
            (
                "SRInitialSymptom",
                () =>
                    dc.Set<SRInitialSymptom>()
                        .Where(it => it.SrId != null && caseIds.Contains(it.SrId.Value))
                        .ExecuteDeleteWithBackoffAsync(ct)
            ),
            (
                "Invoice",
                () =>
                    dc.Set<Invoice>()
                        .Where(it => it.SrId != null && caseIds.Contains(it.SrId.Value))
                        .ExecuteDeleteWithBackoffAsync(ct)
            ),
            (
                "BenchmarkTime",
                () =>
                    dc.Set<BenchmarkTime>()
                        .Where(it => it.SrId != null && caseIds.Contains(it.SrId.Value))
                        .ExecuteDeleteWithBackoffAsync(ct)
            ),
            (
                "WorkFormData",
                () =>
                    dc.Set<WorkFormData>()
                        .Where(it => it.SrId != null && caseIds.Contains(it.SrId.Value))
                        .ExecuteDeleteWithBackoffAsync(ct)
            ),
            (
                "Activity",
                () =>
                    dc.Set<Activity>()
                        .Where(it => it.SrId != null && caseIds.Contains(it.SrId.Value))
                        .ExecuteDeleteWithBackoffAsync(ct)
            ),
            (
                "SRUpdate",
                () =>
                    dc.Set<SRUpdate>()
                        .Where(it => it.SrId != null && caseIds.Contains(it.SrId.Value))
                        .ExecuteDeleteWithBackoffAsync(ct)
            ),
            (
                "WT",
                () =>
                    dc.Set<WT>()
                        .Where(it => it.SrId != null && caseIds.Contains(it.SrId.Value))
                        .ExecuteDeleteWithBackoffAsync(ct)
            ),
            (
                "SRStateUpdateRecord",
                () =>
                    dc.Set<SRStateUpdateRecord>()
                        .Where(it => it.SrId != null && caseIds.Contains(it.SrId.Value))
                        .ExecuteDeleteWithBackoffAsync(ct)
            ),
            (
                "ImmsTask",
                () =>
                    dc.Set<ImmsTask>()
                        .Where(it => it.SrId != null && caseIds.Contains(it.SrId.Value))
                        .ExecuteDeleteWithBackoffAsync(ct)
            ),
            (
                "SR",
                () =>
                    dc.Set<SR>().Where(it => caseIds.Contains(it.Id)).ExecuteDeleteWithBackoffAsync(ct)
            ),
        };
    }

    /// <summary>
    /// Builds the temp-table steps, in the same order and with the same entity names as the other
    /// overload. Column names are passed as strings, so renaming an entity property means updating
    /// the matching string here. The steps depend on caseScope staying undisposed until the runner
    /// has run them all, which Remove guarantees by disposing the scope only in its finally block.
    /// </summary>
    private static List<(string EntityName, Func<Task<int>> Delete)> GetEntityOperations(
        DataContext dc,
        TempTableScope caseScope,
        CancellationToken ct
    )
    {
        return new List<(string, Func<Task<int>>)>(26)
        {
            // Remove Single Key Foreign Dependencies
            ("BillOfMaterial", () => caseScope.DeleteViaJoinAsync<BillOfMaterial>(dc, "SrId", ct)),
            (
                "SRLink",
                () => caseScope.DeleteViaJoinAnyAsync<SRLink>(dc, ["FromId", "ToId"], ct)
            ),
            ("DeviceIssue", () => caseScope.DeleteViaJoinAsync<DeviceIssue>(dc, "SrId", ct)),
            (
                "InitialDeviceIssue",
                () => caseScope.DeleteViaJoinAsync<InitialDeviceIssue>(dc, "SrId", ct)
            ),
            ("AssetIssue", () => caseScope.DeleteViaJoinAsync<AssetIssue>(dc, "SrId", ct)),
            ("SRAssignee", () => caseScope.DeleteViaJoinAsync<SRAssignee>(dc, "SrId", ct)),
            (
                "SRAttributeChoice",
                () => caseScope.DeleteViaJoinAsync<SRAttributeChoice>(dc, "SrId", ct)
            ),
            (
                "SRAttributeDatetime",
                () => caseScope.DeleteViaJoinAsync<SRAttributeDatetime>(dc, "SrId", ct)
            ),
            (
                "SRAttributeDouble",
                () => caseScope.DeleteViaJoinAsync<SRAttributeDouble>(dc, "SrId", ct)
            ),
            ("SRAttributeFile", () => caseScope.DeleteViaJoinAsync<SRAttributeFile>(dc, "SrId", ct)),
            ("SRAttributeLong", () => caseScope.DeleteViaJoinAsync<SRAttributeLong>(dc, "SrId", ct)),
            (
                "SRAttributeString",
                () => caseScope.DeleteViaJoinAsync<SRAttributeString>(dc, "SrId", ct)
            ),
            ("SRSymptom", () => caseScope.DeleteViaJoinAsync<SRSymptom>(dc, "SrId", ct)),
            ("SRHistory", () => caseScope.DeleteViaJoinAsync<SRHistory>(dc, "SrId", ct)),
            (
                "SRSubscriptionMobile",
                () => caseScope.DeleteViaJoinAsync<SRSubscriptionMobile>(dc, "SrId", ct)
            ),
            ("SRSubscription", () => caseScope.DeleteViaJoinAsync<SRSubscription>(dc, "SrId", ct)),
            (
                "SRInitialSymptom",
                () => caseScope.DeleteViaJoinAsync<SRInitialSymptom>(dc, "SrId", ct)
            ),
            ("Invoice", () => caseScope.DeleteViaJoinAsync<Invoice>(dc, "SrId", ct)),
            (
                "BenchmarkTime",
                () => caseScope.DeleteViaJoinAsync<BenchmarkTime>(dc, "SrId", ct)
            ),
            ("WorkFormData", () => caseScope.DeleteViaJoinAsync<WorkFormData>(dc, "SrId", ct)),
            ("Activity", () => caseScope.DeleteViaJoinAsync<Activity>(dc, "SrId", ct)),
            ("SRUpdate", () => caseScope.DeleteViaJoinAsync<SRUpdate>(dc, "SrId", ct)),
            ("WT", () => caseScope.DeleteViaJoinAsync<WT>(dc, "SrId", ct)),
            (
                "SRStateUpdateRecord",
                () => caseScope.DeleteViaJoinAsync<SRStateUpdateRecord>(dc, "SrId", ct)
            ),
            ("ImmsTask", () => caseScope.DeleteViaJoinAsync<ImmsTask>(dc, "SrId", ct)),
            ("SR", () => caseScope.DeleteViaJoinAsync<SR>(dc, "Id", ct)),
        };
    }
}
