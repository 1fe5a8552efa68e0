/*
 * Refreshes one work ticket from the server and imports it into the local database unless a guard
 * rejects the import. Execute fetches the ticket with its data and signatures, plus its form
 * tasks. It then builds an import whose before-import step runs the guard and removes the ticket's
 * existing relations, and only then are both result sets added. ImportedData reports whether the
 * import ran to completion.
 */
using LordaLin.Imms.Actions.Helpers;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace LordaLin.Imms.Actions.Network;
public class WorkTicketErrorProcessorRefreshNetworkAction : AbstractNetworkAction
{
    private const string TypeName = nameof(WorkTicketErrorProcessorRefreshNetworkAction);

    private readonly ILogger logger = Logging.GetLogger<WorkTicketErrorProcessorRefreshNetworkAction>();
    /// <summary>
    /// Set on the first Execute and kept, so later calls on the same instance give the guard the
    /// first start time.
    /// </summary>
    private DateTime? refreshStartedAt;

    public long WtId { get; init; }
    public ISet<long> ExcludedServerUpdateJobIds { get; init; } = new HashSet<long>();
    internal bool ImportedData { get; private set; }

    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);

        // Cleared first so a skipped or failed run leaves it false.
        ImportedData = false;
        ct.ThrowIfCancellationRequested();

        Stopwatch totalWatch = Stopwatch.StartNew();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        Stopwatch stepWatch = Stopwatch.StartNew();

        // The local shadows the field, and ??= writes the field only while it is still null. The
        // start time is taken before either fetch.
        DateTime refreshStartedAt = this.refreshStartedAt ??= DateTime.Now;
        PendingServerUpdateImportGuard importGuard = new(refreshStartedAt, ExcludedServerUpdateJobIds);
        // Both requests complete before the import is built, and their Data lists are added to it
        // directly.
        HttpResult<MobileListResult<WT_MDTO>> workTicketResult = await client.WT.EntityById(
            WtId,
            includeData: true,
            includeSignatures: true,
            ct: ct);

        HttpResult<MobileListResult<WTFormTask_DTO>> taskResult = await client.WTFormTask.Entities(
            wtIds: [WtId],
            includeData: true,
            ct: ct);

        IDataImport import = DataImport.NewDataModelImport(dc)
            .RunBeforeImport(async (dc, ct) =>
            {
                // The guard runs inside the import, before any relations are removed, so a
                // rejection leaves the local ticket untouched and is caught below as a skip. No case
                // sync id is given: the guard takes the ticket's case from the local ticket.
                await importGuard.ThrowIfCaseImportShouldBeSkippedAsync(dc, caseSyncId: default, localCaseId: null,
                    workTicketSyncId: WtId, localWorkTicketId: null, ct: ct);
                // Relations are removed only after the guard passes, inside the import's
                // before-import step.
                await workTicketResult.RemoveWtRelationsAsync(dc, ct);
            })
            .AddRange(workTicketResult.Content.Data, ct)
            .AddRange(taskResult.Content.Data, ct)
            .Build(ct);

        logger.LogInformation("Import created. Elapsed: {Elapsed}", stepWatch.Elapsed);

        try
        {
            // Exceptions other than the rejection propagate, and ImportedData stays false.
            await import.RunImport(dc, ct);
        }
        catch (PendingServerUpdateImportRejectedException)
        {
            logger.LogInformation("{TypeName} skipped import because related local work changed after the refresh started", TypeName);
            return;
        }

        ImportedData = true;
        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
    }
}
