/*
 * Loads sustainment data by assignment, and gates a cross-contract device download on a permission
 * held by the injected all-system-elements manager. LoadDataAsync initializes that manager before
 * running the base load, so the permission and its stored device sync ids are ready before any
 * load step reads them. The protected helpers fetch devices across contracts when allowed. They
 * choose between contract-wide and per-device model loading. They also pull reference SRs, their
 * updates and the updates of their linked WTs, using sync ids already stored in the local
 * database.
 */
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities.DataLoader.Progress;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities.DataLoader;

public abstract class BaseSustainmentDataLoader : BaseDataLoader
{
    /// <summary>
    /// Supplies the permission flag and receives the device sync ids gathered by the cross-contract
    /// device fetch.
    /// </summary>
    private readonly ISustainmentAllSystemElementsManager sustainmentAllSystemElementsManager;

    protected BaseSustainmentDataLoader(
        IDataActionExecutor dataActionExecutor,
        INetworkActionExecutor networkActionExecutor,
        IMemoryMonitor memoryMonitor,
        IDrawingManager drawingManager,
        IDeviceBorderColorCacheManager deviceBorderColorCacheManager,
        IDownloadManager downloadManager,
        IFileManager fileManager,
        IHasUserSession hasUserSession,
        IServerUpdateQueueService serverUpdateQueueService,
        ISustainmentAllSystemElementsManager sustainmentAllSystemElementsManager,
        IEventBus eventBus,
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
        // A null manager fails at construction, so the later permission checks and updates never
        // run against null.
        this.sustainmentAllSystemElementsManager = sustainmentAllSystemElementsManager ?? throw new ArgumentNullException(nameof(sustainmentAllSystemElementsManager));
    }

    /// <summary>
    /// Always true for every sustainment loader, so anything consulting this property treats the
    /// local database as one to delete before syncing.
    /// </summary>
    public override bool DeleteLocalDatabaseBeforeSync => true;

    protected override bool UserHasSustainmentAllSystemElementsPermission => sustainmentAllSystemElementsManager.UserHasSustainmentAllSystemElementsPermission;

    protected override DataLoaderType GetDataLoaderType()
    {
        return DataLoaderType.ByAssignment;
    }

    public override async Task LoadDataAsync(CancellationToken ct)
    {
        // Must complete before the base load, because the permission read by the helpers below
        // comes from this manager.
        await sustainmentAllSystemElementsManager.Initialize(ct);

        await base.LoadDataAsync(ct);
    }

    /// <summary>
    /// Without the permission, a ByAssignment configuration returns with nothing fetched. Any other
    /// configuration still fetches devices, but processing of them can be switched off below.
    /// </summary>
    protected async Task LoadAllSystemElementsIfUserIsAuthorizedAsync(CancellationToken ct)
    {
        var userHasSustainmentAllSystemElementsPermission = sustainmentAllSystemElementsManager.UserHasSustainmentAllSystemElementsPermission;

        if (!userHasSustainmentAllSystemElementsPermission)
        {
            // If user doesn't have the permission, and we're when loading data by assignment, bail. We don't want
            // to include elements that they don't have access to.

            if (Configuration.DataLoaderType == DataLoaderType.ByAssignment)
            {
                return;
            }
        }
        else
        {
            Logger.LogDebug("{TypeName}: User has sustainment load all system elements permission", GetType().Name);
        }

        // Any exception, including cancellation, goes to OnIgnoredException and is not rethrown,
        // so the caller carries on with its remaining steps.
        try
        {
            // With the permission this is always true. Without it, execution only reaches here for
            // a non-ByAssignment type, so the value then depends on the session. For example,
            // ByCategory with HasSynchronized true gives false, and the step is reported as
            // removing revoked devices.
            var loadAllDevices = userHasSustainmentAllSystemElementsPermission || !HasUserSession.UserSession.HasSynchronized || Configuration.DataLoaderType == DataLoaderType.ByAssignment;

            ReportStep(DataLoadProgressStep.LoadingAllDevicesOrRemovingRevokedDevices, new DataLoadProgressTokens { LoadAllDevices = loadAllDevices });

            await NetworkActionExecutor.Run(async (dc, client, ct) =>
            {
                // Processing of received devices is skipped only when the user lacks the
                // permission and the contract-map behaviour is off.
                var action = new GetDevicesByContractNetworkAction(
                    hasUserSession: HasUserSession,
                    contractIds: null,
                    updatedAfter: null,
                    dataLoaderType: Configuration.DataLoaderType)
                {
                    DoNotProcessReceivedDevices = !userHasSustainmentAllSystemElementsPermission && !BranchBehaviors.IsGetDeviceContractMapFunctionalityEnabled
                };

                // Seeds the action with the device sync ids already stored locally, read through
                // the same context, before anything is fetched.
                await action.PresetAlreadyOnDeviceDeviceSyncIds(dc, ct);

                // Streaming import is used only when its branch flag is on, the client serializes
                // JSON, and received devices are to be processed. Otherwise the data is fetched in
                // full and then processed as a second step.
                if (BranchBehaviors.IsUsingStreamingJsonImport && client.DtoSerializer is JsonDtoSerializer && !action.DoNotProcessReceivedDevices)
                {
                    await action.ExecuteStreamingAsync(dc, client, ct);
                }
                else
                {
                    await action.FetchData(client, ct);
                    await action.ProcessData(dc, ct);
                }

                // Only update the device sync ids when the user has the permission. We do this for the implicit case of having
                // the assignment and not wanting to remove the assigned one. This lets us keep track of devices from all contracts.

                if (userHasSustainmentAllSystemElementsPermission)
                {
                    await sustainmentAllSystemElementsManager.UpdateAsync(action.DeviceSyncIds, ct);
                }
            },
            NetworkActionType.NonInteractive,
            ct);
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
        }
    }

    /// <summary>
    /// With the permission, models are loaded per contract. Without it, they are loaded for the
    /// devices already in the local database. If there are none, nothing is requested.
    /// </summary>
    protected async Task LoadDeviceAccModelsForSustainmentAsync(ISet<long> contractSyncIds, CancellationToken ct)
    {
        if (sustainmentAllSystemElementsManager.UserHasSustainmentAllSystemElementsPermission)
        {
            await LoadDeviceAccModelsByContractAsync(contractSyncIds, ct);
            return;
        }

        // User doesn't have the permission, meaning not all devices were loaded, so we need to load model data that
        // was copied to the user's device from the device map on all loaded devices.

        var loadedDeviceSyncIds = await DataActionExecutor.Run(
            async (dc, ct) => await dc.Set<Device>()
                .Where(it => it.SyncId.HasValue)
                .Select(it => it.SyncId!.Value)
                .ToHashSetAsync(ct),
            ct);

        // No local devices with a sync id means there are no device models to ask for.
        if (loadedDeviceSyncIds.Count == 0)
        {
            return;
        }

        await LoadDeviceAccModelsByDeviceAsync(loadedDeviceSyncIds, ct);
    }

    /// <summary>
    /// Runs three downloads in order: reference SRs, then their updates, then the updates of WTs
    /// linked to them. It stops early when no reference SRs or no linked WTs exist locally.
    /// </summary>
    protected async Task DownloadReferenceSrsAsync(CancellationToken ct)
    {
        // Download reference SrBases (full records)
        var referenceSrSyncIds = await GetReferenceSrSyncIdsAsync(ct);

        if (referenceSrSyncIds.Count == 0)
        {
            return;
        }

        await new GetSrsNetworkAction(referenceSrSyncIds)
            .WithPreAction(() => ReportStep(DataLoadProgressStep.LoadingCases))
            .Run(NetworkActionExecutor, DataActionExecutor, MemoryMonitor, ct);

        // Download reference SR updates
        await new GetSrUpdatesNetworkAction(referenceSrSyncIds)
            .WithPreAction(() => ReportStep(DataLoadProgressStep.LoadingCaseUpdates))
            .Run(NetworkActionExecutor, DataActionExecutor, MemoryMonitor, ct);

        // Download WtUpdates
        var workTicketSyncIds = await GetWorkTicketSyncIdsFromCaseSyncIdsAsync(referenceSrSyncIds, ct);

        if (workTicketSyncIds.Count == 0)
        {
            return;
        }

        await new GetWtUpdatesNetworkAction(workTicketSyncIds)
            .WithPreAction(() => ReportStep(DataLoadProgressStep.LoadingWorkTicketUpdates))
            .Run(NetworkActionExecutor, DataActionExecutor, MemoryMonitor, ct);
    }

    /// <summary>
    /// Collects the sync ids of SRs that pass RefOnly, skipping rows without a sync id.
    /// </summary>
    private Task<HashSet<long>> GetReferenceSrSyncIdsAsync(CancellationToken ct)
    {
        return DataActionExecutor.Run(
            async (dc, ct) => await dc.Set<SR>().RefOnly()
                .Where(it => it.SyncId.HasValue)
                .Select(it => it.SyncId!.Value)
                .ToHashSetAsync(ct),
            ct);
    }

    /// <summary>
    /// Matches WTs whose own sync id and whose SR's sync id are both set, and whose SR sync id is
    /// in the given set.
    /// </summary>
    private Task<HashSet<long>> GetWorkTicketSyncIdsFromCaseSyncIdsAsync(HashSet<long> referenceSrSyncIds, CancellationToken ct)
    {
        return DataActionExecutor.Run(
            async (dc, ct) => await dc.Set<WT>()
                .Where(it => it.SyncId.HasValue && it.Sr.SyncId.HasValue && referenceSrSyncIds.Contains(it.Sr.SyncId!.Value))
                .Select(it => it.SyncId!.Value)
                .ToHashSetAsync(ct),
            ct);
    }
}
