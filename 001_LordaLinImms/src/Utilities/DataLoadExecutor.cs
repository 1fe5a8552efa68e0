using System.Net;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.ViewModels;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

#if DATA_LOAD_EXECUTOR_INTERFACE_COPY // one-of-several copy: Contracts.cs holds the interface, with the defaults DataLoadExecutor implements
public interface IDataLoadExecutor
{
    /// <summary>
    /// Returns false without doing anything when another load holds the semaphore, or when the
    /// progress display is not valid or the load fails.
    /// </summary>
    Task<bool> Run(DataLoadConfiguration configuration, CancellationToken ct);
    /// <summary>
    /// Confirms authentication first. If sign-in is required, it waits for the user to authenticate
    /// and then runs again.
    /// </summary>
    Task RunWithAuthenticationHandler(DataLoadConfiguration configuration, CancellationToken ct);
}
#endif

public sealed class DataLoadConfiguration
{
    public DataLoader.DataLoaderType DataLoaderType { get; init; }
    public DataLoader.DataLoaderSubType DataLoaderSubType { get; set; }
    /// <summary>
    /// Only consulted by ShouldSynchronizeStaticData, which also requires a Contract load with at
    /// least one contract to load.
    /// </summary>
    public bool SynchronizeStaticData { get; set; } = true;
    public required IHasUserSession HasUserSession { get; init; }

    public IProgress<ProgressUpdate>? Progress { get; set; } = null!;
    public ISet<long> AllSelectedContractSyncIds { get; set; } = null!;
    public ISet<long> ContractSyncIdsToLoad { get; set; } = null!;
    public ISet<long> ContractSyncIdsToDelete { get; set; } = null!;
    public ISet<long> CategoryIds { get; set; } = null!;
    public long? UpdatedAfter { get; set; } = null!;

    public bool ShouldSynchronizeStaticData()
        => DataLoaderType is Utilities.DataLoader.DataLoaderType.Contract
            && SynchronizeStaticData && ContractSyncIdsToLoad.Count > 0;
}

public sealed class DataLoadExecutor : IDataLoadExecutor
{
    private readonly ILogger logger;

    private readonly IViewModelNavigator navigator;
    private readonly INetworkActionMonitor networkActionMonitor;
    private readonly INetworkActionExecutor networkActionExecutor;
    private readonly IDeviceDisplayManager deviceDisplayManager;

    private readonly IDataLoadManager dataLoadManager;
    private readonly ISessionKeepAliveService sessionKeepAliveService;

    private readonly IDataSynchronizationProvider dataSynchronizationProvider;

    private readonly IHasUserSession hasUserSession;
    private readonly IMessagePresenter messagePresenter;
    private readonly IEventBus eventBus;

    /// <summary>
    /// Count of one, so at most one load runs at a time across both entry points.
    /// </summary>
    private readonly SemaphoreSlim dataLoadSemaphore;

    public DataLoadExecutor(
        IViewModelNavigator navigator,
        INetworkActionMonitor networkActionMonitor,
        INetworkActionExecutor networkActionExecutor,
        IDeviceDisplayManager deviceDisplayManager,
        IDataLoadManager dataLoadManager,
        IDataSynchronizationProvider dataSynchronizationProvider,
        IHasUserSession hasUserSession,
        IMessagePresenter messagePresenter,
        ISessionKeepAliveService sessionKeepAliveService,
        IEventBus eventBus)
    {
        logger = Diagnostics.Logging.GetLogger<DataLoadExecutor>();

        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.networkActionMonitor = networkActionMonitor ?? throw new ArgumentNullException(nameof(networkActionMonitor));
        this.networkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
        this.deviceDisplayManager = deviceDisplayManager ?? throw new ArgumentNullException(nameof(deviceDisplayManager));
        this.dataLoadManager = dataLoadManager ?? throw new ArgumentNullException(nameof(dataLoadManager));
        this.sessionKeepAliveService = sessionKeepAliveService ?? throw new ArgumentNullException(nameof(sessionKeepAliveService));
        this.dataSynchronizationProvider = dataSynchronizationProvider ?? throw new ArgumentNullException(nameof(dataSynchronizationProvider));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));

        dataLoadSemaphore = new SemaphoreSlim(1, 1);
    }

    public async Task<bool> Run(DataLoadConfiguration configuration, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        // A zero timeout means a second request is turned away at once instead of waiting in a
        // queue.
        if (!await dataLoadSemaphore.WaitAsync(0, ct))
        {
            return false;
        }

        try
        {
            return await DoRunDataLoadAsync(configuration, ct);
        }
        finally
        {
            dataLoadSemaphore.Release();
        }
    }

    public async Task RunWithAuthenticationHandler(DataLoadConfiguration configuration, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        // Declared before it is assigned so the lambda can refer to itself and unsubscribe.
        EventHandler<EventArgs>? userAuthenticated = null;
        userAuthenticated = (_, _) =>
        {
            // Unsubscribes before restarting, so one sign-in fires one retry and the handler never
            // stacks.
            networkActionMonitor.RemoveEventHandler(userAuthenticated!);
            // The retry runs without the caller's token, so cancelling the first call does not
            // cancel it.
            RunWithAuthenticationHandler(configuration).RunAndForget(false);
        };

        var shouldRemoveAuthenticationHandler = true;
        networkActionMonitor.AddEventHandler(userAuthenticated);
        try
        {
            await networkActionExecutor.Run<HttpResult<string>>(
                async (client, token) => await client.Authentication.Test(token),
                NetworkActionType.Interactive,
                ct);
        }
        catch (UnauthorizedOperationCanceledException)
        {
            // The handler stays registered only on this path, so it can restart the load after the
            // user signs in.
            shouldRemoveAuthenticationHandler = false;
            throw;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            logger.LogError(e, "Failed to preload contract data");
            // Other failures are logged and the load is skipped; cancellations are still passed up
            // to the caller.
            return;
        }
        finally
        {
            if (shouldRemoveAuthenticationHandler)
            {
                networkActionMonitor.RemoveEventHandler(userAuthenticated);
            }
        }

        // If a sync is already running this most likely indicates the user has logged
        // and the app is re-syncing with the new user. If another re-sync comes in during the current
        // re-sync then this prevents the new re-sync requests from piling on and trying to 401 themselves to death
        if (!await dataLoadSemaphore.WaitAsync(0, ct))
        {
            return;
        }

        try
        {
            await DoRunDataLoadAsync(configuration, ct);
        }
        finally
        {
            dataLoadSemaphore.Release();
        }
    }

    private async Task<bool> DoRunDataLoadAsync(
        DataLoadConfiguration configuration,
        CancellationToken ct)
    {
        // The progress context is disposed after the finally below, so finalisation runs while
        // progress is still shown.
        await using var progressContext
            = await navigator.DisplayProgressAsync(ct: ct);

        if (!await progressContext.IsProgressContextValidAsync(navigator, ct))
        {
            return false;
        }

        // Progress reporting is taken from the view model, overwriting any Progress value the
        // caller supplied.
        ConfigureProgress(configuration, progressContext);
        // The progress view's cancel button stops the load.
        using var cancel = CancellationTokenSource.CreateLinkedTokenSource(ct, progressContext.ViewModel.GetCancellationToken());

        try
        {
            await PrepareForDataLoadAsync(progressContext, cancel.Token);
            await PerformDataLoadAsync(configuration, cancel.Token);
        }
        catch (Exception e)
            when (HandleDataLoadException(e, ct))
        {
            return false;
        }
        finally
        {
            // Runs even when the keep-alive Start or the screen-lock change in preparation failed
            // part-way, so the screen lock and keep-alive are always reset.
            await FinalizeDataLoadAsync(ct);
        }

        // Only posted after a load that completed without an exception.
        await eventBus.Post(new DataSynchronizedEvent());
        return true;


        static void ConfigureProgress(
            DataLoadConfiguration configuration,
            ProgressContext progressContext)
        {
            configuration.Progress = progressContext.ViewModel.Progress;
            progressContext.Report(AppResources.SynchronizingData);
        }
    }

    private async Task PrepareForDataLoadAsync(ProgressContext progressContext, CancellationToken ct)
    {
        await sessionKeepAliveService.Start(ct);

        // Turned back off in FinalizeDataLoadAsync, which always runs after this.
        deviceDisplayManager.SetScreenLockDisabled(true);

        var surfaceResult = await dataSynchronizationProvider
            .SynchronizePendingServerUpdatesAsync(progressContext, ct);

        if (!surfaceResult.Succeeded)
        {
            // This is the first step in the sync and if it fails we don't want to attempt any other data load
            throw new TaskCanceledException("Pending server updates synchronization failed.");
        }
    }

    private Task PerformDataLoadAsync(
        DataLoadConfiguration configuration,
        CancellationToken ct)
    {
        return dataLoadManager.SynchronizeDataAsync(configuration, ct);
    }

    private bool HandleDataLoadException(Exception e, CancellationToken ct)
    {
        switch (e)
        {
            // OperationCanceledException without the Task subtype does not match these cases and
            // falls through to the default, which reports it as an error.
            case TaskCanceledException:
            case TimeoutException:
                return true;

            case HttpStatusCodeException { StatusCode: HttpStatusCode.NotFound } ex:
                logger.LogError(ex, "Session received not found exception");
                return true;

            case SessionUpdateException ex:
                logger.LogError(ex, "Session preload failed");
                // Fire-and-forget because an exception filter cannot await; the message is shown
                // after the load has unwound.
                messagePresenter.Present(ex.Message, dismissText: AppResources.Dismiss, ct: ct)
                    .RunAndForget(false);
                return true;

            default:
                ExceptionHandler.OnIgnoredException(e);
                CrashHelper.TrackError(e);
                messagePresenter.Present(
                    AppResources.ErrorSynchronizingDataIfPersistsContactSystemAdmin,
                    dismissText: AppResources.Dismiss, ct: ct)
                    .RunAndForget(false);
                return true;
        }
    }

    private async Task FinalizeDataLoadAsync(CancellationToken ct)
    {
        deviceDisplayManager.SetScreenLockDisabled(false);
        // Screen lock is restored before Stop, so the device can lock again even if stopping the
        // keep-alive throws.
        await sessionKeepAliveService.Stop(ct);
    }
}
