/*
 * Re-downloads one case with its updates and form tasks, and imports them in a single data import.
 * A pending-update guard can reject the import because related local work changed after the
 * refresh began. The guard is built with ExcludedServerUpdateJobIds, and ImportedData tells the
 * caller whether the import actually ran.
 */
using System.Diagnostics;

namespace LordaLin.Imms.Actions.Network;

public sealed class CaseErrorProcessorRefreshNetworkAction : AbstractNetworkAction
{
    private const string TypeName = nameof(CaseErrorProcessorRefreshNetworkAction);

    private readonly Microsoft.Extensions.Logging.ILogger logger = Logging.GetLogger<CaseErrorProcessorRefreshNetworkAction>();
    private DateTime? refreshStartedAt;

    public long CaseId { get; init; }
    public ISet<long> ExcludedServerUpdateJobIds { get; init; } = new HashSet<long>();

    /// <summary>
    /// Reset to false at the start of each Execute and set true only after RunImport completes, so
    /// a rejection or an exception leaves it false.
    /// </summary>
    internal bool ImportedData { get; private set; }

    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);
        ImportedData = false;
        ct.ThrowIfCancellationRequested();
        var totalWatch = Stopwatch.StartNew();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var stepWatch = Stopwatch.StartNew();
        // The start time is fixed on the first Execute call and reused by later calls on this
        // instance, so the guard always compares against that first moment.
        var refreshStartedAt = this.refreshStartedAt ??= DateTime.Now;
        var importGuard = new PendingServerUpdateImportGuard(refreshStartedAt, ExcludedServerUpdateJobIds);
        var srIds = new HashSet<long> { CaseId };
        var caseResult = await client.SR.AllEntities(null, srIds, null, null, null, true, ct);
        var updatesResult = await client.SRUpdate.Entities(null, srIds, null, null, null, true, ct);
        var formTasksResult = await client.SRFormTask.Entities(null, srIds, null, null, true, ct);

        var di = DataImport.NewDataModelImport(dc)
            .RunBeforeImport(async (dc, ct) =>
            {
                await importGuard.ThrowIfCaseImportShouldBeSkippedAsync(dc, CaseId, null, null, null, ct);
                await caseResult.RemoveEssentialSrRelationsAsync(dc, ct);
            })
            .AddRange(caseResult.Content!.Data!, ct)
            .AddRange(updatesResult.Content!.Data!, ct)
            .AddRange(formTasksResult.Content!.Data!, ct)
            .Build(ct);
        logger.LogInformation("Import created. Elapsed: {Elapsed}", stepWatch.Elapsed);
        try
        {
            await di.RunImport(dc, ct);
        }
        catch (PendingServerUpdateImportRejectedException)
        {
            // A rejection is treated as an expected outcome. It is logged, ImportedData stays
            // false, and the completion log is not written.
            logger.LogInformation("{TypeName} skipped import because related local work changed after the refresh started", TypeName);
            return;
        }
        ImportedData = true;

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
    }
}
