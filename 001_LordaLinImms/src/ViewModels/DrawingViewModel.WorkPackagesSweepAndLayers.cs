/*
 * Drives the drawing screen's work-package flow: selecting the devices tied to a work package,
 * loading and publishing a sweep plan, and stepping through its targets. The same code also pages
 * through a drawing set, refreshes coloring reports, tracks pin repositioning, filters render
 * layers and builds the device-details back stack. EnsureSweepPlanAsync loads the plan from
 * workPackageSweepSession and applies the work-package selection through
 * ApplyWorkPackageSelectionAsync. It then sets IsSweepActive and ShowSweepControls, after which
 * StartSweepIfNeededAsync and MoveToNextSweepAsync ask the session for targets and show each one
 * through ShowSweepTargetAsync. Async steps capture drawingModel and
 * workPackageSelectionLifecycleVersion before awaiting and re-check them with
 * IsExpectedWorkPackageSelectionActive, so results that arrive after the screen has moved on are
 * dropped.
 */
using System.Reflection;
using ReactiveUI;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Renderers.RenderObjects;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Sentry;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Reactive.Disposables;
using DynamicData;
using DynamicData.Alias;
using FluentValidation;

namespace LordaLin.Imms.ViewModels;

public partial class DrawingViewModel : BaseScreenViewModel<DrawingViewModel.Parameter>, IHasGoToOptions
{
    /// <summary>
    /// Replaces the device selection with the devices of one work package, then turns on isolation
    /// and work-package modes. If the token is cancelled, the screen goes inactive, drawingModel is
    /// replaced or the lifecycle version moves on during an await, the method returns before
    /// touching the selection.
    /// </summary>
    private async Task ApplyWorkPackageSelectionAsync(
        long workPackageId,
        bool isInitialization,
        int selectionLifecycleVersion,
        DrawingModel? expectedDrawingModel = null,
        CancellationToken ct = default)
    {
        // expectedDrawingModel lets a caller pass the model it captured before its own await;
        // otherwise the current drawingModel is used.
        var activeDrawingModel = expectedDrawingModel ?? drawingModel;
        if (activeDrawingModel is null)
        {
            return;
        }

        var selectedDeviceIds = await GetWorkPackageSelectionDeviceIdsAsync(workPackageId, activeDrawingModel, ct);
        if (!IsExpectedWorkPackageSelectionActive(activeDrawingModel, selectionLifecycleVersion, ct))
        {
            return;
        }

        // An empty set leaves the existing selection and modes unchanged rather than clearing
        // them.
        if (selectedDeviceIds.Count == 0)
            return;

        if (!isInitialization)
        {
            // The currently selected devices are read here, before they are deselected below, and
            // the expected model and version are forwarded so the restore can check them too.
            await RestoreAssembliesAfterSafetyLockAsync(
                objectSelectionManager.GetSelected(SelectedObjectType.Device), true, ct, activeDrawingModel,
                selectionLifecycleVersion);
        }

        // Checked again because the restore awaited and the state may have changed meanwhile.
        if (!IsExpectedWorkPackageSelectionActive(activeDrawingModel, selectionLifecycleVersion, ct))
        {
            return;
        }

        // The list holds only this work package and replaces any earlier entries.
        activeDrawingModel.SelectedWorkPackageIds =
        [
            workPackageId
        ];
        // Deselecting first makes the final Select leave exactly the work package's devices
        // selected.
        objectSelectionManager.Deselect(SelectedObjectType.Device,
            objectSelectionManager.GetSelected(SelectedObjectType.Device));
        IsolationModeEnabled = true;
        WorkPackageModeEnabled = true;
        objectSelectionManager.Select(SelectedObjectType.Device, selectedDeviceIds);
    }

    /// <summary>
    /// All four conditions must hold: not cancelled, view model active, drawingModel still the same
    /// instance (reference equality), and the captured version equal to the field. Example: a
    /// caller captures version 3, another navigation raises the field to 4, and every later check
    /// for that caller returns false.
    /// </summary>
    private bool IsExpectedWorkPackageSelectionActive(
        DrawingModel expectedDrawingModel,
        int selectionLifecycleVersion,
        CancellationToken ct)
    {
        return !ct.IsCancellationRequested &&
               ((IViewModel)this).Metadata.IsActiveState &&
               ReferenceEquals(drawingModel, expectedDrawingModel) &&
               selectionLifecycleVersion == Volatile.Read(ref workPackageSelectionLifecycleVersion);
    }

    /// <summary>
    /// When the navigation options request a sweep and the session already has targets, the IDs
    /// come from those targets without a database query. Otherwise the IDs come from DeviceTask
    /// rows whose SrId equals the work package ID, limited to devices present on this drawing.
    /// </summary>
    private Task<HashSet<long>> GetWorkPackageSelectionDeviceIdsAsync(
        long workPackageId,
        DrawingModel activeDrawingModel,
        CancellationToken ct)
    {
        if ((drawingNavigationOptions?.StartSweep ?? false) && workPackageSweepSession.HasTargets)
        {
            return Task.FromResult(workPackageSweepSession.Targets.Select(it => it.DeviceId).ToHashSet());
        }

        // Built before the query so that tasks pointing at devices on other drawings are filtered
        // out.
        var drawingDeviceIds = activeDrawingModel.Devices.Select(it => it.Id).ToHashSet();

        return DataActionExecutor.Run(
            (dc, ct2) =>
                dc.Set<DeviceTask>().Where(it =>
                       it.SrId == workPackageId && it.DeviceId.HasValue && drawingDeviceIds.Contains(it.DeviceId.Value))
                   .Select(it => it.DeviceId!.Value).ToHashSetAsync(ct2),
            ct);
    }

    /// <summary>
    /// Publishes the sweep plan once, guarding against concurrent calls.
    /// </summary>
    private async Task EnsureSweepPlanAsync(CancellationToken ct)
    {
        // Fast path without taking the semaphore; the flag is read again after acquiring it,
        // because another caller may have published while this one waited.
        if (sweepPlanPublished)
        {
            return;
        }

        await sweepPlanPublicationSemaphore.WaitAsync(ct);

        try
        {
            if (sweepPlanPublished)
            {
                return;
            }

            // A plan is only loaded when the options request a sweep and carry a work package ID.
            if (drawingNavigationOptions is not { StartSweep: true, WorkPackageId: not null })
            {
                return;
            }

            // A missing model, or one whose Id is 0, is skipped and leaves the flag unset.
            if (drawingModel is null or { Id: 0 })
            {
                return;
            }

            var expectedDrawingModel = drawingModel;
            var workPackageId = drawingNavigationOptions.WorkPackageId.Value;
            // Captured before LoadPlanAsync so that a version change during the load makes the
            // later checks fail.
            var selectionLifecycleVersion = Volatile.Read(ref workPackageSelectionLifecycleVersion);
            var plan = await workPackageSweepSession.LoadPlanAsync(workPackageId, expectedDrawingModel.Id, ct);
            if (plan is null ||
                !IsExpectedWorkPackageSelectionActive(expectedDrawingModel, selectionLifecycleVersion, ct))
            {
                return;
            }

            // A plan with zero targets is still published, but it leaves the sweep inactive and
            // its controls hidden.
            var hasTargets = plan.Targets.Count > 0;

            if (hasTargets)
            {
                await ApplyWorkPackageSelectionAsync(workPackageId, true, selectionLifecycleVersion,
                    expectedDrawingModel, ct);
            }

            if (sweepPlanPublished ||
                !IsExpectedWorkPackageSelectionActive(expectedDrawingModel, selectionLifecycleVersion, ct))
            {
                return;
            }

            IsSweepActive = hasTargets;
            ShowSweepControls = hasTargets;

            UpdateSweepAvailability();
            // Set last, so every early return leaves the flag false and a later call tries again.
            sweepPlanPublished = true;
        }
        finally
        {
            // WaitAsync sits outside the try, so a wait cancelled before acquiring the semaphore
            // never reaches this Release. A failure after acquiring it still releases the
            // semaphore here.
            sweepPlanPublicationSemaphore.Release();
        }
    }

    /// <summary>
    /// Next is offered only while the sweep is active and the session still holds targets.
    /// </summary>
    private void UpdateSweepAvailability()
    {
        IsNextSweepAvailable = IsSweepActive && workPackageSweepSession.HasTargets;
    }

    /// <summary>
    /// Returns true when the sweep took over start-up, including when it found no targets left and
    /// showed a message. Returns false when no sweep is active or the session reports no plan.
    /// </summary>
    private async Task<bool> StartSweepIfNeededAsync(CancellationToken ct)
    {
        await EnsureSweepPlanAsync(ct);

        if (!IsSweepActive)
        {
            return false;
        }

        // The predicate reports whether the view has not yet appeared, and ShowSweepTargetAsync is
        // the callback the session uses to display a target.
        var result = await workPackageSweepSession.StartIfNeededAsync(true, () => !viewHasAppeared,
            ShowSweepTargetAsync, ct);

        switch (result.Outcome)
        {
            case WorkPackageSweepAdvanceOutcome.TargetReady:
                UpdateSweepAvailability();
                return true;
            case WorkPackageSweepAdvanceOutcome.Deferred:
                UpdateSweepAvailability();
                return true;
            case WorkPackageSweepAdvanceOutcome.NoRemainingTargets:
                // Unlike DisableSweepMode, this keeps the session and the published flag as they
                // are and only hides the sweep and its controls.
                DeactivateExhaustedSweep();
                await Navigator.NavigateMessage(AppResources.NoTasksAvailable, ct: ct);
                return true;
            case WorkPackageSweepAdvanceOutcome.NoPlan:
            default:
                return false;
        }
    }

    /// <summary>
    /// TargetReady refreshes Next availability, NoRemainingTargets fully disables sweep mode and
    /// shows a message, and any other outcome changes nothing.
    /// </summary>
    private async Task MoveToNextSweepAsync(CancellationToken ct = default)
    {
        var result = await workPackageSweepSession.MoveNextAsync(ShowSweepTargetAsync, ct);

        switch (result.Outcome)
        {
            case WorkPackageSweepAdvanceOutcome.TargetReady:
                UpdateSweepAvailability();
                break;
            case WorkPackageSweepAdvanceOutcome.NoRemainingTargets:
                DisableSweepMode();
                await Navigator.NavigateMessage(AppResources.NoTasksAvailable, ct: ct);
                break;
        }
    }

    /// <summary>
    /// Starts showing the sidebar list without awaiting it, then checks five times, 100 ms apart,
    /// for the list to appear. If it is still missing, the list is requested again and that call is
    /// awaited.
    /// </summary>
    private async Task EnsureDeviceListShownAsync(CancellationToken ct = default)
    {
        if (IsDeviceListDisplayed())
        {
            return;
        }

        // The task is discarded, so exceptions from this first attempt are not observed here.
        _ = DisplaySidebarListAsync(true, ct);

        for (var attempt = 0; attempt < 5; attempt++)
        {
            ct.ThrowIfCancellationRequested();

            if (IsDeviceListDisplayed())
            {
                return;
            }

            await Task.Delay(TimeSpan.FromMilliseconds(100), ct);
        }

        if (!IsDeviceListDisplayed())
        {
            await DisplaySidebarListAsync(true, ct);
        }
    }

    /// <summary>
    /// The list counts as shown when the head of the RightFrame back stack is either the tab
    /// container or the device list.
    /// </summary>
    private bool IsDeviceListDisplayed()
    {
        return Navigator.ViewPresenter.FindBackStackHeadParameterByTag<DrawingItemsTabContainerViewModel.Parameter>(
                   "RightFrame",
                   out _) ||
               Navigator.ViewPresenter.FindBackStackHeadParameterByTag<DrawingDeviceListViewModel.Parameter>(
                   "RightFrame",
                   out _);
    }

    /// <summary>
    /// A null target is ignored; otherwise the side bar is opened, the device list is optionally
    /// ensured underneath, and the target device's details are displayed.
    /// </summary>
    private async Task ShowSweepTargetAsync(WorkPackageSweepTarget target, bool showListFirst,
        CancellationToken ct = default)
    {
        if (target == null)
        {
            return;
        }

        EnsureOpenSideBar();

        if (showListFirst)
        {
            await EnsureDeviceListShownAsync(ct);
        }

        await DisplayDeviceItemDetailsAsync(target.DeviceId, ct);
    }

    private void DoToggleSweep()
    {
        DisableSweepMode();
    }

    /// <summary>
    /// Clearing the flag and resetting the session lets a later EnsureSweepPlanAsync load a fresh
    /// plan. Nothing happens when the sweep is already inactive.
    /// </summary>
    private void DisableSweepMode()
    {
        if (!IsSweepActive)
        {
            return;
        }

        sweepPlanPublished = false;
        workPackageSweepSession.Reset();
        IsSweepActive = false;
        ShowSweepControls = false;
        IsNextSweepAvailable = false;
        // The with expression produces a modified copy of the options, and that copy is stored
        // both in the field and in ScreenParameter, so the stored options no longer request a
        // sweep or device details.
        drawingNavigationOptions = drawingNavigationOptions is null
            ? null
            : drawingNavigationOptions with { ShowDeviceDetails = false, StartSweep = false };

        if (ScreenParameter != null)
        {
            ScreenParameter.DrawingNavigationOptions = drawingNavigationOptions;
        }
    }

    /// <summary>
    /// Because IsSweepActive is now false, UpdateSweepAvailability sets IsNextSweepAvailable to
    /// false.
    /// </summary>
    private void DeactivateExhaustedSweep()
    {
        IsSweepActive = false;
        ShowSweepControls = false;
        UpdateSweepAvailability();
    }

    private void LockDrawing()
    {
        DrawingLocked = true;
    }

    /// <summary>
    /// Pages through the drawing set with a debounce: each call cancels the pending one and
    /// advances from the pending index, or from index when none is pending (-1), then waits 0.5 s
    /// before loading. Example with 3 drawings at index 2: two quick Next calls move 2→0→1, and
    /// only drawing 1 is loaded because the first call's delay is cancelled.
    /// </summary>
    private async Task ShowAtIndexAsync(int index, bool isShowingNext, CancellationToken ct = default)
    {
        if (navigationTokenSource != null)
        {
            await navigationTokenSource.CancelAsync();
        }

        indexToDisplay = GetIndexToDisplay(indexToDisplay > -1 ? indexToDisplay : index, isShowingNext);

        navigationTokenSource = new CancellationTokenSource();

        var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, navigationTokenSource.Token);

        try
        {
            await Task.Delay(TimeSpan.FromSeconds(0.5), cts.Token);
            cts.Token.ThrowIfCancellationRequested();

            await DataActionExecutor.Run(
                    (dc, ct) => SelectRootDevice(drawingInSetIds.ElementAt(indexToDisplay), dc, ct), cts.Token);

            cts.Token.ThrowIfCancellationRequested();

            // Reached only on success; a cancelled call throws before this point, so the newer
            // call's pending index and token source remain.
            navigationTokenSource = null;
            indexToDisplay = -1;
        }
        finally
        {
            cts?.Dispose();
        }
    }

    /// <summary>
    /// <para>Will return a set index limited with the amount of drawings</para>
    /// <para>If it is showing next and the index is out of bounds (out of the last index) it'll return 0 as if resetting from the first index.</para>
    /// <para>If it is showing previous and the index is out of bounds (out of the first index) it'll return the last index as if resetting from the last index.</para>
    /// </summary>
    private int GetIndexToDisplay(int index, bool isShowingNext)
    {
        // Example with 4 drawings: Previous from 0 gives 3, Next from 3 gives 0, and Next from 1
        // gives 2.
        if (!isShowingNext)
        {
            return index == 0 ? drawingInSetIds.Count - 1 : index - 1;
        }

        return index == drawingInSetIds.Count - 1 ? 0 : index + 1;
    }

    /// <summary>
    /// Does nothing when the model has no coloring reports. Otherwise it reloads reports for every
    /// device on the drawing and then refreshes assemblies only while the safety lock is off.
    /// </summary>
    private async Task UpdateDrawingReportsAsync(CancellationToken ct = default)
    {
        if (drawingModel?.TaskColoringReports is null or { Count: 0 })
        {
            return;
        }

        // Captured so the reports land on the model they were requested for, even if drawingModel
        // is replaced during the await.
        var activeDrawingModel = drawingModel;

        var reports = await DataActionExecutor.Run(
            new GetDrawingReportsAction
                { HasUserSession = HasUserSession, DeviceIds = drawingModel.Devices.Select(it => it.Id).ToList() }, ct);

        activeDrawingModel.TaskColoringReports = reports;

        // The flag is read under safetyLockSync, and the lock is released before the await below.
        using (safetyLockSync.EnterScope())
        {
            if (safetyLockEnabled)
            {
                return;
            }
        }

        // This refresh runs with DisposeToken rather than ct, so cancelling this call does not
        // cancel it.
        await UpdateAssembliesAsync(ct: DisposeToken);
    }

    private void EnsureOpenSideBar()
    {
        // Reopens the side bar at the width last stored in the user session, falling back to
        // Normal.
        var lastWidth = HasUserSession.UserSession.Store.Get("MainViewSideBarLastWidth",
            MainViewSideBarWidth.Normal);

        EventBus.Post(new DisplaySideBarEvent(true, lastWidth.StandardSideBar())).RunAndForget();
    }

    /// <inheritdoc />
    public void DisplayDeviceDetailsView(IViewModelNavigator navigator,
        DeviceDetailsContainerViewModel.Parameter parameter,
        IImmutableStack<ViewModelBackStackEntry>? newBackStack)
    {
        ArgumentNullException.ThrowIfNull(navigator);
        ArgumentNullException.ThrowIfNull(parameter);

        newBackStack ??= ImmutableStack<ViewModelBackStackEntry>.Empty;

        // Collects the device-details entries from the recoverable RightFrame back stack. When
        // none exist, the method returns without navigating at all.
        var introspectionStackSnapshot = navigator.ViewPresenter.FindRecoverableBackStackByTag(
            "RightFrame", stack => stack.Any(it => it.Request.ViewModelType == typeof(DeviceDetailsContainerViewModel)));

        var excludedEntries =
            introspectionStackSnapshot
                ?.Where(it => it.Request.ViewModelType == typeof(DeviceDetailsContainerViewModel)).ToArray();

        if (excludedEntries is null or [])
        {
            return;
        }

        // Entries are reversed with the final one skipped, then pushed one by one, each pointing
        // at the stack built so far. Every pushed entry is a device-details request, so the check
        // below pops the most recently pushed one whenever any were pushed.
        foreach (var entry in excludedEntries.Reverse().SkipLast(1))
        {
            var request = entry.Request;

            // The cast expects each device-details request to carry a ViewModelBackStackParameter,
            // and it changes BackStack on that existing object.
            var param = (ViewModelBackStackParameter)request.Parameter!;
            param.BackStack = newBackStack;

            newBackStack = newBackStack.Push(new ViewModelBackStackEntry(
                new ViewModelRequest(request.ViewModelType, param, new ViewPresenterOptions
                    {
                        Tag = "RightFrame"
                    }),
                null));
        }

        if (!newBackStack.IsEmpty && newBackStack.Peek().Request.ViewModelType ==
            typeof(DeviceDetailsContainerViewModel))
        {
            newBackStack = newBackStack.Pop();
        }

        parameter.BackStack = newBackStack;

        // These callbacks link the details view back to this drawing for syncing, locking the
        // drawing, zooming and closing.
        parameter.OnDeviceSynchronized = OnDeviceSynchronized;
        parameter.OnDrawingSelected = LockDrawing;
        parameter.IsDrawingOwnedDeviceDetails = true;
        parameter.OnZoomHere = ZoomToDevice;
        parameter.OnClose = OnItemDetailsClosed;

        navigator
            .Navigate<DeviceDetailsContainerViewModel, DeviceDetailsContainerViewModel.Parameter>(
                parameter, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy:DuplicateViewModelPolicy.Allow)).RunAndForget();
    }

    /// <summary>
    /// Default restores ActiveEntity on every pin and resets its point. AllowReposition zooms to
    /// the current pin and clears ActiveEntity on all other pins. Confirmed saves the current pin's
    /// point and copies its coordinates into the model. Repositioned changes nothing.
    /// </summary>
    private void OnRepositionStateChanged(object? sender, DrawingPinRepositionEventArgs e)
    {
        PinReplacementModeEnabled = drawingPinRepositionManager.IsRepositioningPin;


        var currentPin = drawingPinRepositionManager.CurrentPin;

        switch (e.State)
        {
            case DrawingPinRepositionState.Default:
                sceneObjects.Items.OfType<PinObject>().ForAll(pin =>
                {
                    pin.Visibility |= RenderVisibility.ActiveEntity;
                    pin.ResetPoint();
                });
                OnSurfaceChanged();
                break;
            case DrawingPinRepositionState.AllowReposition:
                if (currentPin == null)
                    throw new InvalidOperationException(nameof(currentPin));

                ZoomToPin(currentPin.EntityType, currentPin.EntityId);

                sceneObjects.Items.OfType<PinObject>().ForAll(it =>
                {
                    if (it.EntityId == currentPin.EntityId && it.EntityType == currentPin.EntityType)
                    {
                        it.Visibility |= RenderVisibility.ActiveEntity;
                    }
                    else
                    {
                        it.Visibility &= ~RenderVisibility.ActiveEntity;
                    }
                });
                break;
            case DrawingPinRepositionState.Confirmed:
                if (currentPin == null)
                    throw new InvalidOperationException(nameof(currentPin));

                sceneObjects.Items.OfType<PinObject>().ForAll(pin =>
                {
                    pin.Visibility |= RenderVisibility.ActiveEntity;

                    if (pin.EntityId == currentPin.EntityId && pin.EntityType == currentPin.EntityType)
                    {
                        pin.SavePoint();
                    }
                });

                // The pin is matched by entity ID and type; if the model has no matching pin, only
                // the scene object keeps the new point.
                var drawingPin = drawingModel!.DrawingPins.FirstOrDefault(it =>
                    it.EntityId == currentPin.EntityId && it.EntityType == currentPin.EntityType);

                if (drawingPin != null)
                {
                    drawingPin.X = currentPin.X;
                    drawingPin.Y = currentPin.Y;
                }

                OnSurfaceChanged();
                break;
            case DrawingPinRepositionState.Repositioned:
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(e.State));
        }
    }

    /// <summary>
    /// Each preset posts its analytics event without awaiting it, then applies its own combination
    /// of layers.
    /// </summary>
    private void DoShowNothing()
    {
        EventBus.PostAnalyticsEvent(this.GetType(), "DrawingViewShowNothing", "DoShowNothing")
            .RunAndForget();

        FilterViewObjects(RenderLayer.Empty);
    }

    private void DoShowEverything()
    {
        EventBus.PostAnalyticsEvent(this.GetType(), "DrawingViewShowEverything", "DoShowEverything")
            .RunAndForget();
        FilterViewObjects(RenderLayer.All);
    }

    private void DoShowBoxesOnly()
    {
        EventBus.PostAnalyticsEvent(this.GetType(), "DrawingViewShowBoxesOnly", "DoShowBoxesOnly")
            .RunAndForget();

        FilterViewObjects(RenderLayer.Assembly | RenderLayer.RedBadge | RenderLayer.LockOut);
    }

    private void DoShowLabelsOnly()
    {
        EventBus.PostAnalyticsEvent(this.GetType(), "DrawingViewShowLabelsOnly", "DoShowLabelsOnly")
            .RunAndForget();

        FilterViewObjects(RenderLayer.Label | RenderLayer.RedBadge);
    }

    /// <summary>
    /// After filtering, the label is chosen by testing the flags in the order All, Label, Assembly.
    /// Example: Label|RedBadge gives LabelsOnly, Assembly|RedBadge|LockOut gives BoxesOnly, and
    /// Empty falls through to ShowNothing.
    /// </summary>
    private void FilterViewObjects(RenderLayer layersToShow)
    {
        FilterRenderLayer(layersToShow);
        filter = layersToShow;
        ScreenParameter.RenderFilter = filter;

        if (layersToShow.HasFlag(RenderLayer.All))
        {
            SelectedRenderFilter = AppResources.ShowEverything;
        }
        else if (layersToShow.HasFlag(RenderLayer.Label))
        {
            SelectedRenderFilter = AppResources.LabelsOnly;
        }
        else if (layersToShow.HasFlag(RenderLayer.Assembly))
        {
            SelectedRenderFilter = AppResources.BoxesOnly;
        }
        else
        {
            SelectedRenderFilter = AppResources.ShowNothing;
        }

        OnSurfaceChanged();
    }

    /// <summary>
    /// Only the RenderLayer visibility bit is changed, so bits such as ActiveEntity keep their
    /// values. An object whose Layer is zero matches every filter, because HasFlag with zero
    /// returns true.
    /// </summary>
    private void FilterRenderLayer(RenderLayer layersToShow)
    {
        sceneObjects.Items.ForAll(it =>
        {
            if (layersToShow.HasFlag(it.Layer))
            {
                it.Visibility |= RenderVisibility.RenderLayer;
            }
            else
            {
                it.Visibility &= ~RenderVisibility.RenderLayer;
            }
        });
    }

    /// <summary>
    /// Restores the selected devices' assemblies with no model or version check, then reselects
    /// measurement group segments. It then either applies custom coloring or refreshes assemblies;
    /// both run without being awaited, so this method returns before they finish.
    /// </summary>
    private async Task UpdateOnWorkActivityChangedAsync(
        DrawingCustomColoringValueModel? customColoringModel,
        CancellationToken ct)
    {
        await RestoreAssembliesAfterSafetyLockAsync(
            objectSelectionManager.GetSelected(SelectedObjectType.Device),
            notifySubscribers: true,
            ct,
            expectedDrawingModel: null,
            expectedWorkPackageSelectionLifecycleVersion: null);

        await SelectMeasurementGroupSegments(ct);


        if (customColoringModel is not null)
        {
            UpdateDrawingCustomColorsAsync(customColoringModel, ct).RunAndForget();
            // Deselecting all first leaves exactly the coloring model's devices selected.
            objectSelectionManager.DeselectAll(SelectedObjectType.Device);
            objectSelectionManager.Select(SelectedObjectType.Device, customColoringModel.DeviceIds);
        }
        else
        {
            UpdateAssembliesAsync(ct: ct).RunAndForget();
        }
    }
}
