using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.RemoteDrawings;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Threading.Tasks;
using LordaLin.Imms.Models;
using Sentry;
using SkiaSharp;
using SkiaScene;
using Splat;
using TouchTracking;
using AppResources = LordaLin.Imms.AppResources;

namespace LordaLin.Imms.ViewModels;

public partial class DrawingViewModel : BaseScreenViewModel<DrawingViewModel.Parameter>, IHasGoToOptions
{

    /// <summary>
    /// Runs once when the drawing opens and decides what to show first. It captures the current
    /// model and rechecks it after every await, so a drawing swapped mid-flight stops the work
    /// instead of opening details on the wrong drawing.
    /// </summary>
    private async Task startup(CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        var currentDrawingModel = drawingModel;
        if (currentDrawingModel is null) return;
        try
        {
            // A sweep start that succeeds takes over the screen. If it reports false, the normal
            // flow continues.
            if (drawingNavigationOptions?.StartSweep == true && await StartSweepIfNeededAsync(ct))
                return;

            // Coming from work package details without a sweep request, a single device with open
            // tasks is opened directly. Otherwise the flow falls through to the generic selection
            // below.
            if (cameFromWorkPackageDetails && drawingNavigationOptions?.StartSweep != true &&
                drawingNavigationOptions?.WorkPackageId is not null)
            {
                if (!IsDrawingModelCurrent(currentDrawingModel))
                    return;
                var sweepTarget = await GetSingleDeviceWithOpenTasksAsync(ct);
                if (sweepTarget is not null)
                {
                    await EnsureDeviceListShownAsync(ct);
                    if (!IsDrawingModelCurrent(currentDrawingModel))
                        return;
                    await DisplayDeviceItemDetailsAsync(sweepTarget.DeviceId, ct);
                    return;
                }
            }

            // These checks come after the early sweep and work package exits, so those paths never
            // require a session store or view presenter.
            if (HasUserSession?.UserSession?.Store is null)
                throw new InvalidOperationException(nameof(HasUserSession.UserSession.Store));

            if (Navigator?.ViewPresenter is null)
                throw new InvalidOperationException(nameof(Navigator.ViewPresenter));

            if (!IsDrawingModelCurrent(currentDrawingModel))
                return;

            if (ShouldSkipInitialPhoneCaseDetailsDisplay())
                return;

            if (drawingNavigationOptions?.ShowDeviceDetails == true &&
                drawingNavigationOptions.ObjectType == DrawingObjectType.Device &&
                drawingNavigationOptions.Id is not null)
            {
                var deviceId = drawingNavigationOptions.Id.Value;
                await EnsureDeviceListShownAsync(ct);
                if (!IsDrawingModelCurrent(currentDrawingModel))
                    return;
                // The intent is consumed before showing details, so a later startup does not open
                // the same device again.
                ConsumeShowDeviceDetailsIntent();
                await DisplayItemDetailsAsync(DrawingObjectType.Device, deviceId, ct);
            }
            else if (drawingNavigationOptions?.ObjectType == DrawingObjectType.Case &&
                     drawingNavigationOptions.Id is not null)
            {
                await DisplayItemDetailsAsync(drawingNavigationOptions.ObjectType.Value, drawingNavigationOptions.Id.Value, ct);
            }
            else if (TryRestoreRecoverableDeviceDetailsSidebar(new ViewModelBackStackEntry(NewSidebarListViewModelRequest(), null).ToBackStack()))
            {
                initialized = true;
                return;
            }
            else if (SelectedEntityId > 0 && ScreenParameter is not null &&
                     ((ScreenParameter.DrawingObjectType == DrawingObjectType.Device &&
                       currentDrawingModel.Devices?.Any(it => it.Id == SelectedEntityId) == true) ||
                      (ScreenParameter.DrawingObjectType == DrawingObjectType.Case &&
                       currentDrawingModel.DrawingPins?.Any(it => it.EntityId == SelectedEntityId) == true)))
            {
                await DisplayItemDetailsAsync(ScreenParameter.DrawingObjectType, SelectedEntityId, ct);
            }
            else if (AppDeviceIdiom.IsNotPhone)
            {
                await DisplaySidebarListAsync(true, ct);
            }

            // The message is shown only when the image cannot be loaded but is not missing.
            // Missing images go through download instead.
            if (IsDrawingModelCurrent(currentDrawingModel) &&
                currentDrawingModel.SplnxDocument is { CanLoadImage: false, IsImageMissing: false })
                await ShowMessageAsync(currentDrawingModel, ct);
        }
        catch (Exception exception)
        {
            // Startup failures are logged and tracked, not rethrown. Execution falls through, so
            // initialized is still set to true.
            ExceptionHandler.OnIgnoredException(exception);
            CrashHelper.TrackError(exception);
        }

        initialized = true;
    }

    /// <summary>
    /// Returns true only if the drawing file exists after download and the same model is still
    /// current. Cancellation and all other failures return false. Only RemoteDrawingException is
    /// shown to the user, and only while the model is current.
    /// </summary>
    private async Task<bool> RetrieveModelAsync(DrawingModel expectedDrawingModel, CancellationToken ct)
    {
        await using (var ctx = await Navigator.DisplayProgressAsync(null, ct))
        {
            ctx.Report(AppResources.DownloadingDrawing);
            try
            {
                if (!IsDrawingModelCurrent(expectedDrawingModel))
                    return false;
                var syncId = expectedDrawingModel.SyncId ??
                             throw new InvalidOperationException(nameof(expectedDrawingModel.SyncId));
                // The download uses the progress view's own token, so dismissing the progress
                // cancels it independently of ct.
                await networkActionExecutor.Run(new DownloadDrawingNetworkAction(drawingManager,
                    syncId, expectedDrawingModel.Digest,
                    remoteDrawingDownloadService), ctx.ViewModel.GetCancellationToken());
                if (!IsDrawingModelCurrent(expectedDrawingModel))
                    return false;
                return drawingManager.Exists(syncId);
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (RemoteDrawingException ex)
            {
                if (IsDrawingModelCurrent(expectedDrawingModel))
                    await messagePresenter.Present(ex.Message, ct: ct);
                return false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.OnIgnoredException(ex);
                return false;
            }
        }
    }

#if FORCE_LOAD_IMAGE_COPY // uncalled (nothing runs it, no command or view binds it) and it uses DoResolveRightSideScreen that is not declared
    private async Task ForceLoadImageAsync()
    {
        // Set before refreshing so the refresh attempts the image again, and the cannot-load
        // message stays hidden meanwhile.
        forceLoadImage = true;
        ShowCantLoadMessage = false;
        await DataActionExecutor.Run(RefreshAsync, DisposeToken);
        await DoResolveRightSideScreen(DisposeToken);
    }
#endif

    /// <summary>
    /// Runs for SelectDrawingReportCommand: picks one of the drawing's reports by name.
    /// </summary>
    private async Task DoSelectDrawingReport(CancellationToken ct)
    {
        // Picker ids are positions in the sorted report names, not stable ids. They only map back
        // through items in this call.
        var i = 0;
        long? selectedId = null;
        var items = DrawingReports.Keys.OrderBy(it => it).Select(it =>
        {
            var item = new ItemPickerListViewModel.PickerItem(i++, it);
            if (it == SelectedDrawingReportTitle) selectedId = item.Id;
            return item;
        }).ToList();
        var vm = await Navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(
            new ItemPickerListViewModel.Parameter
            {
                Title = AppResources.Reports,
                SelectedIds = selectedId is null ? [] : [selectedId.Value],
                Items = items,
                IsSingleValue = true,
                CanClearValue = true,
                SelectOnClose = true
            }, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
        if (vm is null) return;
        var selectedIds = await vm.Result;
        var selected = selectedIds is { Count: > 0 }
            ? items.FirstOrDefault(it => selectedIds.Contains(it.Id))
            : null;
        // Clearing the picker, or closing it with nothing selected, passes an empty name.
        await DoDrawingReportSelectedAsync(selected?.Name ?? string.Empty, ct);
    }
}
