/*
 * Sets up the drawing screen's state for one drawing. Initialize fetches the drawing model, checks
 * the stored work activity and sets the filter, sequence, pin and selection flags. It then wires
 * the model's callbacks, loads the image and applies the deep-link work package and sweep options.
 * LoadImage uses the model's image, marks it missing, or downloads it while counting attempts in
 * the downloadRetryCount field. After its awaits, the code re-checks IsDrawingModelCurrent and
 * returns early when that fails. The other two methods each find one device in the loaded
 * drawingModel field.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// DrawingViewModel.
/// </summary>
public partial class DrawingViewModel : BaseScreenViewModel<DrawingViewModel.Parameter>, IHasGoToOptions
{
    /// <summary>
    /// Checks whether the drawing has multiple assemblies and, if not,
    /// whether a single device with open tasks can be directly shown.
    /// </summary>
    /// <param name="ct">.</param>
    /// <returns>A task that returns the device to show; null when no single device should be shown.</returns>
    async Task<LordaLin.Imms.Models.WorkPackageSweepTarget?> GetSingleDeviceWithOpenTasksAsync(CancellationToken ct)
    {
        // The method needs a saved drawing with an Id above zero and a work package id in the
        // navigation options. Otherwise it returns null, and any failure other than cancellation
        // also gives null.
        Logger.LogDebug("Checking for single device with open tasks in DrawingId={DrawingId}", drawingModel?.Id);
        try
        {
            if (drawingModel is not { Id: > 0 })
            {
                return null;
            }

            if (drawingNavigationOptions?.WorkPackageId is null)
            {
                return null;
            }

            var getDevicesWithOpenTasksAction = new GetDrawingDevicesWithOpenTasksAction()
            {
                WorkPackageId = drawingNavigationOptions.WorkPackageId.Value,
                DrawingId = drawingModel.Id
            };
            
            // Example: zero devices, or two devices with open tasks, both give null. Only a count
            // of exactly one returns that device.
            var devicesWithOpenTasks = await DataActionExecutor.Run(getDevicesWithOpenTasksAction, ct);

            // Only a single device with open tasks can be shown directly
            return devicesWithOpenTasks.Count == 1 ? devicesWithOpenTasks[0] : null;
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so the caller's token still stops the work. Every other
            // exception is logged, reported as ignored and turned into null.
            throw;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to get single device with open tasks for DrawingId={DrawingId}, WorkPackageId={WorkPackageId}",
                drawingModel?.Id, drawingNavigationOptions?.WorkPackageId);
            ExceptionHandler.OnIgnoredException(ex);
            return null;
        }
    }

    /// <summary>
    /// Initializes the data.
    /// </summary>
    /// <param name="dc">.</param>
    /// <param name="ct">.</param>
    public async Task Initialize(DataContext dc, CancellationToken ct)
    {
        // Throws before any session state is changed if the token is already cancelled.
        ct.ThrowIfCancellationRequested();
        // The activity read here may be replaced with AllWork further down if the drawing's
        // activity list does not contain it.
        workActivity = WorkActivity.Get(HasUserSession);

        IsOffSheetReferencesVisible = false;

        // Clear "Custom View" and fall back to all work.
        if (HasUserSession.UserSession.Store.ContainsKey("DrawingCustomColoringOption"))
        {
            // The key is removed, AllWork is saved, and the display event is posted without
            // awaiting it. The custom coloring option is therefore cleared whenever Initialize
            // runs.
            HasUserSession.UserSession.Store.Remove("DrawingCustomColoringOption");
            WorkActivity.AllWork.Save(HasUserSession);
            EventBus.Post(new WorkActivityDisplayEvent(WorkActivity.AllWork, null, null)).RunAndForget();
        }

        // Without a drawing sync id there is nothing to load, and the navigation and sidebar state
        // below are left as they were.
        if (ScreenParameter is not { DeviceContainer.DrawingSyncId: {} })
        {
            return;
        }

        NavigationViewExpanded = HasUserSession.IsNavDrawerExpanded();
        SideBarWidth = HasUserSession.UserSession.Store.Get<MainViewSideBarWidth>(
            "MainViewSideBarLastWidth", MainViewSideBarWidth.Normal);
            
        var getDrawingActivity = new GetDrawingModelAction(drawingManager, DataActionExecutor)
        {
            DrawingSyncId = ScreenParameter.DeviceContainer.DrawingSyncId,
            HasUserSession = HasUserSession,
            ForceLoadImage = forceLoadImage,
            IncludeDevices = true,
            IncludeDrawingPins = true,
            IncludeAdditionalDetails = true
        };

        // The field is set right away, while the local keeps this exact model for the
        // IsDrawingModelCurrent checks after later awaits.
        var drawingModel = await getDrawingActivity.Execute(dc, ct);
        this.drawingModel = drawingModel;
        if (drawingModel == null)
        {
            // A null model leaves the screen in its no-drawing state, and none of the setup below
            // runs.
            HasNoDrawing = true;
            return;
        }

        SetupScreen();
        
        // ensure active activity is valid
        if (!workActivity.IsAllWork)
        {
            // The device id falls back from the container's system id to the drawing's root device
            // id, and then to 0. The list is requested for AllWork and then searched for the
            // stored activity.
            var getActivityAction = new GetWorkActivityListModelAction
            {
                DeviceId = ScreenParameter.DeviceContainer.SystemId ?? drawingModel.RootDeviceId ?? 0,
                WorkActivity = WorkActivity.AllWork,
                DrawingModel = drawingModel,
                HasUserSession = HasUserSession,
                ObjectSelectionManager = objectSelectionManager
            };
            var model = await getActivityAction.Execute(dc, ct);
            if (!IsDrawingModelCurrent(drawingModel))
            {
                return;
            }

            // If the stored activity is missing from the list, the session, the field and
            // listeners are all switched to AllWork. Unlike the earlier post, this one is awaited.
            if (!model.WorkActivities.Select(it => it.WorkActivity).Contains(workActivity))
            {
                WorkActivity.AllWork.Save(HasUserSession);
                workActivity = WorkActivity.AllWork;
                await EventBus.Post(new WorkActivityDisplayEvent(WorkActivity.AllWork, null, null));
                if (!IsDrawingModelCurrent(drawingModel))
                {
                    return;
                }
            }
        }

        HasQuickFilters = QuickFilters.Count != 0;
        IsDrawingReportColoringVisible = DrawingReports.Count != 0;
        IsWorkPackagesVisible = drawingModel.HasWorkPackages
                                && (AppDeviceIdiom.IsApple || AppDeviceIdiom.IsWindows);
        // The value is held in a local and applied only if the model is still current after the
        // await.
        var isOffSheetReferencesVisible = await ResolveOffSheetReferencesVisibleAsync(dc, ct);
        if (!IsDrawingModelCurrent(drawingModel))
        {
            return;
        }

        IsOffSheetReferencesVisible = isOffSheetReferencesVisible;

        if ((drawingNavigationOptions?.SelectedDeviceSyncIds?.Count ?? 0) > 0)
        {
            // Devices without a sync id never match. Example: three scanned ids, two of which
            // match devices here, give two device ids, turn isolation on and present a message
            // built from 2 and 3.
            var selectedAssemblies =
                    drawingModel.Devices
                        .Where(it => it.SyncId.HasValue && drawingNavigationOptions.SelectedDeviceSyncIds.Contains(it.SyncId.Value))
                        .Select(it => it.Id)
                        .ToList()
                ;
            // With zero matches, isolation mode is not turned on and the selectedAssemblies field
            // keeps its earlier value.
            if (selectedAssemblies.Count > 0)
            {
                this.selectedAssemblies = selectedAssemblies;
                IsolationModeEnabled = true;
            }

            if (selectedAssemblies.Count != drawingNavigationOptions.SelectedDeviceSyncIds.Count)
            {
                messagePresenter.Present(
                        string.Format(AppResources.XOfYItemsScannedAreDisplayed, selectedAssemblies.Count, drawingNavigationOptions.SelectedDeviceSyncIds.Count),
                        false, null, null, null, ct
                    )
                    .RunAndForget();
            }
        }

        // A missing sync id is searched as 0. Example: index 2 in a set of five gives "3 / 5" with
        // both arrows enabled, while a set of one gives "1 / 1" with both disabled.
        if ((drawingInSetIds.Count > 0) && (drawingInSetIds.IndexOf(drawingModel.SyncId ?? 0) > -1))
        {
            var currentIndex = drawingInSetIds.IndexOf(drawingModel.SyncId ?? 0);
            SequenceName = $"{currentIndex + 1} / {drawingInSetIds.Count}";
            IsPreviousAvailable = drawingInSetIds.Count > 1;
            IsNextAvailable = drawingInSetIds.Count > 1;
        }
        else
        {
            SequenceName = string.Empty;
            IsPreviousAvailable = false;
            IsNextAvailable = false;
        }

        // A model without a sync id stops here, after the sequence fields are set but before pins,
        // callbacks and image loading.
        if (drawingModel is not { SyncId: {} drawingSyncId })
        {
            return;
        }

        // Pin placement needs the drawing's permission and at least one available contract. When
        // enabled, it switches off selection and isolation mode, which can undo the isolation set
        // from scanned devices above.
        PinPlacementAvailable = drawingModel.AllowPinPlacement && drawingModel.AvailableContractIds.Count != 0;
        drawingPinRepositionManager.Reset();
        drawingPinRepositionManager.SetAllowReposition(this.PinPlacementAvailable);
        if (this.PinPlacementAvailable)
        {
            SelectionModeEnabled = false;
            IsolationModeEnabled = false;
        }

        // Restore saved report selection (before LoadImage so SetupDrawingScene can apply it)
        var savedReportTitle = HasUserSession.UserSession.Store.Get<string>("SelectedDrawingReportTitle", null);
        // A saved title is kept only if this drawing has a coloring report with that title.
        // Otherwise the title is removed from the session store.
        if (!string.IsNullOrWhiteSpace(savedReportTitle) &&
            drawingModel.TaskColoringReports.ContainsKey(savedReportTitle))
        {
            SelectedDrawingReportTitle = savedReportTitle;
        }
        else
        {
            HasUserSession.UserSession.Store.Remove("SelectedDrawingReportTitle");
        }
        
        // The callbacks are assigned before LoadImage, so they are already in place when the image
        // setup runs.
        drawingModel.OnZoomToPin = ZoomToPin;
        drawingModel.OnZoomToDevice = ZoomToDevice;
        drawingModel.OnLockDrawing = LockDrawing;
        drawingModel.OnSafetyLockIsOff = TurnSafetyLockOff;
        drawingModel.FilterDrawingEntities = FilterActiveEntities;
        // The checks run in a fixed order: current check, then LoadImage, then the current check
        // again because LoadImage awaits. A false result from LoadImage means setup must stop
        // here.
        if (!IsDrawingModelCurrent(drawingModel) || !await LoadImage(drawingModel, ct) || !IsDrawingModelCurrent(drawingModel))
        {
            return;
        }

        SetupDrawingScene();
        // When a report is selected, its title is shown and the button is disabled. Otherwise the
        // activity name is shown and the button is enabled. The constructor flag is whether the
        // drawing has any devices.
        buttonStateManager.SetState(ButtonIdentifier.WorkActivity,
            new ButtonState(drawingModel.Devices.Count > 0) { Title = SelectedDrawingReportTitle ?? workActivity.Name ,
                IsEnabled = string.IsNullOrWhiteSpace(SelectedDrawingReportTitle)});
        buttonStateManager.SetState(ButtonIdentifier.CaseFilter,
            new ButtonState(drawingModel.AllowPinPlacement));
        RequireViewSizeUpdate = true;

        // Show work package banner for deep links with workPackageId
        if (drawingNavigationOptions?.WorkPackageId is not null)
        {
            // A deep link narrows the selected work packages to just this one. The banner is built
            // only when a name came with the link.
            drawingModel.SelectedWorkPackageIds = [drawingNavigationOptions.WorkPackageId.Value];
            if (!string.IsNullOrWhiteSpace(drawingNavigationOptions.WorkPackageName))
            {
                var wpData = new DrawingWorkPackageData(
                    drawingNavigationOptions.WorkPackageName,
                    drawingNavigationOptions.WorkPackageId.Value,
                    drawingNavigationOptions.IsP6ActivityId);
                PendingWorkPackageBanner = wpData;
                // The command's result is subscribed to, not awaited.
                ShowWorkPackageBannerCommand.Execute(wpData).Subscribe();
            }
        }

        // Ensure sweep plan is resolved before processing StartSweep
        await EnsureSweepPlanAsync(ct);

        // Process StartSweep navigation option
        if (drawingNavigationOptions?.StartSweep == true)
        {
            // If no sweep is started, the right-side screen is resolved instead.
            if (!await StartSweepIfNeededAsync(ct))
            {
                await DoResolveRightSideScreen(ct);
            }
        }
    }

    /// <summary>
    /// Loads the image for the drawing.
    /// </summary>
    /// <param name="expectedDrawingModel">.</param>
    /// <param name="ct">.</param>
    /// <returns>A task that returns whether drawing view should continue setup.</returns>
    async Task<bool> LoadImage(DrawingModel? expectedDrawingModel, CancellationToken ct)
    {
        // Returns true when setup should go on with whatever Drawing is now set. Returns false
        // when setup should stop, either because the model is no longer current or because a
        // successful download handed control to Initialize(ct).
        HasMissingSplnxImage = false;

        if (expectedDrawingModel is null || !IsDrawingModelCurrent(expectedDrawingModel))
        {
            return false;
        }
        
        // A document flagged as missing its image returns true, so setup continues without a
        // picture.
        if (expectedDrawingModel.SplnxDocument?.IsImageMissing == true)
        {
            Drawing = null;
            HasMissingSplnxImage = true;

            HasNoDrawing = true;

            return true;
        }

        // A download happens only when there is no image and loading is allowed. A null document
        // counts as loadable.
        if ((expectedDrawingModel.SplnxDocument?.Image is null) &&
            (expectedDrawingModel.SplnxDocument?.CanLoadImage ?? true))
        {
            // Example: after five attempts the counter is 5, so the next call logs the warning and
            // gives up without downloading.
            if (downloadRetryCount >= 5)
            {
                Logger.LogWarning("Maximum download retries ({MaxRetries}) exceeded for drawing {DrawingId}", 
                    5, expectedDrawingModel.Id);
                HasNoDrawing = true;
                return true;
            }

            downloadRetryCount++;
            Logger.LogInformation("Attempting to download drawing (attempt {Attempt}/{MaxRetries})", 
                downloadRetryCount, 5);

            var downloadSucceeded = await RetrieveModelAsync(expectedDrawingModel, ct);
            if (!IsDrawingModelCurrent(expectedDrawingModel))
            {
                return false;
            }

            if (downloadSucceeded)
            {
                // After a successful download, Initialize(ct) runs and false is returned, so the
                // outer Initialize stops instead of finishing its own remaining steps.
                await Initialize(ct);
                return false;
            }

            // Download failed
            HasNoDrawing = true;
            // A failed download still returns true, so setup continues in the no-drawing state.
            return true;
        }

        Drawing = expectedDrawingModel.SplnxDocument?.Image;
        // The download branch above handles every case where the document is null, so here a null
        // Drawing with CanLoadImage false gives HasNoDrawing true. An image present gives false.
        HasNoDrawing = Drawing is null && !(expectedDrawingModel.SplnxDocument?.CanLoadImage ?? true);
        return true;
    }

    /// <summary>
    /// Handles DeviceSynchronized messages for devices in single-assembly drawings.
    /// </summary>
    /// <param name="deviceSyncId">The sync ID of the device that was synchronized; 0 is ignored.</param>
    /// <param name="wasDirectRefreshHandled">Whether a direct refresh was already handled.</param>
    /// <param name="directlyHandledEntityId">The entity ID that was already handled (if any).</param>
    /// <param name="ct">.</param>
    async Task HandleDeviceSynchronizedForSingleAssemblyAsync(long deviceSyncId, bool wasDirectRefreshHandled, long? directlyHandledEntityId, CancellationToken ct)
    {
        if (deviceSyncId == 0L)
        {
            return;
        }

        // Look up the device of the drawing with this sync ID
        var affectedDeviceId = await DataActionExecutor.Run(async (dc, ct) =>
        {
            // A match needs the same sync id and also an id in the device id list returned for the
            // container's drawing.
            var drawingDeviceIds = await dc.GetDrawingDeviceIdsAsync(ScreenParameter.DeviceContainer.DrawingId, false, false, ct);
            return drawingModel?.Devices.FirstOrDefault(d => d.SyncId == deviceSyncId && drawingDeviceIds.Contains(d.Id))?.Id ?? 0L;
        }, ct);

        // If nothing matches, any loaded device with that sync id is accepted, without the id-list
        // check.
        if (affectedDeviceId == 0L)
        {
            // Fall back to the devices already loaded
            affectedDeviceId = drawingModel?.Devices.FirstOrDefault(d => d.SyncId == deviceSyncId)?.Id ?? 0L;
        }

        if (affectedDeviceId == 0L)
        {
            return; // No device found for this sync ID
        }

        // Skip if this exact device refresh was already handled
        if (wasDirectRefreshHandled && directlyHandledEntityId == affectedDeviceId)
        {
            return;
        }

        // This line is reached only for a non-zero device id that the caller did not already
        // refresh directly.
        OnDeviceSynchronized(affectedDeviceId);
    }
}
