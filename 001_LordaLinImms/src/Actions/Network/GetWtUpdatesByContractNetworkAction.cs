/*
 * Fetches entity updates for the work tickets of one contract and imports them into the
 * DataContext, narrowed by a set of category ids and an optional updatedAfter value. Execute uses
 * the streaming JSON import only when the branch flag is on and the client serializes JSON. If
 * streaming throws an exception the helper accepts as recoverable, it retries the same query in
 * buffered form. Otherwise it loads the buffered Entities result and passes it to ImportDataAsync.
 */
using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions.Network;

public sealed class GetWtUpdatesByContractNetworkAction : AbstractNetworkAction
{
    private const string TypeName = nameof(GetWtUpdatesByContractNetworkAction);

    private readonly long contractId;
    /// <summary>
    /// categoryIds is stored without a null or empty check and is forwarded unchanged to both
    /// request forms.
    /// </summary>
    private ISet<long> categoryIds;
    private long? updatedAfter;

    public GetWtUpdatesByContractNetworkAction(long contractId, ISet<long> categoryIds, long? updatedAfter)
    {
        this.categoryIds = categoryIds;
        this.updatedAfter = updatedAfter;
        // Zero is rejected as a contract id with ArgumentNullException.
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
                // workTicketIdSyncIds is null here, so the selection rests only on the contract,
                // the categories and updatedAfter. The fallback below uses the same arguments.
                await ImportDataStreamingAsync<ImmsEntityUpdate_DTO>(
                    dc,
                    client,
                    () => client.WTUpdate.NewEntitiesRequest(
                        contractIds: [contractId],
                        workTicketIdSyncIds: null,
                        categoryIds: categoryIds,
                        updatedAfter: updatedAfter,
                        minimumSyncInfoId: null,
                        returnAll: true),
                    ct);
            }
            catch (Exception ex) when (StreamingImportHelper.ShouldFallbackToNonStreaming(ex, ct))
            {
                // Exceptions the filter rejects propagate without this retry, and the retry
                // imports the full buffered response in one step.
                Logger.LogWarning(ex, "Streaming fetch failed, falling back to non-streaming");
                var result = await client.WTUpdate.Entities(
                    contractIds: [contractId],
                    workTicketIdSyncIds: null,
                    categoryIds: categoryIds,
                    updatedAfter: updatedAfter,
                    minimumSyncInfoId: null,
                    returnAll: true,
                    ct: ct);
                await ImportDataAsync(dc, result, ct);
            }
        }
        else
        {
            // Used when streaming is off or the serializer is not JSON; the whole list is received
            // before the import starts.
            var result = await client.WTUpdate.Entities(
                contractIds: [contractId],
                workTicketIdSyncIds: null,
                categoryIds: categoryIds,
                updatedAfter: updatedAfter,
                minimumSyncInfoId: null,
                returnAll: true,
                ct: ct);
            await ImportDataAsync(dc, result, ct);
        }

        Logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
    }
}
