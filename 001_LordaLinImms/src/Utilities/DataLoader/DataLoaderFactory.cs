/*
 * Builds a data loader from a DataLoadConfiguration. NewDataLoader first looks up the current user
 * through UserQueries. It then picks one of six private builders from the loader type, and for
 * ByAssignment also from the sub type. Each builder passes its own subset of the injected
 * services, plus the configuration, to a new loader instance. Several builders also write flags on
 * hasUserSession before constructing the loader, so asking for a loader can change session state
 * even though the factory keeps no per-call state of its own.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities.DataLoader;

/// <summary>
/// Holds only the services injected through the constructor and hands them on, so every
/// NewDataLoader call returns a newly constructed loader rather than a cached one.
/// </summary>
public sealed class DataLoaderFactory : IDataLoaderFactory
{
    /// <summary>
    /// These fields are assigned once in the constructor and never reassigned. Which ones reach a
    /// loader depends on the builder: sustainmentAllSystemElementsManager goes only to the two
    /// sustainment loaders, productionCellConfigurationManager only to the production cell loader,
    /// and networkStatusMonitor, messagePresenter and userDataLoaderTypeManager only to the user
    /// cases loader.
    /// </summary>
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly INetworkActionExecutor networkActionExecutor;
    private readonly IMemoryMonitor memoryMonitor;
    private readonly IDrawingManager drawingManager;
    private readonly IDeviceBorderColorCacheManager deviceBorderColorCacheManager;
    private readonly IDownloadManager downloadManager;
    private readonly IFileManager fileManager;
    private readonly IHasUserSession hasUserSession;
    private readonly IServerUpdateQueueService serverUpdateQueueService;
    private readonly IEventBus eventBus;
    private readonly ISustainmentAllSystemElementsManager sustainmentAllSystemElementsManager;
    private readonly IMessagePresenter messagePresenter;
    private readonly IFeedbackModelProcessor feedbackModelProcessor;
    private readonly INetworkStatusMonitor networkStatusMonitor;
    private readonly IUserDataLoaderTypeManager userDataLoaderTypeManager;
    private readonly ILocalSettingManager localSettingManager;
    private readonly IProductionCellConfigurationManager productionCellConfigurationManager;

    /// <summary>
    /// All seventeen dependencies are null-checked here, so a missing registration fails at
    /// construction with an ArgumentNullException naming the parameter, instead of inside a loader
    /// later.
    /// </summary>
    public DataLoaderFactory(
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
        ISustainmentAllSystemElementsManager sustainmentAllSystemElementsManager,
        IMessagePresenter messagePresenter,
        IFeedbackModelProcessor feedbackModelProcessor,
        INetworkStatusMonitor networkStatusMonitor,
        IUserDataLoaderTypeManager userDataLoaderTypeManager,
        ILocalSettingManager localSettingManager,
        IProductionCellConfigurationManager productionCellConfigurationManager)
    {
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.networkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
        this.memoryMonitor = memoryMonitor ?? throw new ArgumentNullException(nameof(memoryMonitor));
        this.drawingManager = drawingManager ?? throw new ArgumentNullException(nameof(drawingManager));
        this.deviceBorderColorCacheManager = deviceBorderColorCacheManager ?? throw new ArgumentNullException(nameof(deviceBorderColorCacheManager));
        this.downloadManager = downloadManager ?? throw new ArgumentNullException(nameof(downloadManager));
        this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.serverUpdateQueueService = serverUpdateQueueService ?? throw new ArgumentNullException(nameof(serverUpdateQueueService));
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        this.sustainmentAllSystemElementsManager = sustainmentAllSystemElementsManager ?? throw new ArgumentNullException(nameof(sustainmentAllSystemElementsManager));
        this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));
        this.feedbackModelProcessor = feedbackModelProcessor ?? throw new ArgumentNullException(nameof(feedbackModelProcessor));
        this.networkStatusMonitor = networkStatusMonitor ?? throw new ArgumentNullException(nameof(networkStatusMonitor));
        this.userDataLoaderTypeManager = userDataLoaderTypeManager ?? throw new ArgumentNullException(nameof(userDataLoaderTypeManager));
        this.localSettingManager = localSettingManager ?? throw new ArgumentNullException(nameof(localSettingManager));
        this.productionCellConfigurationManager = productionCellConfigurationManager ?? throw new ArgumentNullException(nameof(productionCellConfigurationManager));
    }

    /// <summary>
    ///     Creates new data loader  for the specified contract by sync ids and loader type.
    /// </summary>
    /// <param name="configuration">The data load configuration.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>Data loader to be used when loading the data.</returns>
    /// <exception cref="ArgumentNullException"> when configuration is null.</exception>
    /// <exception cref="ArgumentOutOfRangeException"> when configuration loader type is not supported.</exception>
    public async Task<IDataLoader?> NewDataLoader(DataLoadConfiguration configuration, CancellationToken ct = default)
    {
        // Because the method is async, this ArgumentNullException is not thrown at the call site;
        // it is stored in the returned task and surfaces when the task is awaited.
        ArgumentNullException.ThrowIfNull(configuration);
        // The user is looked up before the loader type is examined. With no user the method
        // returns null even for an unsupported type, so the ArgumentOutOfRangeException below is
        // only reached when a user exists.
        var user = await UserQueries.GetUserAsync(dataActionExecutor, hasUserSession, ct);
        if (user == null) return null;

        // A ByAssignment configuration whose sub type is neither MyWork nor AllWork matches no
        // guarded arm and falls to the default arm, which throws. The Contract arm can yield null
        // when no contract is selected, so callers may receive null from that arm or from the
        // missing-user case.
        IDataLoader dataLoader = configuration.DataLoaderType switch
        {
            DataLoaderType.Contract => CreateContractDataLoader(configuration),
            DataLoaderType.ByAssignment when configuration.DataLoaderSubType == DataLoaderSubType.MyWork =>
                CreateSustainmentMyWorkDataLoader(user, configuration),
            DataLoaderType.ByAssignment when configuration.DataLoaderSubType == DataLoaderSubType.AllWork =>
                CreateSustainmentAllWorkDataLoader(user, configuration),
            DataLoaderType.ByCategory => CreateCaseByCategoryDataLoader(configuration),
            DataLoaderType.UserCases => CreateUserCasesDataLoader(configuration),
            DataLoaderType.ProductionCell => CreateProductionCellDataLoader(configuration),
            _ => throw new ArgumentOutOfRangeException(nameof(configuration.DataLoaderType), configuration.DataLoaderType, AppResources.InvalidDataLoaderTypeReceived)
        };

        return dataLoader;
    }

    /// <summary>
    ///     Creates contract data loader.
    /// </summary>
    /// <param name="configuration">The loader configuration.</param>
    /// <returns>Contract data loader, or <c>null</c> when no contract is selected.</returns>
    private ContractDataLoader? CreateContractDataLoader(DataLoadConfiguration configuration)
    {
        // A null list and an empty list are treated the same. For example,
        // AllSelectedContractSyncIds = [] returns null here before the session flag below is
        // touched, so nothing in the session changes when no contract is selected.
        if (configuration.AllSelectedContractSyncIds == null || !configuration.AllSelectedContractSyncIds.Any())
            return null;

        // The setter is called with true only when the getter returns false. Once the getter
        // reports true, this step writes nothing, so repeated calls never turn the flag back.
        if (!hasUserSession.GetHasSetSuggestCasesFromRecentEnabled())
            hasUserSession.SetSuggestCasesFromRecentEnabled(true);

        // Unlike the sustainment loaders, the contract loader receives feedbackModelProcessor and
        // localSettingManager, and it does not receive the sustainment or production cell
        // managers.
        ContractDataLoader loader = new
            (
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
                configuration
            );

        return loader;
    }

    /// <summary>
    ///     Creates sustainment my work data loader.
    /// </summary>
    /// <param name="configuration">The loader configuration.</param>
    /// <param name="user">The logged-in user.</param>
    /// <returns>Sustainment my work loader.</returns>
    private SustainmentMyWorkDataLoader CreateSustainmentMyWorkDataLoader(User user, DataLoadConfiguration configuration)
    {
        // The session flag is updated before the loader is constructed, using the user already
        // fetched in NewDataLoader, so no second user lookup happens here.
        SetDownloadAllSystemElementsIfRequired(user);
        return new SustainmentMyWorkDataLoader(
            dataActionExecutor,
            networkActionExecutor,
            memoryMonitor,
            drawingManager,
            deviceBorderColorCacheManager,
            downloadManager,
            fileManager,
            hasUserSession,
            serverUpdateQueueService,
            sustainmentAllSystemElementsManager,
            eventBus,
            configuration
        );
    }

    /// <summary>
    ///     Creates a sustainment all work loader.
    /// </summary>
    /// <param name="user">The current logged-in user.</param>
    /// <param name="configuration">The data load configuration.</param>
    /// <returns>The sustainment all work loader</returns>
    private SustainmentAllWorkDataLoader CreateSustainmentAllWorkDataLoader(User user, DataLoadConfiguration configuration)
    {
        // This does the same permission step as the my-work builder and passes an identical
        // argument list; the two builders differ only in the loader class they create.
        SetDownloadAllSystemElementsIfRequired(user);
        return new SustainmentAllWorkDataLoader(
            dataActionExecutor,
            networkActionExecutor,
            memoryMonitor,
            drawingManager,
            deviceBorderColorCacheManager,
            downloadManager,
            fileManager,
            hasUserSession,
            serverUpdateQueueService,
            sustainmentAllSystemElementsManager,
            eventBus,
            configuration
        );
    }

    /// <summary>
    ///     Creates new Case By Category Data Loader.
    /// </summary>
    /// <param name="configuration">The loader configuration.</param>
    /// <returns>Case by category loader.</returns>
    private CaseByCategoryDataLoader CreateCaseByCategoryDataLoader(DataLoadConfiguration configuration)
    {
        // The case-by-category loader gets the ten shared services plus the configuration. No
        // extra managers are passed and no session flag is changed for this type.
        return new CaseByCategoryDataLoader(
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
            configuration
        );
    }

    /// <summary>
    ///     Creates new User Cases Data Loader.
    /// </summary>
    /// <param name="configuration">The loader configuration.</param>
    /// <returns>User cases loader.</returns>
    private UserCasesDataLoader CreateUserCasesDataLoader(DataLoadConfiguration configuration)
    {
        // The user cases loader is the only loader given networkStatusMonitor, messagePresenter
        // and userDataLoaderTypeManager. Like the by-category builder, it changes no session flag.
        return new UserCasesDataLoader(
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
            networkStatusMonitor,
            messagePresenter,
            userDataLoaderTypeManager,
            configuration
        );
    }

    /// <summary>
    ///     Creates new Production Cell Data Loader.
    /// </summary>
    /// <param name="configuration">The loader configuration.</param>
    /// <returns>Production cell loader.</returns>
    private ProductionCellDataLoader CreateProductionCellDataLoader(DataLoadConfiguration configuration)
    {
        // This is the same suggest-cases step as the contract builder. There is no
        // selected-contract check for this type, however, so the flag step runs and a loader is
        // returned on every call.
        if (!hasUserSession.GetHasSetSuggestCasesFromRecentEnabled())
            hasUserSession.SetSuggestCasesFromRecentEnabled(true);

        // The argument list is the contract loader's list with productionCellConfigurationManager
        // inserted just before the configuration, so the order must match the
        // ProductionCellDataLoader constructor.
        return new ProductionCellDataLoader(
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
            productionCellConfigurationManager,
            configuration
        );
    }

    /// <summary>
    /// Sets download all system element flag to true if user has all system element permission.
    /// </summary>
    /// <param name="user">Logged in user.</param>
    private void SetDownloadAllSystemElementsIfRequired(User user)
    {
        // Both conditions must hold for the flag to be written. A user for whom
        // MobileSustainmentHasAllSystemElements returns false leaves the flag untouched; it is
        // never set to false here. The setter is also skipped when the getter already returns
        // true.
        if (user.MobileSustainmentHasAllSystemElements() && !hasUserSession.GetHasSetShouldDownloadAllDevicesEnabled())
            hasUserSession.SetShouldDownloadAllDevicesEnabled(true);
    }
}
