/*
 * Downloads the work tickets of one contract and imports them into the DataContext, optionally
 * limited by an updatedAfter value. Execute takes the streaming JSON import only when the branch
 * flag is on and the client's serializer is the JSON one. If the streaming attempt throws an
 * exception the helper accepts as recoverable, Execute repeats the same query as a buffered
 * Entities call. Every other case goes straight to the buffered call followed by ImportDataAsync.
 */
using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions.Network;

public sealed class GetWorkTicketsByContractNetworkAction : AbstractNetworkAction
{
    private const string TypeName = nameof(GetWorkTicketsByContractNetworkAction);

    private readonly long contractId;
    private long? updatedAfter;

    public GetWorkTicketsByContractNetworkAction(long contractId, long? updatedAfter)
    {
        this.updatedAfter = updatedAfter;
        // A zero contract id is rejected with ArgumentNullException, while a null updatedAfter is
        // accepted and forwarded unchanged.
        if (contractId == default)
            throw new ArgumentNullException(nameof(contractId));
        this.contractId = contractId;
    }

    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);
        var totalWatch = Stopwatch.StartNew();

        Logger.LogInformation("Executing {TypeName} ...", TypeName);

        // Check if streaming is enabled
        if (BranchBehaviors.IsUsingStreamingJsonImport && client.DtoSerializer is JsonDtoSerializer)
        {
            try
            {
                // The request is passed as a factory, so the base method decides when to create
                // it; the query matches the fallback below, one contract with returnAll true.
                await ImportDataStreamingAsync<WT_MDTO>(
                    dc,
                    client,
                    () => client.WT.NewEntitiesRequest(
                        contractIds: [contractId],
                        workTicketRefs: null,
                        updatedAfter: updatedAfter,
                        minimumSyncInfoId: null,
                        returnAll: true),
                    ct);
            }
            catch (Exception ex) when (StreamingImportHelper.ShouldFallbackToNonStreaming(ex, ct))
            {
                // Exceptions the filter rejects skip this fallback and propagate out of Execute.
                Logger.LogWarning(ex, "Streaming fetch failed, falling back to non-streaming");
                var result = await client.WT.Entities(
                    contractIds: [contractId],
                    workTicketRefs: null,
                    updatedAfter: updatedAfter,
                    minimumSyncInfoId: null,
                    returnAll: true,
                    ct: ct);
                await ImportDataAsync(dc, result, ct);
            }
        }
        else
        {
            // Buffered path: the whole response is awaited before ImportDataAsync runs on it.
            var result = await client.WT.Entities(
                contractIds: [contractId],
                workTicketRefs: null,
                updatedAfter: updatedAfter,
                minimumSyncInfoId: null,
                returnAll: true,
                ct: ct);
            await ImportDataAsync(dc, result, ct);
        }

        Logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
    }
}
