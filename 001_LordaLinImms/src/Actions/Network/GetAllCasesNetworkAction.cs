/*
 * Fetches the ids of all cases belonging to the given contracts and, unless disabled, deletes
 * every local case whose id the server did not return. The id list is read with a streaming
 * request when the switch is on and the serializer is JSON. On an allowed streaming failure it
 * falls back to the plain request. Callers read the list afterwards through CaseSyncIds.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Network;

public sealed class GetAllCasesNetworkAction : AbstractNetworkAction
{
    private readonly ILogger logger = Logging.GetLogger<GetAllCasesNetworkAction>();
    private readonly ISet<long> contractSyncIds;
    private const string TypeName = nameof(GetAllCasesNetworkAction);
    private readonly bool deleteNotReturnedCases;

    public GetAllCasesNetworkAction(
        ISet<long> contractSyncIds,
        bool deleteNotReturnedCases = true)
    {
        this.deleteNotReturnedCases = deleteNotReturnedCases;
        this.contractSyncIds = contractSyncIds ?? throw new ArgumentNullException(nameof(contractSyncIds));
    }

    /// <summary>
    /// Null until Execute has run; afterwards never null, because a missing response becomes an
    /// empty list.
    /// </summary>
    public IList<long> CaseSyncIds { get; private set; }

    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = new())
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);
        var totalWatch = Stopwatch.StartNew();
        logger.LogInformation("Executing {TypeName} ...", TypeName);
        var stepWatch = Stopwatch.StartNew();
        HttpResult<IdListResult> result;
        if (BranchBehaviors.IsUsingStreamingJsonImport
            &&  client.DtoSerializer is JsonDtoSerializer)
        {
            try
            {
                result = await StreamingImportHelper.FetchIdListStreamingAsync(
                        client,
                        () => client.SR.NewAllEntityIdsRequest(contractSyncIds),
                        ct);
            }
            catch (Exception ex) when (StreamingImportHelper.ShouldFallbackToNonStreaming(ex, ct))
            {
                logger.LogWarning(ex, "Streaming fetch failed, falling back to non-streaming");
                result = await client.SR.AllEntityIds(contractSyncIds, ct);
            }
        }
        else
        {
            result = await client.SR.AllEntityIds(contractSyncIds, ct);
        }
        CaseSyncIds = result?.Content?.Data ?? new List<long>();
        logger.LogInformation("{TypeName} returned {Count} cases. Elapsed: {Elapsed}", TypeName, CaseSyncIds.Count, stepWatch.Elapsed);
        // With an empty or null response, every local case that has a SyncId is deleted; cases
        // without a SyncId never match the filter.
        if (deleteNotReturnedCases)
        {
            var caseSyncIds = CaseSyncIds.ToHashSet();
            // Records whether foreign keys are enforced at the moment of the bulk delete that
            // follows.
            logger.LogInformation("{TypeName} foreign_keys are {Enabled}", TypeName, await dc.AreForeignKeysEnabledAsync(ct));
            var cases = await dc.Set<SR>()
                .Where(it => it.SyncId.HasValue && !caseSyncIds.Contains(it.SyncId.Value))
                .ExecuteDeleteWithBackoffAsync(ct);
            logger.LogInformation("{TypeName} deleted {Count} cases.", TypeName, cases);
        }

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
    }
}
