/*
 * Loads and synchronizes local data for the selected contracts. The constructor rejects a
 * configuration with no selected contracts. DoLoadDataAsync then runs a fixed sequence: current
 * user, optional static data, deleted-entity cleanup, production cells, contract data, device
 * models, reference-only devices, recent activities and drawing data, ending with auto-selection
 * and slow-load feedback. Contract data is loaded in full for every contract on the session's
 * first synchronization. Later runs do an incremental pass: stored contracts are grouped by their
 * stored update time, new contracts are loaded, then contracts marked for deletion are removed.
 * Each contract request carries read-permission flags, and it drops UpdatedAfter to force a full
 * reload when system-element or case access changed between the user captured before the sync and
 * the user after it.
 */
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities.DataLoader.Progress;
using Microsoft.EntityFrameworkCore;
using System.Collections.Immutable;
using System.Diagnostics;

namespace LordaLin.Imms.Utilities.DataLoader;

/// <summary>
/// Contract-type loader; the shared steps it calls in sequence (progress reporting, static data,
/// drawings, recent activities) come from BaseContractDataLoader, and this class overrides the
/// contract-specific ordering and synchronization.
/// </summary>
public sealed class ContractDataLoader : BaseContractDataLoader
{
    public ContractDataLoader(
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
        DataLoadConfiguration configuration
    ) : base(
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
        feedbackModelProcessor,
        localSettingManager,
        configuration)
    {
        // The check uses AllSelectedContractSyncIds, not ContractSyncIdsToLoad, so a configuration
        // that selects contracts but loads none still passes; a null set makes Any throw
        // ArgumentNullException instead.
        if (!configuration.AllSelectedContractSyncIds.Any())
        {
            throw new InvalidOperationException("allSelectedContractSyncIds.Count == 0");
        }
    }

    /// <summary>
    /// DoLoadDataAsync also uses this value to fetch this loader's contract ids from the session.
    /// </summary>
    protected override DataLoaderType GetDataLoaderType()
    {
        return DataLoaderType.Contract;
    }

    protected override async Task DoLoadDataAsync(CancellationToken ct)
    {
        // A null set falls back to empty, so the later Count checks and loads see zero contracts
        // instead of throwing.
        var allSelectedContractSyncIds = Configuration.AllSelectedContractSyncIds ?? new HashSet<long>();
        var contractCount = Configuration.ContractSyncIdsToLoad?.Count ?? 0;

        // Tokens carry a contract count only when more than one contract is loaded, e.g. 3
        // contracts give ContractCount = 3; with 0 or 1 they stay default.
        CurrentProgressTokens = contractCount > 1
            ? new DataLoadProgressTokens
            {
                ContractCount = contractCount,
            }
            : default;

        // Captured before any synchronization so DoGenerateGetContractDataConfiguration can
        // compare this user's permissions with those of the user reloaded afterwards.
        var userBeforeSynchronization = await DoLoadCurrentUserAsync(ct);

        if (Configuration.ShouldSynchronizeStaticData())
        {
            // Static data is scoped by the session's contract ids for this loader type, passed
            // through GetAllLoadedContractSyncIds, not by the configuration's lists.
            await SynchronizeStaticDataAsync(GetAllLoadedContractSyncIds(Configuration.HasUserSession.GetContractSyncIdsForDataLoaderType(GetDataLoaderType())), ct);
        }
        await RemoveDeletedEntitiesAsync(ct);

        // Production cells use every selected contract, while device models on the next lines use
        // only ContractSyncIdsToLoad.
        await LoadUserAssignedProductionCellsAsync(allSelectedContractSyncIds, ct);
        await DoLoadContractsAsync(userBeforeSynchronization, ct);
        await LoadDeviceAccModelsByContractAsync(Configuration.ContractSyncIdsToLoad, ct);
        await GetReferenceOnlyDevicesAsync(ct);

        // Reads the configuration property directly rather than the local fallback, which is safe
        // only because the count is above zero here.
        if (allSelectedContractSyncIds.Count > 0)
        {
            HasUserSession.SetLoadingContractSyncIds(Configuration.AllSelectedContractSyncIds);
        }

        await LoadRecentActivitiesAsync(allSelectedContractSyncIds, ct);
        // A null set makes the lifted comparison false, so drawing data, the border color cache
        // and batch downloads are all skipped; the cache is built only after drawing data is
        // loaded.
        if (Configuration.ContractSyncIdsToLoad?.Count > 0)
        {
            await LoadDrawingDeviceDataAsync(Configuration.ContractSyncIdsToLoad, null, ct);

            await GenerateDeviceColorBorderCacheAsync(ct);
            await GenerateBatchDrawingDownloadsAsync(Configuration.ContractSyncIdsToLoad, ct);
        }

        // Runs after every load above so auto-selection sees the finished data.
        await DoAutoSelectTopLevelSystemIfNeededAsync(HasUserSession.GetContractSyncIdsForDataLoaderType(GetDataLoaderType()), ct);
        await DoSendSlowDataLoadFeedbackIfNeededAsync(ct);
    }

    protected override Task ResolveWorkFormDataAsync(CancellationToken ct)
    {
        ReportStep(DataLoadProgressStep.ResolvingWorkForms);

        // The resolver is scoped to ContractSyncIdsToLoad only.
        return new WorkFormContractDataLoaderResolver(DataActionExecutor, DownloadManager, FileManager, HasUserSession, Configuration.ContractSyncIdsToLoad).Resolve(ct);
    }

    /// <summary>
    /// Requests drawing sets and drawings for all given contracts in one network action, then one
    /// contract-data action per contract, in sequence.
    /// </summary>
    protected override async Task DoSynchronizeLoaderSpecificDataAsync(
        ISet<long> contractSyncIds,
        Dictionary<long, string> syncIdToContractNameDictionary,
        long? updatedAfter,
        User? userBeforeSynchronization,
        CancellationToken ct)
    {
        // The user is reloaded here and must exist, because every contract's permission flags are
        // read from it.
        var currentUser = await DoLoadCurrentUserAsync(ct) ?? throw new InvalidOperationException("currentUser == null");

        // One request covers every contract in contractSyncIds, with the full selected set passed
        // as LoadedContractSyncIds.
        await new GetDrawingSetDrawingsNetworkAction(DrawingManager, HasUserSession)
            {
                ContractIds = contractSyncIds,
                LoadedContractSyncIds = Configuration.AllSelectedContractSyncIds,
            }
            .WithPreAction(() =>
            {
                ReportStep(DataLoadProgressStep.LoadingDrawingSetsAndDrawingsBeforeContractData);
            })
            .Run(NetworkActionExecutor, DataActionExecutor, MemoryMonitor, ct);
        
        var stopWatch = Stopwatch.StartNew();
        foreach (var contractSyncId in contractSyncIds)
        {
            // A single stopwatch is restarted per contract, so each recorded duration covers only
            // that contract's request, including its pre-action.
            stopWatch.Restart();

            // Ids missing from the dictionary get UnknownInternal; the same name is used for
            // progress and for the duration record.
            var contractName = syncIdToContractNameDictionary.GetValueOrDefault(contractSyncId, AppResources.UnknownInternal);

            await new GetContractDataNetworkAction(DoGenerateGetContractDataConfiguration(userBeforeSynchronization!, currentUser, contractSyncId, updatedAfter, syncIdToContractNameDictionary))
                .WithPreAction(() =>
                {
                    ReportStep(DataLoadProgressStep.LoadingContract, new DataLoadProgressTokens
                    {
                        ContractName = contractName,
                    });
                })
                .Run(NetworkActionExecutor, DataActionExecutor, MemoryMonitor, ct);

            AddContractSyncDurationIfNeeded(contractSyncId, contractName, updatedAfter, stopWatch);
        }
    }

    /// <summary>
    /// Adds gates before the base lookup: no current user, none of ContractSyncIdsToLoad present as
    /// local Contract rows, or no device read permission on them all return without loading.
    /// </summary>
    protected override async Task GetReferenceOnlyDevicesAsync(CancellationToken ct)    
    {
        var user = await DoLoadCurrentUserAsync(ct);

        if (user == null)
        {
            return;
        }

        // Maps sync ids to local Contract.Id values, because CanReadDevice is given local Ids;
        // rows without a SyncId are excluded.
        var contractIds = await DataActionExecutor.Run(async (dc, ct) =>
            await dc.Set<Contract>().Where(it => it.SyncId.HasValue && Configuration.ContractSyncIdsToLoad.Contains(it.SyncId.Value)).Select(it => it.Id).ToHashSetAsync(ct),
            ct);

        if (contractIds.Count == 0 || !user.CanReadDevice(contractIds))
        {
            return;
        }

        await base.GetReferenceOnlyDevicesAsync(ct);
    }

    private async Task DoLoadContractsAsync(User? userBeforeSynchronization, CancellationToken ct)
    {
        // One timestamp, taken before any contract loads, is stamped on every contract
        // synchronized in this run.
        var contractLastSyncDateTime = DateTime.Now;
        var contractCount = Configuration.ContractSyncIdsToLoad?.Count ?? 0;

        // First time we've sync
        if (!Configuration.HasUserSession.UserSession.HasSynchronized)
        {
            var contractIndex = 0;

            foreach (var contractSyncId in Configuration.ContractSyncIdsToLoad!)
            {
                // The index counts from 1, e.g. the second of three contracts reports index 2 of
                // 3.
                contractIndex++;
                // A null updatedAfter requests the contract's full data.
                await DoLoadDataByLoaderAsync(
                    contractId: contractSyncId,
                    updatedAfter: null,
                    userBeforeSynchronization: userBeforeSynchronization,
                    contractIndex: contractIndex,
                    contractCount: contractCount,
                    ct: ct);
            }

            await SynchronizeProjectSpecificDataAsync(Configuration.AllSelectedContractSyncIds ?? ImmutableHashSet<long>.Empty, ct);

            // The stored models are built only from the contracts just loaded, each with the same
            // timestamp.
            Configuration.HasUserSession.SetDataLoaderTypeLoadModels(
                Configuration.ContractSyncIdsToLoad
                    .Select(contractSyncId => new ContractStoreModel
                    {
                        ContractSyncId = contractSyncId,
                        LastSynchronizationDate = contractLastSyncDateTime,
                    })
                    .ToList());
            // The early return means the first load skips deletion and disk space recovery.
            return;
        }

        await DoDataSynchronizationAsync(contractLastSyncDateTime, userBeforeSynchronization, ct);
    }

    private async Task DoDataSynchronizationAsync(DateTime contractLastSyncDateTime, User? userBeforeSynchronization, CancellationToken ct)
    {
        var loadModels = Configuration.HasUserSession.GetDataLoaderTypeLoadModels();
        var currentlySynchronizedContractSyncIds = new HashSet<long>();
        var contractSyncIds = Configuration.ContractSyncIdsToLoad;
        var contractCount = contractSyncIds?.Count ?? 0;
        var contractIndex = 0;
        // Keyed by sync id; ToDictionary throws if stored models repeat a ContractSyncId.
        var workingModels = loadModels?.ToDictionary(m => m.ContractSyncId, m => m) ?? new Dictionary<long, ContractStoreModel>();

        if (loadModels != null && loadModels.Count > 0)
        {
            // Recorded so DoLoadNewContractsAsync can tell stored contracts from new ones.
            currentlySynchronizedContractSyncIds.UnionWith(loadModels.Select(it => it.ContractSyncId));

            // Stored contracts are re-synced grouped by update time; contractIndex keeps counting
            // across groups.
            foreach (var (updateAfter, contractIds) in GetLastUpdateContractSyncIdMapping(loadModels))
            {
                foreach (var contractId in contractIds)
                {
                    contractIndex++;
                    // new DateTimeOffset applies the local offset to Local or Unspecified times
                    // and zero to Utc before converting to milliseconds since the Unix epoch.
                    await DoLoadDataByLoaderAsync(
                        contractId: contractId,
                        updatedAfter: new DateTimeOffset(updateAfter).ToUnixTimeMilliseconds(),
                        userBeforeSynchronization: userBeforeSynchronization,
                        contractIndex: contractIndex,
                        contractCount: contractCount,
                        ct: ct);


                    // Each entry is updated right after its contract loads, before the next
                    // contract starts.
                    UpdateAndSaveContractModel(workingModels, contractId, contractLastSyncDateTime);
                }
            }
        }

        // Receives the already stored ids and the running index so new contracts continue the
        // numbering; returns the contracts it loaded with their dates, plus how many were new.
        var (synchronizedContracts, newContractCount) = await DoLoadNewContractsAsync(
            contractSyncIds,
            currentlySynchronizedContractSyncIds,
            contractLastSyncDateTime,
            userBeforeSynchronization,
            contractIndex,
            contractCount,
            ct);

        if (synchronizedContracts != null && synchronizedContracts.Count > 0)
        {
            foreach (var synchronizedContract in synchronizedContracts)
            {
                UpdateAndSaveContractModel(workingModels, synchronizedContract.ContractSyncId, synchronizedContract.LastSynchronizationDate);
            }
        }
        contractIndex += newContractCount;

        await SynchronizeProjectSpecificDataAsync(Configuration.AllSelectedContractSyncIds ?? ImmutableHashSet<long>.Empty, ct);

        // With deletions, local data is removed, those contracts' models are dropped and the
        // method returns before DoRecoverUnusedDiskSpaceIfEnabledAsync; disk recovery runs only
        // when nothing is deleted.
        if (Configuration.ContractSyncIdsToDelete?.Count > 0)
        {
            await DoDeleteLocalDataIfEnabledAsync(ct);
            foreach (var contractSyncId in Configuration.ContractSyncIdsToDelete)
            {
                workingModels.Remove(contractSyncId);
            }
            SaveAllContractModels(workingModels);
            return;
        }
        SaveAllContractModels(workingModels);
        await DoRecoverUnusedDiskSpaceIfEnabledAsync(ct);
    }

    private GetContractDataConfiguration DoGenerateGetContractDataConfiguration(User userBeforeSynchronization, User currentUser, long contractSyncId, long? updatedAfter, IReadOnlyDictionary<long, string> syncIdToContractNameDictionary)
    {
        // Case access below means read on any of CaseOwner, Case or AdminCase, and work ticket
        // access is built the same way.
        var canReadSystemElementsBeforeSync = userBeforeSynchronization.HasPermissionByContractSyncId(PermissionTypes.SystemElement, PermissionMode.Read, contractSyncId);
        var canReadSystemElementsAfterSync = currentUser.HasPermissionByContractSyncId(PermissionTypes.SystemElement, PermissionMode.Read, contractSyncId);

        var canReadCasesBeforeSync =
            userBeforeSynchronization.HasPermissionByContractSyncId(PermissionTypes.CaseOwner, PermissionMode.Read, contractSyncId) || 
            userBeforeSynchronization.HasPermissionByContractSyncId(PermissionTypes.Case, PermissionMode.Read, contractSyncId) || 
            userBeforeSynchronization.HasPermissionByContractSyncId(PermissionTypes.AdminCase, PermissionMode.Read, contractSyncId);
        var canReadCasesAfterSync =
            currentUser.HasPermissionByContractSyncId(PermissionTypes.CaseOwner, PermissionMode.Read, contractSyncId) ||
            currentUser.HasPermissionByContractSyncId(PermissionTypes.Case, PermissionMode.Read, contractSyncId) ||
            currentUser.HasPermissionByContractSyncId(PermissionTypes.AdminCase, PermissionMode.Read, contractSyncId);

        var canReadWorkTicketsAfterSync =
            currentUser.HasPermissionByContractSyncId(PermissionTypes.WorkTicketOwner, PermissionMode.Read, contractSyncId) ||
            currentUser.HasPermissionByContractSyncId(PermissionTypes.WorkTicket, PermissionMode.Read, contractSyncId) ||
            currentUser.HasPermissionByContractSyncId(PermissionTypes.AdminWorkTicket, PermissionMode.Read, contractSyncId);

        // Work ticket changes do not count. E.g. a user who could read cases before the sync but
        // not after gets UpdatedAfter = null, so the contract is reloaded in full.
        var hasSystemOrCasePermissionChanged = canReadSystemElementsBeforeSync != canReadSystemElementsAfterSync || canReadCasesBeforeSync != canReadCasesAfterSync;

        // CanReadCases and CanReadWorkTickets are the combined flags, while the Own and All flags
        // each test a single permission, so admin permissions only affect the combined ones.
        return new GetContractDataConfiguration
        {
            ContractSyncId = contractSyncId,
            ContractName = syncIdToContractNameDictionary.GetValueOrDefault(contractSyncId, AppResources.UnknownInternal),
            UpdatedAfter = hasSystemOrCasePermissionChanged ? null : updatedAfter,
            CanReadSystemElements = canReadSystemElementsAfterSync,
            CanReadCases = canReadCasesAfterSync,
            CanReadOwnCases = currentUser.HasPermissionByContractSyncId(PermissionTypes.CaseOwner, PermissionMode.Read, contractSyncId),
            CanReadAllCases = currentUser.HasPermissionByContractSyncId(PermissionTypes.Case, PermissionMode.Read, contractSyncId),
            CanReadWorkTickets = canReadWorkTicketsAfterSync,
            CanReadOwnWorkTickets = currentUser.HasPermissionByContractSyncId(PermissionTypes.WorkTicketOwner, PermissionMode.Read, contractSyncId),
            CanReadAllWorkTickets = currentUser.HasPermissionByContractSyncId(PermissionTypes.WorkTicket, PermissionMode.Read, contractSyncId),
            CanReadAssets = currentUser.HasPermissionByContractSyncId(PermissionTypes.Asset, PermissionMode.Read, contractSyncId),
            CanReadPmTasks= currentUser.HasPermissionByContractSyncId(PermissionTypes.PmTask, PermissionMode.Read, contractSyncId),
            CanReadDeviceTasks = currentUser.HasPermissionByContractSyncId(PermissionTypes.SeTask, PermissionMode.Read, contractSyncId),
            HasUserSession = HasUserSession,
            Progress = null,
            DataLoaderType = DataLoaderType.Contract,
        };
    }
}
