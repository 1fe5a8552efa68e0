/*
 * Loads the configured contracts, one network request per contract filtered by the configured
 * category ids, and then loads reference-only devices. Contract names are first looked up in the
 * local database. They are used only in progress reports and the request configuration. A contract
 * missing locally falls back to a resource string.
 */
using System.Diagnostics;

using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities.DataLoader.Progress;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities.DataLoader;

/// <summary>
/// This dataloader loads the cases of the configured contracts, filtering by category.
/// </summary>
public sealed class CaseByCategoryDataLoader(
    IDataActionExecutor dataActionExecutor,
    INetworkActionExecutor networkActionExecutor,
    IMemoryMonitor memoryMonitor,
    IDrawingManager drawingManager,
    IDeviceBorderColorCacheManager deviceBorderColorCacheManager,
    IDownloadManager downloadManager,
    IFileManager fileManager,
    IHasUserSession hasUserSession,
    IServerUpdateQueueService serverUpdateQueueService,
    IEventBus eventBus,
    DataLoadConfiguration configuration)
        : BaseDataLoader(
            dataActionExecutor,
            networkActionExecutor,
            memoryMonitor,
            drawingManager,
            deviceBorderColorCacheManager,
            downloadManager,
            fileManager,
            hasUserSession,
            serverUpdateQueueService,
            eventBus,
            configuration)
{
    /// <summary>
    /// Fixed to ByCategory, matching the type passed to each per-contract action.
    /// </summary>
    protected override DataLoaderType GetDataLoaderType()
    {
        return DataLoaderType.ByCategory;
    }

    /// <summary>
    /// Replaces the base load rather than extending it. DoLoadDataAsync runs directly between a
    /// start log and a completion log, and the elapsed time comes from the stopwatch.
    /// </summary>
    public override async Task LoadDataAsync(CancellationToken ct)
    {
        var totalWatch = Stopwatch.StartNew();

        Logger.LogInformation("Executing {TypeName} LoadDataAsync...", GetType().Name);

        await DoLoadDataAsync(ct);

        Logger.LogInformation("{TypeName} LoadDataAsync completed. Elapsed: {Elapsed}", GetType().Name, totalWatch.Elapsed);
    }

    protected override async Task DoLoadDataAsync(CancellationToken ct)
    {
        // One request per contract:
        var syncIdToContractNameDictionary = await GetContractIdToNameDictionaryAsync(Configuration.ContractSyncIdsToLoad, ct);

        // Contracts are fetched one at a time, each awaited before the next. An empty set sends no
        // contract requests, but reference-only devices are still loaded.
        foreach (var contractSyncId in Configuration.ContractSyncIdsToLoad)
        {
            // A contract absent locally, or stored without a sync id, has no entry here and is
            // reported under AppResources.UnknownInternal.
            var contractName = syncIdToContractNameDictionary.GetValueOrDefault(contractSyncId, AppResources.UnknownInternal);

            // The shared Progress object travels in the action configuration, and the pre-action
            // reports the step with this contract's name before the request runs.
            await new GetContractByCategoryDataNetworkAction(
                new GetContractByCategoryDataNetworkActionConfiguration
                {
                    ContractSyncId = contractSyncId,
                    ContractName = contractName,
                    CategoryIds = Configuration.CategoryIds,
                    Progress = Configuration.Progress
                },
                DataLoaderType.ByCategory)
                .WithPreAction(() => ReportStep(DataLoadProgressStep.LoadingContractByCategory, new DataLoadProgressTokens
                {
                    ContractName = contractName
                }))
                .Run(NetworkActionExecutor, DataActionExecutor, MemoryMonitor, ct);
        }

        // Runs once, after every contract request has finished.
        await GetReferenceOnlyDevicesAsync(ct);
    }

    /// <summary>
    /// Keys are contract sync ids and values are names. Rows without a sync id are excluded. Two
    /// stored contracts sharing a sync id would make ToDictionaryAsync throw.
    /// </summary>
    private Task<Dictionary<long, string>> GetContractIdToNameDictionaryAsync(ISet<long> contractIds, CancellationToken ct)
    {
        return DataActionExecutor.Run(
            async (dc, ct) => await dc.Set<Contract>()
                .Where(it => it.SyncId.HasValue && contractIds.Contains(it.SyncId.Value))
                .Select(it => new { SyncId = it.SyncId!.Value, it.Name })
                .ToDictionaryAsync(it => it.SyncId, it => it.Name, ct),
            ct);
    }
}
