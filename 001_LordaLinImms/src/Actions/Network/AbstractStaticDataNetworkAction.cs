/*
 * Downloads a fixed list of static data entity types from the server and imports them into the
 * local data context in two steps that share the private result field: FetchData fills it, and
 * ProcessData consumes and clears it. When the streaming JSON flag is on and the client uses the
 * JSON serializer, responses go through the streaming helper. If the helper's filter accepts the
 * exception, the same request is repeated without streaming. Subclasses name the entity types, may
 * add types fetched without the contract filter, and may override how empty or non-empty results
 * are imported.
 */
using System.Diagnostics;

namespace LordaLin.Imms.Actions.Network;

public abstract class AbstractStaticDataNetworkAction : AbstractTwoStepNetworkAction
{
    /// <summary>
    /// Holds the fetched response between FetchData and ProcessData. ProcessData sets it back to
    /// null, so every processing needs a fresh fetch, and Dispose releases it if it is still held.
    /// </summary>
    private HttpResult<StaticDataResult>? result;

    /// <summary>
    /// Sent with the main entity request only; the special handling request passes null in its
    /// place.
    /// </summary>
    public ISet<long>? ContractSyncIds { get; init; }

    protected abstract ImmutableArray<string> Entities();

    /// <summary>
    /// Defaults to empty, in which case FetchData sends only the main request.
    /// </summary>
    protected virtual ImmutableArray<string> SpecialHandlingEntities() => [];

    public override async Task FetchData(ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(client);
        var stepWatch = Stopwatch.StartNew();
        Logger.LogInformation("Loading static data ...");

        // Use streaming parser for JSON if feature flag is enabled
        if (BranchBehaviors.IsUsingStreamingJsonImport && client.DtoSerializer is JsonDtoSerializer)
        {
            try
            {
                // The request is passed as a factory, so the helper creates the request itself
                // instead of receiving a built one.
                result = await StreamingImportHelper.FetchJsonResultStreamingAsync<StaticDataResult>(
                    client,
                    () => client.StaticData.NewAllEntitiesRequest([.. Entities()], ContractSyncIds, null),
                    ct);
            }
            catch (Exception ex) when (StreamingImportHelper.ShouldFallbackToNonStreaming(ex, ct))
            {
                Logger.LogWarning(ex, "Streaming fetch failed, falling back to non-streaming");
                // The fallback repeats the same arguments through the non-streaming call, so both
                // paths fill result in the same shape.
                result = await client.StaticData.AllEntities([.. Entities()], ContractSyncIds, null, ct);
            }
        }
        else
        {
            result = await client.StaticData.AllEntities([.. Entities()], ContractSyncIds, null, ct);
        }

        // These types are requested separately with no ContractSyncIds filter.
        var specialHandlingEntities = SpecialHandlingEntities();
        if (specialHandlingEntities.Length > 0)
        {
            HttpResult<StaticDataResult>? specialHandlingResult;
            if (BranchBehaviors.IsUsingStreamingJsonImport && client.DtoSerializer is JsonDtoSerializer)
            {
                try
                {
                    specialHandlingResult = await StreamingImportHelper.FetchJsonResultStreamingAsync<StaticDataResult>(
                        client,
                        () => client.StaticData.NewAllEntitiesRequest([.. specialHandlingEntities], null, null),
                        ct);
                }
                catch (Exception ex) when (StreamingImportHelper.ShouldFallbackToNonStreaming(ex, ct))
                {
                    Logger.LogWarning(ex, "Streaming fetch failed for special handling entities, falling back to non-streaming");
                    specialHandlingResult = await client.StaticData.AllEntities([.. specialHandlingEntities], null, null, ct);
                }
            }
            else
            {
                specialHandlingResult = await client.StaticData.AllEntities([.. specialHandlingEntities], null, null, ct);
            }

            if (specialHandlingResult?.Content?.Entities is not null)
            {
                // Adds the special handling entries to the main result's map, so ProcessData sees
                // one combined dictionary keyed by string.
                result.Content!.Entities = result.Content.Entities.Union(specialHandlingResult.Content.Entities).ToDictionary(x => x.Key, x => x.Value);
            }
        }

        Logger.LogInformation("Static data loaded. Elapsed: {Elapsed}", stepWatch.Elapsed);
    }

    public override async Task ProcessData(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        // Calling ProcessData before FetchData, or a second time after one fetch, ends here.
        if (result is null)
        {
            throw new InvalidOperationException(nameof(result));
        }
        ct.ThrowIfCancellationRequested();
        var entities = result?.Content?.Entities ?? ImmutableDictionary<string, IList<IModelId>>.Empty;
        result = null;
        // An empty map skips the import and hands over to ProcessEmptyEntities, which does nothing
        // unless overridden.
        if (entities.Any() != true)
        {
            Logger.LogInformation("Static data no data returned ...");
            await ProcessEmptyEntities(dc, ct);
            return;
        }
        await ProcessEntities(dc, entities, ct);
    }

    protected virtual Task ProcessEmptyEntities(DataContext dc, CancellationToken ct = default)
    {
        return Task.CompletedTask;
    }

    protected virtual async Task ProcessEntities(DataContext dc, IDictionary<string, IList<IModelId>> entities, CancellationToken ct = default)
    {
        Logger.LogInformation("Building static data import ...");
        var stepWatch = Stopwatch.StartNew();
        // The lists from every key are flattened into one import, with this action's
        // RunBeforeImport hooked in to run before it.
        var di = DataImport.NewDataModelImport(dc)
            .AddRange(entities.SelectMany(it => it.Value), ct)
            .RunBeforeImport(this.RunBeforeImport)
            .Build(ct);
        Logger.LogInformation("Static data import created. Elapsed: {Elapsed}", stepWatch.Elapsed);
        stepWatch.Restart();
        await di.RunImport(dc, ct);
        Logger.LogInformation("Static data imported. Elapsed: {Elapsed}", stepWatch.Elapsed);
    }

    protected override void Dispose(bool disposing)
    {
        // Only managed disposal releases the held response; the finalizer path does nothing.
        if (!disposing) return;
        result?.Dispose();
    }
}
