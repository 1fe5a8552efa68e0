using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities.DataLoader.Progress;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities.DataLoader;

/// <summary>
/// Base implementation for data loaders that handles common download-sync logic
/// </summary>
public abstract class BaseDataLoader : IDataLoader
{
    private readonly IHasUserSession _hasUserSession;

    /// <summary>
    /// Logger for the data loader implementation
    /// </summary>
    private Microsoft.Extensions.Logging.ILogger? logger;

    /// <summary>
    /// Data action executor for database operations.
    /// </summary>
    protected readonly IDataActionExecutor DataActionExecutor;
    /// <summary>
    /// Network action executor for API calls.
    /// </summary>
    protected readonly INetworkActionExecutor NetworkActionExecutor;
    /// <summary>
    /// Memory monitor service for managing memory usage.
    /// </summary>
    protected readonly IMemoryMonitor MemoryMonitor;
    /// <summary>
    /// Drawing manager service for managing drawing-related operations.
    /// </summary>
    protected readonly IDrawingManager DrawingManager;
    /// <summary>
    /// Device border color cache manager for caching device border colors.
    /// </summary>
    protected readonly IDeviceBorderColorCacheManager DeviceBorderColorCacheManager;
    /// <summary>
    /// Download manager for handling file downloads.
    /// </summary>
    protected readonly IDownloadManager DownloadManager;
    /// <summary>
    /// File manager for handling file operations.
    /// </summary>
    protected readonly IFileManager FileManager;
    /// <summary>
    /// User session manager for accessing user-specific settings.
    /// </summary>
    protected readonly IHasUserSession HasUserSession;
    /// <summary>
    /// Server update queue service for handling server updates and synchronization.
    /// </summary>
    protected readonly Actions.Queue.IServerUpdateQueueService ServerUpdateQueueService;
    /// <summary>
    /// Event bus for publishing events within the application.
    /// </summary>
    protected readonly IEventBus EventBus;
    /// <summary>
    /// Configuration settings for data loading operations.
    /// </summary>
    protected readonly DataLoadConfiguration Configuration;
    private readonly DataLoadProgressPlan progressPlan;

    /// <summary>
    /// Returns True if local SQLite database should be deleted before syncing
    /// </summary>
    public virtual bool DeleteLocalDatabaseBeforeSync => false;

    /// <summary>
    /// Progress sequence definition for the current loader.
    /// </summary>
    protected DataLoadProgressSequence ProgressSequence => progressPlan.Sequence;
    /// <summary>
    /// Progress message formatter for the current loader.
    /// </summary>
    protected IDataLoadProgressFormatter ProgressFormatter => progressPlan.Formatter;
    /// <summary>
    /// Tokens associated with the step currently being reported.
    /// </summary>
    protected DataLoadProgressTokens CurrentProgressTokens { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseDataLoader"/> class.
    /// </summary>
    /// <param name="dataActionExecutor">The data action executor for database operations.</param>
    /// <param name="networkActionExecutor">The network action executor for API calls.</param>
    /// <param name="memoryMonitor">The memory monitor service for managing memory usage.</param>
    /// <param name="drawingManager">The drawing manager service for managing drawing-related operations.</param>
    /// <param name="deviceBorderColorCacheManager">The device border color cache manager for caching device border colors.</param>
    /// <param name="downloadManager">The download manager for handling file downloads.</param>
    /// <param name="fileManager">The file manager for handling file operations.</param>
    /// <param name="hasUserSession">The user session manager for accessing user-specific settings.</param>
    /// <param name="serverUpdateQueueService">The server update queue service for handling server updates and synchronization.</param>
    /// <param name="eventBus">The event bus for publishing events within the application.</param>
    /// <param name="configuration">The configuration settings for data loading operations.</param>
    /// <exception cref="ArgumentNullException">Thrown when any required argument is null.</exception>
    protected BaseDataLoader(
        IDataActionExecutor dataActionExecutor,
        INetworkActionExecutor networkActionExecutor,
        IMemoryMonitor memoryMonitor,
        IDrawingManager drawingManager,
        IDeviceBorderColorCacheManager deviceBorderColorCacheManager,
        IDownloadManager downloadManager,
        IFileManager fileManager,
        IHasUserSession hasUserSession,
        Actions.Queue.IServerUpdateQueueService serverUpdateQueueService,
        IEventBus eventBus,
        DataLoadConfiguration configuration
    )
    {
        _hasUserSession = hasUserSession;

        this.DataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.NetworkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
        this.MemoryMonitor = memoryMonitor ?? throw new ArgumentNullException(nameof(memoryMonitor));
        this.DrawingManager = drawingManager ?? throw new ArgumentNullException(nameof(drawingManager));
        this.DeviceBorderColorCacheManager = deviceBorderColorCacheManager ?? throw new ArgumentNullException(nameof(deviceBorderColorCacheManager));
        this.DownloadManager = downloadManager ?? throw new ArgumentNullException(nameof(downloadManager));
        this.FileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        this.HasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.ServerUpdateQueueService = serverUpdateQueueService ?? throw new ArgumentNullException(nameof(serverUpdateQueueService));
        this.EventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        this.Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        // The progress plan is built once from the configuration; ProgressSequence and
        // ProgressFormatter always read from this same plan.
        this.progressPlan = DataLoadProgressPlanFactory.Create(configuration);
    }

    /// <summary>
    /// Logger for the data loader implementation
    /// </summary>
    protected Microsoft.Extensions.Logging.ILogger Logger => LazyInitializer.EnsureInitialized(ref logger, () => Logging.GetLogger(GetType()));

    /// <summary>
    /// Returns the type of data loader being executed
    /// </summary>
    /// <returns>The type of data loader</returns>
    protected abstract DataLoaderType GetDataLoaderType();

    /// <summary>Whether the user may load every system element (the sustainment loaders know it).</summary>
    protected virtual bool UserHasSustainmentAllSystemElementsPermission => false;

    /// <summary>
    /// Loads data for the sync data loader
    /// </summary>
    /// <param name="ct">Cancellation token to handle task cancellation</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task LoadDataAsync(CancellationToken ct)
    {
        var totalWatch = Stopwatch.StartNew();
        Logger.LogInformation("Executing {TypeName} LoadDataAsync...", this.GetType().Name);

        // DELETE UNSYNCHRONIZED ENTITIES INTO SEPARATE ACTION, NOT INSIDE TRANSACTION
        if (Configuration.DataLoaderType.IsContractLoadingType())
        {
            // Only contract loading types clear unsynchronized entities. This runs and completes
            // as a separate action before any download starts.
            await DataActionExecutor.Run(new DeleteUnsynchronizedEntitiesAction(), ct);
        }

        // DOWNLOAD/SYNCING STARTING POINT
        await DoLoadDataAsync(ct);
        // Work form data is resolved only after the primary load finishes, so it sees the freshly
        // downloaded data.
        await ResolveWorkFormDataAsync(ct);

        Logger.LogInformation("{TypeName} LoadDataAsync completed. Elapsed: {Elapsed}", this.GetType().Name, totalWatch.Elapsed);
    }

    /// <summary>
    /// Loads the primary data for the sync data loader
    /// </summary>
    /// <param name="ct">Cancellation token to handle task cancellation</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected abstract Task DoLoadDataAsync(CancellationToken ct);

    /// <summary>
    /// Resolves data for work forms
    /// </summary>
    /// <param name="ct">Cancellation token to handle task cancellation</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected virtual Task ResolveWorkFormDataAsync(CancellationToken ct)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Reports a structured progress step using the runtime formatter.
    /// </summary>
    protected void ReportStep(DataLoadProgressStep step, DataLoadProgressTokens tokens = default, bool includeDoNotCloseMessage = false)
    {
        // The "do not close" notice is sent as its own update, before the step update, so it
        // reaches the progress listener first.
        if (includeDoNotCloseMessage)
        {
            ProgressUpdate doNotCloseUpdate = new()
            {
                SecondaryMessage = AppResources.PleaseDoNotCloseTheAppOrLockTheDeviceBeforeSyncingCompletes
            };
            Configuration.Progress?.Report(doNotCloseUpdate);
        }

        // Per-call tokens are layered over CurrentProgressTokens, so a step label keeps the
        // current contract context unless the caller overrides it.
        DataLoadProgressTokens effectiveTokens = MergeTokens(CurrentProgressTokens, tokens);
        string label = ProgressSequence.GetDefinition(step).StepLabel(effectiveTokens);

        ProgressUpdate baseUpdate = new()
        {
            Message = label,
            StepLabel = label,
        };

        // The formatter receives the whole sequence as well as the step, so the final message can
        // depend on where the step sits in the plan.
        ProgressUpdate formattedUpdate = ProgressFormatter.Format(step, baseUpdate, ProgressSequence, effectiveTokens);
        Configuration.Progress?.Report(formattedUpdate);
    }

    private static DataLoadProgressTokens MergeTokens(
        DataLoadProgressTokens current,
        DataLoadProgressTokens next)
    {
        // A null, empty or whitespace contract name likewise keeps the current name.
        string contractName = string.IsNullOrWhiteSpace(next.ContractName) ? current.ContractName : next.ContractName;
        // A zero count or index in the new tokens means "not set" and keeps the current value. An
        // explicit zero can therefore never clear a previously reported contract count or index.
        int contractCount = next.ContractCount == 0 ? current.ContractCount : next.ContractCount;
        int contractIndex = next.ContractIndex == 0 ? current.ContractIndex : next.ContractIndex;

        // Every other token field comes from the new tokens unchanged; only the contract name,
        // count and index fall back to the current step's values.
        return next with
        {
            ContractName = contractName,
            ContractCount = contractCount,
            ContractIndex = contractIndex,
        };
    }

    /// <summary>
    /// Synchronizes the static data between remote and local storage
    /// </summary>
    /// <param name="contractSyncIds">The contract sync IDs to synchronize app data (assets/locations)</param>
    /// <param name="ct">Cancellation token to handle task cancellation</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected async Task SynchronizeStaticDataAsync(ISet<long> contractSyncIds, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        ReportStep(DataLoadProgressStep.SynchronizingStaticData);

        // A null or empty set means one unscoped static data request instead of per-contract
        // batches.
        if (contractSyncIds is not null && contractSyncIds.Count > 0)
        {
            // Contract sync IDs are sent in batches of at most 150 per request.
            await CollectionMemoryHelper.ProcessInBatchesAsync(contractSyncIds, 150, async batch =>
            {
                // Each batch is copied into a new set that shadows the outer parameter, so the
                // request never holds the caller's collection.
                var contractSyncIds = batch.ToHashSet();
                // A new remover is created for every batch. Non-contract loader types pass null,
                // so no contract entities are removed for them.
                var entityRemover = Configuration.DataLoaderType.IsContractLoadingType()
                    ? new ContractEntityRemover(DataActionExecutor, FileManager, DrawingManager, HasUserSession, EventBus, ServerUpdateQueueService)
                    : null;

                await NetworkActionExecutor.Run(new UpdateStaticDataNetworkAction(Configuration, entityRemover)
                {
                    ContractSyncIds = contractSyncIds.Count > 0 ? contractSyncIds : null,
                    UpdatedAfter = Configuration.UpdatedAfter
                }, ct);
            });
        }
        else
        {
            await NetworkActionExecutor.Run(new UpdateStaticDataNetworkAction(Configuration, null)
            {
                UpdatedAfter = Configuration.UpdatedAfter
            }, ct);
        }

        // The user is read from the local database after static data is stored, and its
        // permissions decide which extra lists are fetched. With no local user, job numbers and
        // labor categories are skipped silently.
        User? currentUser = await UserQueries.GetUserAsync(
            DataActionExecutor,
            Configuration.HasUserSession,
            ct);
        if (currentUser is null)
        {
            return;
        }

        if (currentUser.CanReadJobNumber())
        {
            await NetworkActionExecutor.Run(new UpdateJobNumbersNetworkAction()
            {
                UpdatedAfter = Configuration.UpdatedAfter
            }, ct);
        }

        if (currentUser.CanReadLaborCategories())
        {
            await NetworkActionExecutor.Run(new UpdateLaborCategoriesNetworkAction(), ct);
        }
    }

    /// <summary>
    /// Removes deleted entities from the local database. Used for incremental syncing.
    /// </summary>
    /// <param name="ct">Cancellation token to handle task cancellation</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected async Task RemoveDeletedEntitiesAsync(CancellationToken ct)
    {
        // With no UpdatedAfter there is no incremental window, so nothing is requested. Both steps
        // are still reported so the progress sequence advances the same way as in an incremental
        // sync.
        if (Configuration.UpdatedAfter is null)
        {
            ReportStep(DataLoadProgressStep.RemovingDeletedAssets);
            ReportStep(DataLoadProgressStep.RemovingDeletedCases);
            return;
        }

        const long OneDayMilliseconds = 86_400_000L;
        // The deletion window starts one day before UpdatedAfter, so the two windows overlap by a
        // day. For example, an UpdatedAfter of 1_700_086_400_000 ms becomes 1_700_000_000_000 ms
        // for both deleted-asset and deleted-case requests.
        long updatedAfter = Configuration.UpdatedAfter.Value - OneDayMilliseconds;

        ReportStep(DataLoadProgressStep.RemovingDeletedAssets);
        await NetworkActionExecutor.Run(new GetDeletedAssetsNetworkAction() { UpdatedAfter = updatedAfter }, ct);

        ReportStep(DataLoadProgressStep.RemovingDeletedCases);
        await NetworkActionExecutor.Run(new GetDeletedCasesNetworkAction() { UpdatedAfter = updatedAfter }, ct);
    }

    /// <summary>
    /// Loads recent activities for the dashboard
    /// </summary>
    /// <param name="contractSyncIds">The contract sync IDs to filter activities</param>
    /// <param name="ct">Cancellation token to handle task cancellation</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected async Task LoadRecentActivitiesAsync(ISet<long> contractSyncIds, CancellationToken ct)
    {
        // Permissions are checked against local contract IDs. Sync IDs with no local contract are
        // dropped before the check.
        var contractIds = await GetContractIdsFromSyncIdsAsync(contractSyncIds, ct);

        var currentUser = await DoLoadCurrentUserAsync(ct);
        // The step is reported even when activities are skipped, so the progress sequence stays in
        // step whether or not the download runs.
        if (currentUser is null || !currentUser.CanCreateActivity(contractIds))
        {
            ReportStep(DataLoadProgressStep.LoadingActivities);
            return;
        }

        // The window starts at local midnight seven days back. A sync run mid-afternoon today asks
        // for activities from 00:00 on the date one week earlier.
        var dateTimeNow = DateTime.Now.Date;
        var lastWeek = dateTimeNow.AddDays(-7);
        await new GetActivitiesNetworkAction(HasUserSession.UserSession.UserId, lastWeek, true, Configuration).WithPreAction(() =>
            {
                ReportStep(DataLoadProgressStep.LoadingActivities);
            })
            .Run(NetworkActionExecutor, DataActionExecutor, MemoryMonitor, ct);
    }

    /// <summary>
    /// Loads asset and location data
    /// </summary>
    /// <param name="contractSyncIds">The contract sync IDs to filter assets and locations</param>
    /// <param name="drawingLoader">The drawing loader instance for loading drawing data</param>
    /// <param name="ct">Cancellation token to handle task cancellation</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected async Task LoadAssetAndLocationDataAsync(ISet<long> contractSyncIds, SustainmentDrawingLoader drawingLoader, CancellationToken ct)
    {
        // The drawing loader is required even when the contract set is empty, because the null
        // check runs first.
        ArgumentNullException.ThrowIfNull(drawingLoader);

        // GetAssetsNetworkAction is for the non-streaming import only; under streaming import the
        // contracts' assets are streamed, kept to the loaded devices unless the user holds the
        // all-system-elements permission.
        INetworkAction assets = BranchBehaviors.IsUsingStreamingJsonImport
            ? new GetAssetsByContractNetworkAction(contractSyncIds, Configuration.UpdatedAfter, Configuration.DataLoaderType) { UserHasSustainmentAllSystemElementsPermission = UserHasSustainmentAllSystemElementsPermission }
            : new GetAssetsNetworkAction();
        await assets.WithPreAction(() => ReportStep(DataLoadProgressStep.LoadingAssets)).Run(NetworkActionExecutor, DataActionExecutor, MemoryMonitor, ct);
        await new GetAssetSparesNetworkAction(Configuration)
        {
            ContractIds = contractSyncIds
        }.WithPreAction(() => ReportStep(DataLoadProgressStep.LoadingAssetSpares)).Run(NetworkActionExecutor, DataActionExecutor, MemoryMonitor, ct);

        // The set is copied so that UnionWith below does not change the caller's set.
        var locationContractSyncIds = new HashSet<long>(contractSyncIds);
        // Contracts from downloadable drawings are added only when at least one contract is
        // already in scope. An empty input stays empty and loads locations unscoped.
        if (locationContractSyncIds.Count > 0)
        {
            locationContractSyncIds.UnionWith(await drawingLoader.GetContractSyncIdsToDownloadAsync(ct));
        }

        // Up to 150 contracts go in one request. Larger sets are split into batches of 150, for
        // example 320 becomes 150, 150 and 20, and each batch reports LoadingLocations again.
        if (locationContractSyncIds.Count <= 150)
        {
            await LoadLocationsAsync(locationContractSyncIds, ct);
            return;
        }

        await CollectionMemoryHelper.ProcessInBatchesAsync(locationContractSyncIds, 150, batch =>
        {
            var contractSyncIds = batch.ToHashSet();
            return LoadLocationsAsync(contractSyncIds, ct);
        });
    }

    private Task LoadLocationsAsync(ISet<long> contractSyncIds, CancellationToken ct)
    {
        return new UpdateLocationsNetworkAction(Configuration)
        {
            ContractIds = contractSyncIds
        }.WithPreAction(() => ReportStep(DataLoadProgressStep.LoadingLocations)).Run(NetworkActionExecutor, DataActionExecutor, MemoryMonitor, ct);
    }

    /// <summary>
    /// Loads drawing device mapping data for currently downloaded drawings.
    /// </summary>
    /// <param name="contractSyncIds">The contract sync IDs to filter drawings.</param>
    /// <param name="drawingSyncIds">Additional drawing sync IDs to include.</param>
    /// <param name="ct">Cancellation token to handle task cancellation.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    protected virtual async Task LoadDrawingDeviceDataAsync(ISet<long> contractSyncIds, ISet<long> drawingSyncIds, CancellationToken ct)
    {
        // The request is skipped only when both scopes are null or empty. One non-empty scope is
        // enough to fetch mappings.
        if ((contractSyncIds is null || contractSyncIds.Count == 0) &&
            (drawingSyncIds is null || drawingSyncIds.Count == 0))
        {
            ReportStep(DataLoadProgressStep.LoadingDrawingDeviceMappings);
            return;
        }

        await new GetDrawingDevicesNetworkAction(contractSyncIds, drawingSyncIds).WithPreAction(
            () => ReportStep(DataLoadProgressStep.LoadingDrawingDeviceMappings))
            .Run(NetworkActionExecutor, DataActionExecutor, MemoryMonitor, ct);
    }

    /// <summary>
    /// Loads device ACC model assignments for contract scoped snapshot refreshes.
    /// Full contract sync must use direct network execution with explicit ACC navigation because
    /// the common <see cref="NetworkActionExecutorExtensions.Run(INetworkAction, INetworkActionExecutor, IDataActionExecutor, IMemoryMonitor, System.Threading.CancellationToken, int)"/> path detaches navigation owners.
    /// </summary>
    /// <param name="contractSyncIds">Contract sync IDs to load ACC assignments for.</param>
    /// <param name="ct">Cancellation token to handle task cancellation.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    protected Task LoadDeviceAccModelsByContractAsync(ISet<long>? contractSyncIds, CancellationToken ct)
    {
        // A null or empty contract scope reports the step and returns a completed task without any
        // network call.
        if (contractSyncIds is null || contractSyncIds.Count <= 0)
        {
            ReportStep(DataLoadProgressStep.LoadingAccModels);
            return Task.CompletedTask;
        }

        return new GetDeviceAccModelsNetworkAction(contractSyncIds, null).WithPreAction(
            () => ReportStep(DataLoadProgressStep.LoadingAccModels))
            .Run(NetworkActionExecutor,
            DataActionExecutor,
            MemoryMonitor,
            ct);
    }

    /// <summary>
    /// Loads device ACC model assignments for specific devices.
    /// Used by refresh-only operations that already resolved the target device scope.
    /// </summary>
    /// <param name="deviceSyncIds">Device sync IDs to load ACC assignments for.</param>
    /// <param name="ct">Cancellation token to handle task cancellation.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    protected Task LoadDeviceAccModelsByDeviceAsync(ISet<long>? deviceSyncIds, CancellationToken ct)
    {
        // A null or empty device scope reports the step and returns a completed task without any
        // network call.
        if (deviceSyncIds is null || deviceSyncIds.Count <= 0)
        {
            ReportStep(DataLoadProgressStep.LoadingAccModels);
            return Task.CompletedTask;
        }

        return new GetDeviceAccModelsNetworkAction(null, deviceSyncIds).WithPreAction(
            () => ReportStep(DataLoadProgressStep.LoadingAccModels))
            .Run(NetworkActionExecutor,
            DataActionExecutor,
            MemoryMonitor,
            ct);
    }

    /// <summary>
    /// Loads device transitions for devices already present on local drawings that have associated device tasks.
    /// </summary>
    /// <param name="ct">Cancellation token to handle task cancellation.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    protected async Task LoadDeviceTransitionsForDevicesOnDrawingsWithDeviceTasksAsync(CancellationToken ct)
    {
        // Only devices already on local drawings that have device tasks are considered. An empty
        // result means no transitions are requested.
        var deviceSyncIds = await DataActionExecutor.Run(DeviceSyncIdsForDeviceOnDrawingsWithDeviceTasksResolver.Resolve, ct);
        if (deviceSyncIds.Count == 0)
        {
            ReportStep(DataLoadProgressStep.LoadingDrawingDeviceTransitions);
            return;
        }

        // There is no update window and no limit, so transitions and attachments are fetched in
        // full for the resolved devices.
        await new GetDeviceUpdatesNetworkAction(
            contractId: null,
            deviceSyncIds,
            updatedAfter: null,
            transitionsOnly: false,
            attachmentsOnly: false).WithPreAction(
            () => ReportStep(DataLoadProgressStep.LoadingDrawingDeviceTransitions))
            .Run(NetworkActionExecutor,
            DataActionExecutor,
            MemoryMonitor,
            ct);
    }

    /// <summary>
    /// Synchronizes project-specific data that belongs to contracts a user has worked on
    /// </summary>
    /// <param name="contractSyncIds">The contract sync IDs to synchronize</param>
    /// <param name="ct">Cancellation token to handle task cancellation</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected async Task SynchronizeProjectSpecificDataAsync(ISet<long> contractSyncIds, CancellationToken ct)
    {
        // A null or empty set reports the step once and makes no request.
        if (contractSyncIds is null || !contractSyncIds.Any())
        {
            ReportStep(DataLoadProgressStep.LoadingContractSpecificData);
            return;
        }

        // Each batch of up to 150 contracts reports LoadingContractSpecificData again before its
        // own request.
        await CollectionMemoryHelper.ProcessInBatchesAsync(contractSyncIds, 150, async batch =>
        {
            var requestContractSyncIds = batch.ToHashSet();

            await new UpdateContractSpecificDataNetworkAction(requestContractSyncIds)
                    .WithPreAction(() => ReportStep(DataLoadProgressStep.LoadingContractSpecificData))
                .Run(NetworkActionExecutor,
                DataActionExecutor,
                MemoryMonitor,
                ct);
        });
    }

    /// <summary>
    /// Generates a cache for device border colors
    /// </summary>
    /// <param name="ct">Cancellation token to handle task cancellation</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected async Task GenerateDeviceColorBorderCacheAsync(CancellationToken ct)
    {
        // The step is reported before the cache rebuild, which reads the data already stored
        // locally.
        ReportStep(DataLoadProgressStep.GeneratingDeviceBorderColorCache);
        await DataActionExecutor.Run(new UpdateDeviceBorderColorCacheAction(DeviceBorderColorCacheManager).Execute, ct);
    }

    /// <summary>
    /// Generates the batch drawings download data
    /// </summary>
    /// <param name="contractSyncIds">The contract sync IDs to generate data for</param>
    /// <param name="ct">Cancellation token to handle task cancellation</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected async Task GenerateBatchDrawingDownloadsAsync(ICollection<long> contractSyncIds, CancellationToken ct)
    {
        // The step is reported before download entries are generated for the given contracts.
        ReportStep(DataLoadProgressStep.GeneratingDrawingDownloads);
        await DataActionExecutor.Run(new GenerateBatchDrawingsDownloadDataAction(DrawingManager, DownloadManager, contractSyncIds).Execute, ct);
    }

    /// <summary>
    /// Gets referenced devices that are not already in the local database
    /// </summary>
    /// <param name="ct">Cancellation token to handle task cancellation</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected virtual async Task GetReferenceOnlyDevicesAsync(CancellationToken ct)
    {
        // Reference-only devices are those that exist locally only through references and carry a
        // sync ID.
        var deviceSyncIds = await GetReferenceDeviceSyncIdsAsync(ct);
        if (deviceSyncIds.Count is 0)
        {
            ReportStep(DataLoadProgressStep.LoadingDeviceData);
            return;
        }

        // Run the network action repeatedly until there's no referenced controller devices left after update
        while (deviceSyncIds.Count != 0)
        {
            try
            {
                // Every pass reports LoadingDeviceData again, so the step can appear several times
                // in one sync.
                await new GetDevicesNetworkAction(deviceSyncIds)
                   .WithPreAction(() => ReportStep(DataLoadProgressStep.LoadingDeviceData))
                   .Run(NetworkActionExecutor,
                   DataActionExecutor,
                   MemoryMonitor,
                   ct);
            }
            catch (HttpStatusCodeException e) when (e.StatusCode is HttpStatusCode.NotFound)
            {
                // A 404 ends the whole loop, not just this pass. Any reference-only devices still
                // remaining are left as they are.
                e.OnIgnoredException();
                Logger.LogDebug(e, "Device is either not found / user has no access / disabled");
                return;
            }

            deviceSyncIds = await GetReferenceDeviceSyncIdsAsync(ct);
        }
    }

    /// <summary>
    /// Asynchronously gets The sync ids of discipline contracts user has worked on-
    /// </summary>
    /// <param name="ct">Cancellation token to handle task cancellation</param>
    /// <returns>Contract sync ids</returns>
    protected async Task<ISet<long>> GetContractsWorkedOnSyncIdsAsync(CancellationToken ct)
    {
        try
        {
            // Any failure, including cancellation, is logged and turned into an empty set. Callers
            // then continue as if the user had worked on no contracts.
            IList<long>? contractSyncIds = (await NetworkActionExecutor
                .Run(async (_, client, ct) => await client.SR.ContractWorkPerformedIds(
                    disciplineId: 14, ct: ct), NetworkActionType.Interactive, ct))?.Content?.Data;

            // A missing response, content or data list is also treated as no contracts.
            return contractSyncIds is null
                ? ImmutableHashSet<long>.Empty
                : contractSyncIds.ToHashSet();
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Contract Resolve Error: {Message}", e.Message);
            return ImmutableHashSet<long>.Empty;
        }
    }

    /// <summary>
    /// Loads PM results data
    /// </summary>
    /// <param name="ct">Cancellation token to handle task cancellation</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected async Task DoLoadPmResultsAsync(CancellationToken ct)
    {
        // SHOULD DOWNLOAD PREVIOUS AND CURRENT WEEK PM RESULTS
        if (!_hasUserSession.GetShouldDownloadPreviousPmResultsEnabled())
        {
            ReportStep(DataLoadProgressStep.LoadingPmTaskResults);
            return;
        }

        // FIND IN PROGRESS PM TASKS - CHECK TO SEE IF WE'VE EXCEEDED THRESHOLD
        var openPmTaskIds = await DataActionExecutor.Run(
            (DataContext dc, CancellationToken ct) => new GetNotCompletePmTasksAction().Execute(dc, ct), ct);

        // When more than 1000 tasks are open, the previous-results download is skipped entirely
        // rather than trimmed.
        if (openPmTaskIds.Count > 1000)
        {
            Logger.LogInformation(
                "Skipping previous PM results download because open PM task count {OpenPmTaskCount} exceeds threshold {OpenPmTaskThreshold}.",
                openPmTaskIds.Count,
                1000);
            ReportStep(DataLoadProgressStep.LoadingPmTaskResults);
            return;
        }

        // Failures in the results download are marked as ignored and do not stop the rest of the
        // sync.
        try
        {
            await new GetPmTaskResultsNetworkAction
                {
                    InProgressPmTasks = openPmTaskIds,
                }
                .WithPreAction(() => ReportStep(DataLoadProgressStep.LoadingPmTaskResults))
                .Run(NetworkActionExecutor, DataActionExecutor, MemoryMonitor, ct);
        }
        catch (Exception ex)
        {
            ex.OnIgnoredException();
        }
    }

    /// <summary>
    /// Loads unavailable schedule blocks data for user.
    /// </summary>
    /// <param name="ct">Cancellation token to handle task cancellation</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected async Task DoLoadUnavailableScheduleBlocksAsync(CancellationToken ct)
    {
        // Permissions come from the locally stored user that matches the current session.
        var currentUser = await DataActionExecutor.Run(
            (DataContext dc, CancellationToken ct) => UserQueries.GetUserAsync(dc, _hasUserSession, ct), ct);

        if (currentUser is null || !currentUser.CanReadUnavailableScheduleBlocksProfile())
        {
            ReportStep(DataLoadProgressStep.LoadingUnavailableScheduleBlocks);
            return;
        }

        // Failures in the schedule block download are marked as ignored and do not stop the rest
        // of the sync.
        try
        {
            await new GetUnavailableScheduleBlocksNetworkAction
                {
                    UserId = HasUserSession.UserSession.UserId
                }
                .WithPreAction(() => ReportStep(DataLoadProgressStep.LoadingUnavailableScheduleBlocks))
                .Run(NetworkActionExecutor, DataActionExecutor, MemoryMonitor, ct);
        }
        catch (Exception ex)
        {
            ex.OnIgnoredException();
        }
    }

    /// <summary>
    /// Loads the current user
    /// </summary>
    /// <param name="ct">Cancellation token to handle task cancellation</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected Task<User?> DoLoadCurrentUserAsync(CancellationToken ct)
    {
        // The user is matched on SyncId against the session user ID and read without tracking, so
        // changes to it are not saved by this context. Returns null when no local user matches.
        return DataActionExecutor.Run((DataContext dc, CancellationToken ct) => dc.Set<User>()
            .GetUserPermissions()
            .AsNoTracking()
            .FirstOrDefaultAsync(it => it.SyncId == HasUserSession.UserSession.UserId, ct), ct);
    }

    /// <summary>
    /// Handles the disposal of assets without device(s).
    /// </summary>
    /// <param name="dc">An instance of the SQLiteRepository context.</param>
    /// <param name="ct">Cancellation token to handle task cancellation</param>
    protected static async Task RemoveDisposedAssetsWithoutDevicesAsync(DataContext dc, CancellationToken ct)
    {
        // First, get the state IDs for "DISPOSE_TARGET" types
        var disposedStateIds = await AssetQueries.GetAssetStateIdsByTypeAsync(
            dc,
            InventoryLogicalStateType.DisposeTarget.GetEnumMemberAttributeValue(),
            ct);

        // Then, find and delete assets that are in those states and have no devices
        await dc.Set<Asset>()
            .Where(it => it.StateId.HasValue && disposedStateIds.Contains(it.StateId.Value) && it.Devices.Count == 0)
            .ExecuteDeleteWithBackoffAsync(ct);
    }
    #region NETWORK SECTION - ONLY RUN THESE WHEN DOWNLOADING/MANAGING DATA

    /// <summary>
    /// Loads user-assigned production cells for the current user in arrows mode.
    /// </summary>
    /// <param name="contractSyncIds">Contract sync IDs in scope for the sync.</param>
    /// <param name="ct">Cancellation token to handle task cancellation.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    protected async Task LoadUserAssignedProductionCellsAsync(ISet<long> contractSyncIds, CancellationToken ct)
    {
        // Sync IDs without a local contract are dropped before the permission check.
        var contractIds = await GetContractIdsFromSyncIdsAsync(contractSyncIds, ct);

        var currentUser = await DoLoadCurrentUserAsync(ct);
        // When the user is missing or lacks permission, the method returns without reporting any
        // progress step.
        if (currentUser is null || !currentUser.CanReadProductionCells(contractIds))
        {
            return;
        }

        await NetworkActionExecutor.Run(new GetUserProductionCellsNetworkAction
        {
            UserId = Configuration.HasUserSession.UserSession.UserId,
            Progress = Configuration.Progress
        }, ct);
    }

    /// <summary>
    /// Gets all device sync IDs that are targeted by at least one drawing device
    /// </summary>
    /// <param name="ct">Cancellation token to handle task cancellation</param>
    private Task<HashSet<long>> GetReferenceDeviceSyncIdsAsync(CancellationToken ct)
    {
        // Only reference-only devices with a sync ID are returned; those without a sync ID cannot
        // be requested by ID.
        return DataActionExecutor.Run((dc, ct) => dc.Set<Device>()
            .RefOnly()
            .Where(it => it.SyncId.HasValue)
            .Select(it => it.SyncId!.Value)
            .ToHashSetAsync(ct), ct);
    }

    /// <summary>
    /// Gets contract ids from contract sync ids.
    /// </summary>
    /// <param name="contractIds">Contract sync IDs data to resolve locally.</param>
    private Task<HashSet<long>> GetContractIdsFromSyncIdsAsync(ICollection<long> contractIds, CancellationToken ct)
    {
        // Sync IDs with no matching local contract are silently left out, so the result can be
        // smaller than the input.
        return DataActionExecutor.Run((dc, ct) => dc.Set<Contract>()
           .Where(it => it.SyncId.HasValue && contractIds.Contains(it.SyncId.Value))
           .Select(it => it.Id)
           .ToHashSetAsync(ct), ct);
    }

    #endregion
}
