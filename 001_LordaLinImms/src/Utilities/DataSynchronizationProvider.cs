using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// "Synchronize now": uploads the pending server updates, then downloads what changed on the server
/// for the session's load configuration with the existing loaders, all under one progress view.
/// As DataLoadExecutor, a queue left blocked stops the synchronization before the download (whose
/// loaders remove the rows never synchronized), and so does a queue that still holds jobs once the
/// upload round is over; the result is the upload's.
/// </summary>
public sealed class DataSynchronizationProvider : IDataSynchronizationProvider
{
    private static readonly PendingServerUpdatesSynchronizationResult NotSynchronized = new(false, false);

    private readonly IViewModelNavigator navigator;
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IHasUserSession hasUserSession;
    private readonly IDataSynchronizationManager dataSynchronizationManager;
    private readonly IMessagePresenter messagePresenter;
    private readonly IEventBus eventBus;
    private readonly IServerUpdateQueueService serverUpdateQueueService;

    public DataSynchronizationProvider(
        IViewModelNavigator navigator,
        IDataActionExecutor dataActionExecutor,
        IHasUserSession hasUserSession,
        IDataSynchronizationManager dataSynchronizationManager,
        IMessagePresenter messagePresenter,
        IEventBus eventBus,
        IServerUpdateQueueService serverUpdateQueueService)
    {
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.dataSynchronizationManager = dataSynchronizationManager ?? throw new ArgumentNullException(nameof(dataSynchronizationManager));
        this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        this.serverUpdateQueueService = serverUpdateQueueService ?? throw new ArgumentNullException(nameof(serverUpdateQueueService));
    }

    public async Task<PendingServerUpdatesSynchronizationResult> SynchronizeDataAsync(CancellationToken ct = default)
    {
        // Null when the user has no readable contract or chose none; nothing is synchronized.
        var configuration = await LoadConfigurationProvider.GetSyncLoadConfigurationAsync(navigator, dataActionExecutor, hasUserSession, ct);
        if (configuration is null)
        {
            return NotSynchronized;
        }

        await using var progressContext = await navigator.DisplayProgressAsync(null, ct);
        if (!await progressContext.IsProgressContextValidAsync(navigator, ct))
        {
            return NotSynchronized;
        }

        configuration.Progress = progressContext.ViewModel.Progress;
        progressContext.Report(AppResources.SynchronizingData);
        // The progress view's cancel button stops the synchronization.
        using var cancel = CancellationTokenSource.CreateLinkedTokenSource(ct, progressContext.ViewModel.GetCancellationToken());

        try
        {
            var result = await dataSynchronizationManager.SynchronizePendingServerUpdatesAsync(progressContext, cancel.Token);
            // The blocked flag is read at one moment; a job still queued (a refused create waiting
            // for its retry) keeps its rows from the download as well.
            if (!result.Succeeded || serverUpdateQueueService.PendingJobsCount > 0)
            {
                return result;
            }

            await dataSynchronizationManager.SynchronizeDataAsync(configuration, cancel.Token);
            await eventBus.Post(new DataSynchronizedEvent());
            return result;
        }
        catch (OperationCanceledException e) when (e is not UnauthorizedOperationCanceledException && cancel.IsCancellationRequested && !ct.IsCancellationRequested)
        {
            return NotSynchronized;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            ExceptionHandler.OnIgnoredException(e);
            messagePresenter.Present(
                AppResources.ErrorSynchronizingDataIfPersistsContactSystemAdmin,
                dismissText: AppResources.Dismiss, ct: ct)
                .RunAndForget(false);
            return NotSynchronized;
        }
    }

    public Task<PendingServerUpdatesSynchronizationResult> SynchronizePendingServerUpdatesAsync(ProgressContext progressContext, CancellationToken ct = default)
        => dataSynchronizationManager.SynchronizePendingServerUpdatesAsync(progressContext, ct);
}
