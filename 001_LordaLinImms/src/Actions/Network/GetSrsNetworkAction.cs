/*
 * Fetches SR records with citations for a set of case sync ids, batch by batch, through
 * ProcessInBatchesAsync. It then imports the combined results into the DataContext in one
 * ImportDataAsync call.
 */
using System.Diagnostics;
using DynamicData;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions.Network;

public sealed class GetSrsNetworkAction(ISet<long> srIds) : AbstractNetworkAction, INetworkAction
{
    private const int BatchSize = 200;
    private const string TypeName = nameof(GetSrsNetworkAction);
    /// <summary>
    /// Both a null set and an empty set are rejected at construction.
    /// </summary>
    private readonly ISet<long> srIds = srIds is { Count: > 0 } ? srIds : throw new ArgumentNullException(nameof(srIds));

    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);
        ct.ThrowIfCancellationRequested();

        var totalWatch = Stopwatch.StartNew();
        Logger.LogInformation("Executing {TypeName} ...", TypeName);

        HttpResult<MobileListResult<SR_MDTO>>? result = null;

        await srIds.ProcessInBatchesAsync(BatchSize, async batch =>
        {
            var caseIds = batch.ToHashSet();
            Logger.LogInformation("{TypeName} sending {CaseIdsCount} case sync ids", TypeName, caseIds.Count);

            var batchResult = await client.SR.AllEntities(caseSyncIds: caseIds, includeCitations: true, ct: ct);
            if (batchResult?.Content?.Data == null)
            {
                return;
            }

            // Batches with no data are skipped. The first batch that has data becomes the
            // accumulator, and later batches are appended to it with AddRange.
            if (result?.Content?.Data == null)
            {
                result = batchResult;
            }
            else
            {
                result.Content.Data.AddRange(batchResult.Content.Data);
            }
        });

        // When every batch came back without data, no import runs, but completion is still logged.
        if (result?.Content?.Data != null)
        {
            await ImportDataAsync(dc, result);
        }

        Logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
    }
}
