/*
 * The device version of the update list. It supplies the base list view model with the device
 * query, the device sync id and typed thumbnail download actions. On initialize it loads the list
 * for the current device and user, starts the thumbnail downloads without awaiting them and
 * requests a UI refresh. A refresh only reloads and requests the UI refresh. Creating an update
 * first opens the device custom fields screen, and passes a returned model to the device action
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

public sealed class DeviceUpdateListViewModel : BaseUpdateListViewModel
{
    private readonly IDeviceActionManager deviceActionManager;

    public DeviceUpdateListViewModel(IDataActionExecutor dataActionExecutor, INetworkActionExecutor networkActionExecutor,
        IViewModelNavigator navigator, IHasUserSession hasUserSession, INetworkStatusMonitor networkStatusMonitor,
        IEntityUpdateFileManager entityUpdateFileManager, IFileManager fileManager, IEventBus eventBus,
        IDeviceActionManager deviceActionManager) :
        base(dataActionExecutor, networkActionExecutor, navigator, hasUserSession, networkStatusMonitor, entityUpdateFileManager, fileManager, eventBus)
    {
        this.deviceActionManager = deviceActionManager ?? throw new ArgumentNullException(nameof(deviceActionManager));
    }

    protected override async Task InitializeModelAsync(DataContext dc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        // Here EntityId is the device id, and the user id comes from the current session.
        Model = await new GetDeviceUpdateListDataAction { HasUserSession = HasUserSession, DeviceId = EntityId, UserId = HasUserSession.UserSession.UserId, FileManager = FileManager }.Execute(dc, ct);
        // The downloads are not awaited, so the list appears before the thumbnails arrive.
        DownloadUpdateFileThumbnailsAsync().RunAndForget();
        SetNeedsUiRefresh();
    }

    protected override async Task RefreshModelAsync(DataContext dc, CancellationToken ct)
    {
        // Unlike initialization, a refresh does not start thumbnail downloads.
        Model = await new GetDeviceUpdateListDataAction { HasUserSession = HasUserSession, DeviceId = EntityId, UserId = HasUserSession.UserSession.UserId, FileManager = FileManager }.Execute(dc, ct);
        SetNeedsUiRefresh();
    }

    public override void HandleCreateUpdateClicked(long? transitionId = null)
    {
        DoCreateUpdateAsync(transitionId).RunAndForget();
    }

    protected override async Task<long?> GetEntitySyncIdAsync(CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        // A device without a sync id throws, because the thumbnail downloads need that id to
        // address the server.
        var deviceSyncId = await DataActionExecutor.Run((dc, ct2) => DeviceQueries.GetDeviceSyncIdAsync(dc, EntityId, ct2), ct) ??
            throw new InvalidOperationException("deviceSyncId");
        return deviceSyncId;
    }

    protected override async Task<List<DownloadUpdateFileBase>> GetDownloadEntityUpdateThumbnailsAsync(long entitySyncId, ICollection<long> entityUpdateFileIds,
        CancellationToken ct)
    {
        // ConvertAll upcasts each device download action to the base type that the base class
        // works with.
        return (await GetDownloadUpdateThumbnailsAsync<DownloadDeviceUpdateFile>(entitySyncId, entityUpdateFileIds, ct))
            .ConvertAll(it => (DownloadUpdateFileBase)it);
    }

    private async Task DoCreateUpdateAsync(long? transitionId, CancellationToken ct = default)
    {
        // On Android phones the current back stack is passed on; elsewhere it is empty. If
        // navigation yields no view model, nothing more happens.
        if (await Navigator.Navigate<DeviceCustomFieldsViewModel, DeviceCustomFieldsViewModel.Parameter>(new()
        {
            DeviceId = EntityId,
            TransitionId = transitionId,
            BackStack = AppDeviceIdiom.IsAndroidPhone ? BackStack : []
        }, options: ViewPresenterOptionsProvider.GetOptions(), ct: ct) is not { } deviceCustomFieldsViewModel)
        {
            return;
        }
        // An update is created only when the custom fields screen produces a non-null result.
        if (await deviceCustomFieldsViewModel.Result is { } deviceUpdateModel)
        {
            await deviceActionManager.CreateDeviceUpdate(deviceUpdateModel, options: ViewPresenterOptionsProvider.GetOptions(), ct: ct);
        }
    }
}
