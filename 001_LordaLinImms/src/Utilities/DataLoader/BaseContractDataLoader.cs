/*
 * Supplies the shared steps for contract-based data loaders. Per contract, it looks up the
 * contract name, sets progress tokens, runs the subclass-specific sync hook, then loads locations
 * and then drawing sets over the network. It also works out which contract sync IDs are new or
 * currently loaded, records slow loads in the private durations list and later turns them into
 * feedback, deletes local data for removed contracts, recovers disk space, and saves contract
 * store models to the user session.
 */
using LordaLin.Imms.Utilities.DataLoader.Progress;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities.DataLoader;

public abstract class BaseContractDataLoader : BaseDataLoader
{
    private readonly IFeedbackModelProcessor feedbackModelProcessor;

    private readonly ILocalSettingManager localSettingManager;

    /// <summary>
    /// Slow-load records that AddContractSyncDurationIfNeeded appends and
    /// DoSendSlowDataLoadFeedbackIfNeededAsync reads; nothing in this class removes entries, so
    /// they build up over the loader's lifetime.
    /// </summary>
    private readonly List<ContractSyncDuration> durations;

    protected BaseContractDataLoader(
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
        IFeedbackModelProcessor feedbackModelProcessor,
        ILocalSettingManager localSettingManager,
        DataLoadConfiguration configuration)
        : base(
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
        this.feedbackModelProcessor = feedbackModelProcessor
            ?? throw new ArgumentNullException(nameof(feedbackModelProcessor));

        this.localSettingManager = localSettingManager
            ?? throw new ArgumentNullException(nameof(localSettingManager));

        this.durations = [];
    }

    /// <summary>
    /// Keeps only models whose sync ID is in ContractSyncIdsToLoad and groups them by last sync
    /// date. For example, models (1, D1), (2, D1), (3, D2) with a load set of {1, 3} give {D1: {1},
    /// D2: {3}}.
    /// </summary>
    protected Dictionary<DateTime, HashSet<long>> GetLastUpdateContractSyncIdMapping(
        IEnumerable<ContractStoreModel> models)
    {
        return models
            .Where(model => Configuration.ContractSyncIdsToLoad.Contains(model.ContractSyncId))
            .GroupBy(model => model.LastSynchronizationDate)
            .ToDictionary(
                keySelector: group => group.Key,
                elementSelector: group => group
                    .Select(model => model.ContractSyncId)
                    .ToHashSet());
    }

    /// <summary>
    /// Loads each ID in contractSyncIds that is not already synchronized, then returns a store
    /// model for each one, stamped with contractLastSyncDateTime, together with their count.
    /// </summary>
    protected async Task<(ICollection<ContractStoreModel> NewContractStoreModel, int NewContractCount)> DoLoadNewContractsAsync(
        IEnumerable<long> contractSyncIds,
        IEnumerable<long> currentlySynchronizedContractSyncIds,
        DateTime contractLastSyncDateTime,
        User userBeforeSynchronization,
        int startingContractIndex,
        int contractCount,
        CancellationToken ct)
    {
        // Except also drops duplicate IDs, so no contract is loaded twice.
        var newContractIds = contractSyncIds
            .Except(currentlySynchronizedContractSyncIds)
            .ToHashSet();

        if (newContractIds.Count == 0)
        {
            return ([], 0);
        }

        var contractIndex = startingContractIndex;
        // Indices continue from startingContractIndex; with a start of 2 and two new IDs, progress
        // shows 3 and then 4 of contractCount.
        foreach (var contractId in newContractIds)
        {
            contractIndex++;
            // Passes a null updatedAfter, the same value AddContractSyncDurationIfNeeded treats as
            // an initial load.
            await DoLoadDataByLoaderAsync(contractId, default, userBeforeSynchronization, contractIndex, contractCount, ct);
        }

        // Models are built only after every load has finished, so an exception or cancellation
        // partway through returns no models.
        List<ContractStoreModel> newContractStoreModels = [.. newContractIds
            .Select(contractId => new ContractStoreModel
            {
                ContractSyncId = contractId,
                LastSynchronizationDate = contractLastSyncDateTime,
            })];

        return (newContractStoreModels, newContractIds.Count);
    }

    /// <summary>
    /// Before the session's first sync, only the selected IDs count. After it, the result is stored
    /// IDs plus selected IDs minus IDs to delete; for example, storage {1, 2}, selected {3} and
    /// delete {2} give {1, 3}.
    /// </summary>
    protected HashSet<long> GetAllLoadedContractSyncIds(
        ISet<long> storageContractSyncIds)
    {
        if (!Configuration.HasUserSession.UserSession.HasSynchronized)
        {
            // A null selection yields an empty set rather than null.
            return Configuration.AllSelectedContractSyncIds?.ToHashSet() ?? [];
        }

        HashSet<long> allLoadedContractSyncIds = [];
        // A null storage set is treated as empty.
        allLoadedContractSyncIds.UnionWith(storageContractSyncIds ?? Enumerable.Empty<long>());
        if (Configuration.AllSelectedContractSyncIds != null)
        {
            allLoadedContractSyncIds.UnionWith(Configuration.AllSelectedContractSyncIds);
        }

        if (Configuration.ContractSyncIdsToDelete != null)
        {
            allLoadedContractSyncIds.ExceptWith(Configuration.ContractSyncIdsToDelete);
        }

        return allLoadedContractSyncIds;
    }

    /// <summary>
    /// Sends one automatic, non-user-initiated feedback entry labelled SlowDataLoad for each
    /// recorded duration, worded as a load or a sync according to the record.
    /// </summary>
    protected async Task DoSendSlowDataLoadFeedbackIfNeededAsync(CancellationToken ct)
    {
        if (durations.Count == 0 || !BranchBehaviors.IsSendSlowContractSynchronizationsActive)
        {
            return;
        }

        foreach (var duration in durations)
        {
            var title = duration.IsInitialLoad
                ? AppResources.Load
                : AppResources.Synchronize;

            await feedbackModelProcessor.Process(new FeedbackModel
            {
                Labels = ["SlowDataLoad"],
                Comments = $"{duration.ContractName}: ({duration.ContractSyncId}): took {duration.Duration} to {title}",
                UserInitiatedFeedback = false,
            }, default, ct);
        }
    }

    /// <summary>
    /// When the feature is active, every call logs a warning. A record is kept only when elapsed
    /// time exceeds the threshold for its kind: a null updatedAfter means an initial load checked
    /// against the load threshold, and any value means a sync checked against the sync threshold.
    /// </summary>
    protected void AddContractSyncDurationIfNeeded(long contractSyncId, string contractName, long? updatedAfter, System.Diagnostics.Stopwatch stopWatch)
    {
        if (!BranchBehaviors.IsSendSlowContractSynchronizationsActive)
        {
            return;
        }

        var isInitialLoad = !updatedAfter.HasValue;

        Logger.LogWarning("{ContractName}: ({ContractId}): took {Elapsed} to {LoadType}",
            contractName,
            contractSyncId,
            stopWatch.Elapsed,
            isInitialLoad ? AppResources.Load : AppResources.Synchronize);

        if ((isInitialLoad && stopWatch.Elapsed > AppConstants.ContractLoadSendFeedbackThreshold) ||
            (!isInitialLoad && stopWatch.Elapsed > AppConstants.ContractSyncSendFeedbackThreshold))
        {
            durations.Add(new ContractSyncDuration
            {
                ContractSyncId = contractSyncId,
                ContractName = contractName,
                Duration = stopWatch.Elapsed,
                IsInitialLoad = isInitialLoad,
            });
        }
    }

    /// <summary>
    /// Runs one query mapping sync ID to name; IDs with no matching contract, or contracts without
    /// a SyncId, are absent from the result.
    /// </summary>
    private async Task<Dictionary<long, string>> GetContractSyncIdToNameMappingAsync(
        ISet<long> contractSyncIds,
        CancellationToken ct)
    {
        return await DataActionExecutor.Run(
            action: (dc, ct2) => dc
                .Set<Contract>()
                .Where(it => it.SyncId != null && contractSyncIds.Contains(it.SyncId.Value))
                .Select(it => new { SyncId = it.SyncId!.Value, it.Name })
                .ToDictionaryAsync(it => it.SyncId, it => it.Name, ct2),
            ct: ct);
    }

    /// <summary>
    /// Checks cancellation first, so nothing is saved when the caller has already cancelled.
    /// Records the local time as the last static-data sync only when at least one contract ID is
    /// given, then delegates to the base implementation.
    /// </summary>
    protected async Task SynchronizeStaticDataAsync(ISet<long> contractSyncIds, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        if (contractSyncIds is { Count: > 0 })
        {
            await DataActionExecutor.Run(
                action: (dc, ct2) => localSettingManager.SaveLastStaticDataSync(dc, DateTime.Now, ct2),
                ct: ct);
        }

        await base.SynchronizeStaticDataAsync(contractSyncIds, ct);
    }

    /// <summary>
    /// Runs only before the user session has ever synchronized.
    /// </summary>
    protected async Task DoAutoSelectTopLevelSystemIfNeededAsync(
        ISet<long> contractSyncIds,
        CancellationToken ct)
    {
        if (Configuration.HasUserSession.UserSession.HasSynchronized)
        {
            return;
        }

        await DataActionExecutor.Run(
            action: (dc, ct2) => DoAutoSelectTopLevelSystemIfOnlyOneAsync(dc, contractSyncIds, ct2),
            ct: ct);
    }

    private async Task DoAutoSelectTopLevelSystemIfOnlyOneAsync(
        DataContext dc,
        ISet<long> contractSyncIds,
        CancellationToken ct)
    {
        var devices = await dc
            .GetSynchronizedTopLevelSystemsForContractSyncIds(contractSyncIds)
            .ToListAsync(ct);

        // Auto-selection happens only when exactly one top-level system exists; with zero or
        // several, the current selection is left unchanged.
        if (devices.Count != 1)
        {
            return;
        }

        HasUserSession.SetSystemStoreData(devices[0].Id);
    }

    /// <summary>
    /// Order per contract: name lookup, progress tokens, the subclass hook, then locations, then
    /// drawing sets. Each step is awaited before the next starts.
    /// </summary>
    protected async Task DoLoadDataByLoaderAsync(
        long contractId,
        long? updatedAfter,
        User userBeforeSynchronization,
        int contractIndex,
        int contractCount,
        CancellationToken ct)
    {
        // Rejects zero and negative IDs before any database or network work is done.
        if (contractId <= 0)
        {
            throw new ArgumentException("Contract ID must be positive", nameof(contractId));
        }

        HashSet<long> contractIds = [contractId];
        var contractSyncIdToNameMapping = await GetContractSyncIdToNameMappingAsync(contractIds, ct);

        // Falls back to a generic name when the contract is not yet stored locally.
        var contractName = contractSyncIdToNameMapping.GetValueOrDefault(contractId, AppResources.UnknownInternal);

        // With zero or one contract, the tokens are cleared so no contract position is shown;
        // otherwise, for example, index 3 of 5 with the contract's name.
        CurrentProgressTokens = contractCount <= 1
            ? default!
            : new DataLoadProgressTokens
            {
                ContractName = contractName,
                ContractIndex = contractIndex,
                ContractCount = contractCount,
            };

        await DoSynchronizeLoaderSpecificDataAsync(
            contractIds,
            contractSyncIdToNameMapping,
            updatedAfter,
            userBeforeSynchronization,
            ct);

        // ReportStep runs as a pre-action, so the step is announced just before the network action
        // starts.
        await NetworkActionExecutorExtensions.Run(
            action: new UpdateLocationsNetworkAction(Configuration)
            {
                ContractIds = contractIds,
                UpdatedAfter = updatedAfter
            }.WithPreAction(() =>
            {
                ReportStep(DataLoadProgressStep.LoadingLocations);
            }),
            networkExec: NetworkActionExecutor,
            dataExec: DataActionExecutor,
            memoryMonitor: MemoryMonitor,
            ct: ct);

        // Drawing sets load after locations and receive every selected contract ID as loaded, not
        // only the current one.
        await NetworkActionExecutorExtensions.Run(
            action: new GetDrawingSetDrawingsNetworkAction(DrawingManager, HasUserSession)
            {
                ContractIds = contractIds,
                LoadedContractSyncIds = Configuration.AllSelectedContractSyncIds
            }.WithPreAction(() =>
            {
                ReportStep(DataLoadProgressStep.LoadingDrawingSetsAndDrawingsAfterLocations);
            }),
            networkExec: NetworkActionExecutor,
            dataExec: DataActionExecutor,
            memoryMonitor: MemoryMonitor,
            ct: ct);
    }

    /// <summary>
    /// Subclass hook that receives the single-contract set, its name mapping and the incremental
    /// cutoff; it runs before locations and drawings are loaded.
    /// </summary>
    protected abstract Task DoSynchronizeLoaderSpecificDataAsync(
        ISet<long> contractSyncIds,
        Dictionary<long, string> syncIdToContractNameDictionary,
        long? updatedAfter,
        User userBeforeSynchronization,
        CancellationToken ct);

    /// <summary>
    /// Runs on every call; the branch flag only chooses aggressive SQLite space recovery. The
    /// statistics timestamp is set in UTC only after recovery completes without throwing.
    /// </summary>
    protected async Task DoRecoverUnusedDiskSpaceIfEnabledAsync(CancellationToken ct)
    {
        await DataActionExecutor.Run(
            action: async (dc, ct2) => await DatabaseUtils.RecoverUnusedDiskSpaceAsync(
                dc,
                BranchBehaviors.IsAggressiveSqliteSpaceRecoveryEnabled,
                ct2,
                Configuration.Progress),
            ct: ct);

        HasUserSession.UserSession.LastDatabaseStatisticsUpdate = DateTime.UtcNow;
    }

    protected async Task DoDeleteLocalDataIfEnabledAsync(CancellationToken ct)
    {
        // Does nothing when local data removal is disabled.
        if (!BranchBehaviors.IsLocalDataRemoverEnabled)
        {
            return;
        }

        await DataActionExecutor.Run(
            action: async (dc, ct2) =>
            {
                // Converts the sync IDs to delete into local contract primary keys; if none match,
                // nothing is deleted.
                var contractIds = await dc.Set<Contract>()
                    .Where(it => it.SyncId != null && Configuration.ContractSyncIdsToDelete.Contains(it.SyncId.Value))
                    .Select(it => it.Id)
                    .ToHashSetAsync(ct2);

                if (contractIds.Count == 0)
                {
                    return;
                }

                // Stays null when nothing is being loaded, so the delete action gets no set of
                // contracts being loaded.
                HashSet<long>? contractIdsBeingLoaded = null;
                if (Configuration.ContractSyncIdsToLoad is { Count: > 0 })
                {
                    contractIdsBeingLoaded = await dc.Set<Contract>()
                        .Where(it => it.SyncId != null && Configuration.ContractSyncIdsToLoad.Contains(it.SyncId.Value))
                        .Select(it => it.Id)
                        .ToHashSetAsync(ct2);
                }

                // Clears the progress text before deletion starts reporting its own progress.
                Configuration?.Progress.Report(string.Empty);

                // KeepContract is true, so the delete action is configured to keep the contract
                // records while removing their local data.
                await new DeleteLocalContractDataAction(new DeleteLocalContractDataActionConfiguration
                {
                    ContractIds = contractIds,
                    ContractIdsBeingLoaded = contractIdsBeingLoaded,
                    FileManager = FileManager,
                    DrawingManager = DrawingManager,
                    ServerUpdateQueueService = ServerUpdateQueueService,
                    HasUserSession = HasUserSession,
                    EventBus = EventBus,
                    KeepContract = true,
                    ByPassContractStoreModels = false,
                    Progress = Configuration?.Progress,
                }).Execute(dc, ct2);
            },
            ct: ct);
    }

    /// <summary>
    /// Replaces any existing entry for the sync ID and then saves all working models. Save failures
    /// are logged, not thrown, so the in-memory dictionary stays updated even when persistence
    /// fails.
    /// </summary>
    protected void UpdateAndSaveContractModel(
        Dictionary<long, ContractStoreModel> workingModels,
        long contractSyncId,
        DateTime lastSyncDateTime)
    {
        ArgumentNullException.ThrowIfNull(workingModels, nameof(workingModels));
        if (contractSyncId <= 0)
        {
            throw new ArgumentException("Contract sync ID must be positive", nameof(contractSyncId));
        }

        // Update the model
        ContractStoreModel contractStoreModel = new()
        {
            ContractSyncId = contractSyncId,
            LastSynchronizationDate = lastSyncDateTime
        };

        workingModels[contractSyncId] = contractStoreModel;

        try
        {
            Configuration.HasUserSession.SetDataLoaderTypeLoadModels(workingModels.Values);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to save ContractStoreModel for ContractSyncId {ContractSyncId}", contractSyncId);
        }
    }

    /// <summary>
    /// Saves a copied list of all working models; like UpdateAndSaveContractModel, it logs failures
    /// instead of throwing them.
    /// </summary>
    protected void SaveAllContractModels(Dictionary<long, ContractStoreModel> workingModels)
    {
        ArgumentNullException.ThrowIfNull(workingModels, nameof(workingModels));
        try
        {
            Configuration.HasUserSession.SetDataLoaderTypeLoadModels([.. workingModels.Values]);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to save ContractStoreModels");
        }
    }

    /// <summary>
    /// One slow load recorded for feedback: the contract, how long it took, and whether it was an
    /// initial load or a sync.
    /// </summary>
    private sealed class ContractSyncDuration
    {
        public long ContractSyncId { get; init; }

        public string ContractName { get; init; }

        public TimeSpan Duration { get; init; }

        public bool IsInitialLoad { get; init; }
    }
}
