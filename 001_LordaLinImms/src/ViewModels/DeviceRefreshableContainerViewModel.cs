/*
 * Base for refreshable container view models that pull one device from the server on demand and
 * then reload their own data. RefreshDeviceAsync looks up the local device and does nothing when
 * it has no sync id. If a server update for the device is still queued, it shows a message
 * instead. A successful import reloads the view model, calls the optional OnDeviceSynchronized
 * callback and posts a synchronized event, while a not-found reply deletes the local copy. An
 * interrupted authentication leaves a handler registered, so the refresh runs again for the same
 * device once the user authenticates.
 */
namespace LordaLin.Imms.ViewModels;

using System.Net;
using Actions;
using Actions.Network;
using Actions.Queue;
using Client;
using Data;
using Data.Entities;
using Data.Queries;
using Diagnostics;
using Microsoft.Extensions.Logging;
using Models;
using Sentry;
using Utilities;
using Task = System.Threading.Tasks.Task;

public abstract class DeviceRefreshableContainerViewModel<TParameter> : RefreshableContainerViewModel<TParameter>
    where TParameter : IHasViewModelBackStack
{
    private readonly ILogger logger;
    private readonly INetworkActionMonitor networkActionMonitor;
    /// <summary>
    /// Device id of the last refresh request, reused by UserAuthenticated when it retries after
    /// authentication.
    /// </summary>
    private long refreshDeviceId;
    /// <summary>
    /// Start time shared by a refresh and its retries after authentication; cleared when the
    /// refresh finishes, when re-authentication is canceled, or on dispose.
    /// </summary>
    private DateTime? manualRefreshStartedAt;

    protected DeviceRefreshableContainerViewModel(
        IDataActionExecutor dataActionExecutor,
        INetworkActionExecutor networkActionExecutor,
        IServerUpdateQueueService serverUpdateQueueService,
        IViewModelNavigator navigator,
        INetworkActionMonitor networkActionMonitor,
        IEventBus eventBus) : base(dataActionExecutor, navigator, eventBus)
    {
        this.logger = Logging.GetLogger<DeviceRefreshableContainerViewModel<TParameter>>();
        NetworkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
        ServerUpdateQueueService = serverUpdateQueueService ?? throw new ArgumentNullException(nameof(serverUpdateQueueService));
        this.networkActionMonitor = networkActionMonitor ?? throw new ArgumentNullException(nameof(networkActionMonitor));
    }

    protected INetworkActionExecutor NetworkActionExecutor { get; }

    protected IServerUpdateQueueService ServerUpdateQueueService { get; }

    /// <summary>
    /// Optional callback that gets the local device id after data was imported; when it is set, the
    /// posted event carries that id for drawing refresh handling.
    /// </summary>
    protected Action<long>? OnDeviceSynchronized { get; set; }

    public override void Dispose()
    {
        networkActionMonitor.RemoveEventHandler(UserAuthenticated);
        manualRefreshStartedAt = null;
        base.Dispose();
    }

    protected async Task RefreshDeviceAsync(DataContext dc, long deviceId, CancellationToken ct = default)
    {
        // Stored before the lookup so that a retry triggered by authentication targets this
        // device.
        refreshDeviceId = deviceId;
        var context = await DeviceQueries.GetDeviceRefreshContextAsync(dc, deviceId, ct);
        if (context == null)
        {
            this.logger.LogError("Couldn't find a device with id: {DeviceId}", deviceId);
            return;
        }

        // Without a sync id nothing is refreshed and no message is shown.
        if (context.SyncId is { } deviceSyncId)
        {
            // A queued server update for this device blocks the refresh, and the user only sees a
            // message.
            if (ServerUpdateQueueService.HasUpdatePendingFor(typeof(Device), deviceId))
            {
                await Navigator.NavigateMessage(
                    AppResources.DeviceHasPendingUpdates,
                    null,
                    null,
                    ct);
            }
            else
            {
                // Starts true so the finally block unregisters the handler; only an authentication
                // cancellation sets it false and leaves the handler registered for the retry.
                var wasAddAuthenticatedEventHandlerAdded = true;
                this.networkActionMonitor.AddEventHandler(UserAuthenticated);

                // On a retry the earlier value is kept, so the network action sees the first start
                // time.
                manualRefreshStartedAt ??= DateTime.Now;
                var refreshStartedAt = manualRefreshStartedAt.GetValueOrDefault();
                try
                {
                    // The progress view model is disposed when the block ends, and its own
                    // cancellation token, not ct, cancels the network action.
                    await using var viewModel = await Navigator.DisplayProgressAsync(null, ct);
                    var action = new DeviceRefreshNetworkAction
                    {
                        DeviceId = deviceSyncId,
                        RefreshStartedAt = refreshStartedAt,
                        Progress = viewModel.ViewModel.Progress
                    };
                    await NetworkActionExecutor.Run(action, viewModel.ViewModel.GetCancellationToken());
                    // Nothing is reloaded or posted when the action imported no data.
                    if (action.ImportedData)
                    {
                        await RefreshViewModelAsync(dc, ct);
                        long? directlyUpdatedDeviceId = null;
                        if (OnDeviceSynchronized != null)
                        {
                            OnDeviceSynchronized(context.Id);
                            directlyUpdatedDeviceId = context.Id;
                        }
                        // Posted without awaiting; with a callback set and local id 7, the event
                        // passes 7 to GetDirectlyHandledDeviceIdForDrawingRefresh.
                        EventBus.Post(CreateDeviceSynchronizedEvent(deviceSyncId, directlyUpdatedDeviceId)).RunAndForget();
                    }
                }
                catch (Exception e)
                {
                    var ex = ExceptionTranslator.TranslateException(e.GetExceptionCause());
                    switch (ex)
                    {
                        // A NotFound status deletes the local row by sync id and reloads the UI;
                        // the error is tracked, but no message is shown.
                        case HttpStatusCodeException { StatusCode: not null and HttpStatusCode.NotFound }:
                            CrashHelper.TrackError(e, new Dictionary<string, string> { { "DeviceId", deviceSyncId.ToString() }, { "DeviceName", context.Name } });
                            this.logger.LogInformation("No access or does not exist Device: {Name}", context.Name);
                            await dc.BatchDeleteObjectsBySyncIdsAsync<Device>([deviceSyncId], false, ct);
                            await RefreshUiAsync(dc, deviceSyncId, ct);
                            break;
                        // Leaving the flag false keeps UserAuthenticated registered and the start
                        // time set, so a later authentication runs the refresh again.
                        case UnauthorizedOperationCanceledException:
                            wasAddAuthenticatedEventHandlerAdded = false;
                            throw;
                        // Other cancellations propagate, but when the original exception is a
                        // TimeoutException it falls through to the failure message.
                        case OperationCanceledException when e is not TimeoutException:
                            throw;
                        default:
                            ExceptionHandler.OnIgnoredException(e);
                            await Navigator.NavigateMessage(
                                AppResources.DeviceRefreshFailed,
                                null,
                                null,
                                ct);
                            break;
                    }
                }
                finally
                {
                    if (wasAddAuthenticatedEventHandlerAdded)
                    {
                        this.networkActionMonitor.RemoveEventHandler(UserAuthenticated);
                        manualRefreshStartedAt = null;
                    }
                }
            }
        }
    }

    private void UserAuthenticated(object? sender, EventArgs eventArgs)
    {
        // Retries on the data action executor with a fresh data context for the stored device id.
        DataActionExecutor.Run(async (dc, ct) =>
        {
            await RefreshDeviceAsync(dc, refreshDeviceId, ct);
        });
    }

    [Subscribe]
    private void OnReAuthenticationCanceled(ReAuthenticationCanceledEvent @event)
    {
        manualRefreshStartedAt = null;
    }

    protected EntitySynchronizedEvent CreateDeviceSynchronizedEvent(long deviceSyncId, long? directlyRefreshedDeviceId = null)
    {
        // With local id 7, the base implementation yields null, so the event is built with false
        // and null; an override that returns 7 gives true and 7.
        long? handledDeviceIdForDrawingRefresh = directlyRefreshedDeviceId is null
            ? null
            : GetDirectlyHandledDeviceIdForDrawingRefresh(directlyRefreshedDeviceId.Value);

        return new EntitySynchronizedEvent(UpdateActionObject.Device, deviceSyncId, handledDeviceIdForDrawingRefresh.HasValue, handledDeviceIdForDrawingRefresh);
    }

    /// <summary>
    /// Subclasses return the device id they have already updated directly; the base reports none.
    /// </summary>
    protected virtual long? GetDirectlyHandledDeviceIdForDrawingRefresh(long deviceId)
    {
        return null;
    }

    private async Task RefreshUiAsync(DataContext dc, long syncId, CancellationToken ct = default)
    {
        await RefreshViewModelAsync(dc, ct);
        // Posted after a deletion, with no directly handled device.
        EventBus.Post(new EntitySynchronizedEvent(UpdateActionObject.Device, syncId, false, null)).RunAndForget();
    }
}
