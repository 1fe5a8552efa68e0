/*
 * Drives the drawing screen's safety-lock highlighting, persists and restores screen state,
 * answers event-bus notifications, and places, moves and filters pins on the scene. A
 * DeviceSafetyLockUpdatedEvent narrows its device ids to devices in the current drawing. It then
 * either highlights them in isolation mode or undoes that highlighting through
 * RestoreAssembliesAfterSafetyLockAsync. Both paths share safetyLockEnabled and
 * safetyLockRestoreCount, which are only touched inside safetyLockSync scopes. Pin changes rebuild
 * the assembly, label and pin arrays from sceneObjects, pass them to UpdateSceneObjects, and then
 * call OnSurfaceChanged.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Kernel;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Renderers;
using LordaLin.Imms.Renderers.RenderObjects;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using SkiaSharp;
using SplnxLoader = LordaLin.Imms.Utilities.SplnxLoader;

namespace LordaLin.Imms.ViewModels;

public partial class DrawingViewModel : BaseScreenViewModel<DrawingViewModel.Parameter>, IHasGoToOptions
{
    #region Preview Device Safety Lock Highlighting

    /// <summary>
    /// Marks the lock active and refreshes the assemblies of the devices selected so far. Then,
    /// unless a restore cleared the flag in the meantime, it moves the selection to the locked
    /// devices and enters isolation mode.
    /// </summary>
    private async Task ApplySafetyLockHighlightingAsync(
        bool isDownstream, long deviceId, HashSet<long> deviceIds, CancellationToken ct)
    {
        // A null or empty set leaves safetyLockEnabled untouched, so a later restore call sees no
        // active lock and returns early.
        if (deviceIds == null || deviceIds.Count == 0)
        {
            return;
        }

        // The flag is set before the await so that a restore arriving during UpdateAssembliesAsync
        // can clear it and make this method stop below.
        using (safetyLockSync.EnterScope())
        {
            safetyLockEnabled = true;
        }

        var selectedDeviceIds = objectSelectionManager.GetSelected(SelectedObjectType.Device);
        var assembliesToRestore = GetAssembliesById(selectedDeviceIds);
        if (assembliesToRestore.Count > 0)
        {
            await UpdateAssembliesAsync(assembliesToRestore, ct: ct);
        }

        // This re-check after the await catches a restore that ran while assemblies were updating.
        // Without it, the locked devices would be selected again over the restored state.
        using (safetyLockSync.EnterScope())
        {
            if (!safetyLockEnabled)
            {
                return;
            }
        }

        // Deselecting first ensures that only deviceIds end up selected before the
        // downstream/upstream update reads the selection.
        objectSelectionManager.DeselectAll(SelectedObjectType.Device);
        IsolationModeEnabled = true;
        objectSelectionManager.Select(SelectedObjectType.Device, deviceIds);
        UpdateDownstreamUpstreamAssemblies(isDownstream, deviceId, deviceIds);
    }

    /// <summary>
    /// The check-and-clear of safetyLockEnabled happens in one locked scope, so for each enabled
    /// state only one caller proceeds and any others return at once. safetyLockRestoreCount counts
    /// restores in progress; the finally block decrements it even when the update throws or is
    /// cancelled.
    /// </summary>
    private async Task RestoreAssembliesAfterSafetyLockAsync(
        HashSet<long> deviceIds, bool notifySubscribers, CancellationToken ct,
        DrawingModel expectedDrawingModel = null, int? expectedWorkPackageSelectionLifecycleVersion = null)
    {
        bool shouldRestore;
        using (safetyLockSync.EnterScope())
        {
            shouldRestore = safetyLockEnabled;
            if (shouldRestore)
            {
                safetyLockEnabled = false;
                safetyLockRestoreCount++;
            }
        }

        if (!shouldRestore)
        {
            return;
        }

        try
        {
            // A null or empty set skips the assembly update, but isolation mode and device
            // selection are still cleared below.
            var assembliesToRestore = deviceIds?.Count > 0
                ? GetAssembliesById(deviceIds)
                : [];
            if (assembliesToRestore.Count > 0)
            {
                await UpdateAssembliesAsync(
                    assembliesToRestore, expectedDrawingModel, expectedWorkPackageSelectionLifecycleVersion, ct);
            }

            // Applies only when the caller supplies expectedDrawingModel. The restore is abandoned
            // if the token is cancelled, the drawing was swapped, or the work-package selection
            // lifecycle version moved since the caller captured it. Volatile.Read fetches the
            // latest stored version. The lock flag stays cleared in these cases.
            if (expectedDrawingModel != null
                && (ct.IsCancellationRequested
                    || drawingModel != expectedDrawingModel
                    || (expectedWorkPackageSelectionLifecycleVersion.HasValue
                        && expectedWorkPackageSelectionLifecycleVersion.Value
                            != Volatile.Read(ref workPackageSelectionLifecycleVersion))))
            {
                return;
            }

            IsolationModeEnabled = false;
            FilterIsolatedSceneObjects(false);

            objectSelectionManager.DeselectAll(SelectedObjectType.Device);
            // Both event handlers pass false, so handling a DeviceResetSafetyLockEvent never posts
            // another one; only TurnSafetyLockOff passes true.
            if (notifySubscribers)
            {
                EventBus.Post(new DeviceResetSafetyLockEvent()).RunAndForget();
            }
        }
        finally
        {
            using (safetyLockSync.EnterScope())
            {
                safetyLockRestoreCount--;
            }
        }
    }

    private void TurnSafetyLockOff()
    {
        // The devices selected right now are the ones whose assemblies get restored.
        RestoreAssembliesAfterSafetyLockAsync(
        objectSelectionManager.GetSelected(SelectedObjectType.Device), true, DisposeToken).RunAndForget();
    }

    #endregion

    #region public API

    public void UpdateSceneParameters(SKPoint sceneCenter, float sceneScale)
    {
        ScreenParameter.SceneCenter = sceneCenter;
        ScreenParameter.SceneScale = sceneScale;
    }

    protected override async Task UpdateRecentScreenDataAsync(CancellationToken ct)
    {
        // Nothing is saved before initialization or for transient screen parameters.
        if (!initialized || ScreenParameter.IsTransientScreenParameter)
        {
            return;
        }

        await DataActionExecutor.Run(async (dc, ct2) =>
        {
            // Only Device and Case object types resolve a sidebar sync id; every other type stores
            // null.
            ScreenParameter.SidebarId = ScreenParameter.DrawingObjectType switch
            {
                DrawingObjectType.Device => await GetSelectedDeviceSyncId(dc, SelectedEntityId, ct2),
                DrawingObjectType.Case => await GetSelectedCaseSyncId(dc, SelectedEntityId, ct2),
                _ => null
            };
            ScreenParameter.SelectedAssemblies =
                await GetSelectedEntitySyncIds<Device>(dc, selectedAssemblies, ct2);
        }, ct);

        ScreenParameter.RenderFilter = filter;
        ScreenParameter.SelectionModeEnabled = SelectionModeEnabled;
        ScreenParameter.IsolationModeEnabled = IsolationModeEnabled;
        ScreenParameter.CanInvertColors = CanInvertColors;
        ScreenParameter.ShouldInvertColors = ShouldInvertColors;
        // Cleared here and in SetupScreen, so neither the saved nor the restored parameter carries
        // navigation options.
        ScreenParameter.DrawingNavigationOptions = null;

        SaveScreenState();
    }

    protected override void UpdateFilterLocalIds()
    {
    }

    /// <summary>
    /// For example, a drawing named "Floor 2" with segment "East" gives "Floor 2 &gt; East".
    /// Without a segment it is just "Floor 2", and with no drawing loaded it is an empty string.
    /// </summary>
    protected override string GenerateScreenName()
    {
        if (drawingModel == null)
        {
            return string.Empty;
        }

        var sb = new StringBuilder();
        sb.Append(drawingModel.Name);
        if (ScreenParameter.DeviceListParameter?.SegmentName != null)
        {
            sb.Append(" > ");
            sb.Append(ScreenParameter.DeviceListParameter.SegmentName);
        }

        return sb.ToString();
    }

    protected override void SetupScreen()
    {
        // The saved render filter is applied before the base setup runs.
        FilterViewObjects(ScreenParameter.RenderFilter);
        ScreenParameter.DrawingNavigationOptions = null;
        base.SetupScreen();
    }

    #region Event handling

    [Subscribe(EventHandlerType.MainThread)]
    void OnNavigationMenuExpanded(NavigationMenuExpandedEvent @event)
    {
        NavigationViewExpanded = @event.IsExpanded;
        RequireViewSizeUpdate = true;
    }

    [Subscribe(EventHandlerType.MainThread)]
    void OnSidebarWidthUpdated(SidebarWidthUpdatedEvent @event)
    {
        SideBarWidth = @event.SideBarWidth;
        RequireViewSizeUpdate = true;
    }

    [Subscribe(EventHandlerType.MainThread)]
    void OnWorkActivityDisplay(WorkActivityDisplayEvent @event)
    {
        // The activity is stored before the async update starts, so other code reading
        // workActivity sees the new value immediately.
        workActivity = @event.WorkActivity;
        UpdateOnWorkActivityChangedAsync(@event.CustomColoringModel, DisposeToken).RunAndForget();
    }

    [Subscribe(EventHandlerType.MainThread)]
    void OnDeviceResetSafetyLock(DeviceResetSafetyLockEvent @event)
    {
        RestoreAssembliesAfterSafetyLockAsync(
            objectSelectionManager.GetSelected(SelectedObjectType.Device), false, DisposeToken)
            .RunAndForget();
    }

    [Subscribe(EventHandlerType.MainThread)]
    void OnSafetyLockUpdated(DeviceSafetyLockUpdatedEvent @event)
    {
        // Events without device ids, with an empty list or with device id 0 are ignored.
        if (@event?.DeviceIds == null || @event.DeviceId == 0 || @event.DeviceIds.Count == 0)
        {
            return;
        }

        // Copying into a new set leaves the event's collection unmodified. Adding the triggering
        // device is harmless if it is already present.
        var deviceIds = @event.DeviceIds.ToHashSet();
        deviceIds.Add(@event.DeviceId);
        var model = drawingModel;
        if (model == null)
        {
            return;
        }

        // Only devices of the current drawing remain; for example, {1, 2, 9} against drawing
        // devices {1, 2, 3} gives {1, 2}. An empty result makes the apply path do nothing, while
        // the restore path still leaves isolation mode.
        deviceIds.IntersectWith(model.Devices.Select(it => it.Id));
        if (@event.LockEnabled)
        {
            ApplySafetyLockHighlightingAsync(
                @event.IsDownstream, @event.DeviceId, deviceIds, DisposeToken)
                .RunAndForget();
        }
        else
        {
            RestoreAssembliesAfterSafetyLockAsync(deviceIds, false, DisposeToken)
                .RunAndForget();
        }
    }

    [Subscribe(EventHandlerType.MainThread)]
    void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
    {
        UpdateDrawingReportsAsync().RunAndForget();
        UpdateDevicesAsync(
            @event.UpdateActionData.GetActionDataIds(UpdateActionObject.Device),
            @event.UpdateActionData.GetActionDataIds(UpdateActionObject.DeviceTask).ToArray(),
            DisposeToken).RunAndForget();
        var caseIds = @event.UpdateActionData.GetActionDataIds(UpdateActionObject.Case).ToHashSet();
        // Badge and lockout refresh may be skipped for these cases, but the source pin state is
        // updated regardless.
        if (!ShouldSkipDeviceBadgesAndLockoutUpdate(caseIds))
        {
            UpdateDeviceBadgesAndLockoutAsync(caseIds, DisposeToken).RunAndForget();
        }
        UpdateSourcePinState(caseIds, DisposeToken).RunAndForget();
    }

    [Subscribe(EventHandlerType.MainThread)]
    void OnDrawingSaved(DrawingSavedEvent @event)
    {
        onDrawingSaved?.Invoke(@event.DrawingId);
    }

    [Subscribe(EventHandlerType.MainThread)]
    void OnEntitySynchronizedEvent(EntitySynchronizedEvent @event)
    {
        if (@event.ActionObject != UpdateActionObject.Device)
        {
            return;
        }

        HandleDeviceSynchronizedForSingleAssemblyAsync(
            @event.EntitySyncId, @event.WasDirectRefreshHandled,
            @event.DirectlyHandledEntityId, DisposeToken)
            .RunAndForget();
    }

    [Subscribe(EventHandlerType.MainThread)]
    void OnNavigationPointChange(NavigationPointChangeEvent @event)
    {
        if (@event.NavigationPoint != NavigationPoint.Drawing)
        {
            // Leaving the drawing navigation point cancels any pending work tied to
            // navigationTokenSource.
            navigationTokenSource?.Cancel();
        }
    }

    #endregion

    public void UpdateViewport(SKRect? viewport)
    {
        if (!viewport.HasValue)
        {
            return;
        }

        EventBus.Post(new DrawingViewportChangedEvent(viewport.Value)).RunAndForget();
    }

    public void ZoomToPin(DrawingObjectType entityType, long entityId)
    {
        // Matches on both entity id and entity type. If no pin matches, ObjectToZoom keeps its
        // previous value.
        var pinObject = sceneObjects.Items.OfType<PinObject>().FirstOrDefault(it => it.EntityId == entityId && it.EntityType == entityType);
        if (pinObject == null)
        {
            return;
        }

        ObjectToZoom = pinObject;
    }

    private void PlacePin(SKPoint scenePoint)
    {
        var metadata = drawingModel?.SplnxDocument?.Metadata;
        // Points must lie within 0..Width and 0..Height inclusive. Writing the tests as negated
        // comparisons also rejects NaN coordinates, since every comparison with NaN is false.
        if (metadata == null ||
            !(scenePoint.X >= 0) || !(scenePoint.Y >= 0) ||
            !(scenePoint.X <= metadata.Width) ||
            !(scenePoint.Y <= metadata.Height))
        {
            return;
        }

        // Replacement mode is checked first, so it wins when both modes are on.
        if (PinReplacementModeEnabled)
        {
            if (drawingPinRepositionManager.CurrentPin == null)
            {
                return;
            }

            // Builds a model at the tapped point for the pin being moved, keeping its entity id
            // and the current drawing id.
            DrawingPinModel drawingPin = drawingPinRepositionManager.CurrentPin.EntityType switch
            {
                DrawingObjectType.Device => throw new NotImplementedException("Device"),
                DrawingObjectType.Case => new CaseDrawingPinModel(drawingPinRepositionManager.CurrentPin.EntityId)
                {
                    X = scenePoint.X,
                    Y = scenePoint.Y,
                    DrawingId = drawingModel.Id
                },
                _ => throw new ArgumentOutOfRangeException("EntityType")
            };
            // The manager records the new position as Repositioned before the scene pin is moved
            // to it.
            drawingPinRepositionManager.SetCurrentPin(drawingPin, DrawingPinRepositionState.Repositioned);
            UpdatePinLocation(drawingPin);
        }
        else if (PinPlacementModeEnabled)
        {
            // can't place pins while creating a case
            if (isCreatingCase)
            {
                return;
            }

            {
                // A pin with entity id 0 shows the tapped location at once. All three arrays are
                // read again after the add, so the new pin is included.
                var pinObject = new PinObject(new CaseDrawingPinModel(0)
                {
                    X = scenePoint.X,
                    Y = scenePoint.Y
                });
                sceneObjects.Add(pinObject);
                var assemblies = sceneObjects.Items.OfType<AssemblyObject>().ToArray();
                var labels = sceneObjects.Items.OfType<LabelObject>().ToArray();
                var pins = sceneObjects.Items.OfType<PinObject>().ToArray();
                UpdateSceneObjects(assemblies, labels, pins);
            }
            OnSurfaceChanged();

            // A separate model, which also carries the drawing id, is handed to the touch
            // handling.
            OnTouchAsync(new CaseDrawingPinModel(0) {X = scenePoint.X, Y = scenePoint.Y, DrawingId = drawingModel.Id },
                DisposeToken).RunAndForget();
        }
    }

    /// <summary>
    /// Rebuilds the scene pins from the drawing's case pins using filters held in the user session
    /// store. A status id of 0 means no status filter, and a null or empty symptom set means no
    /// symptom filter. For example, with status 5 and symptoms {3, 4}, a pin in state 5 with
    /// symptoms {4, 7} stays, while a state-5 pin with no symptom set is dropped.
    /// </summary>
    private void FilterPinObjects()
    {
        if (drawingModel?.DrawingPins == null)
        {
            return;
        }

        var statusId = HasUserSession.UserSession.Store.Get<long>("SelectedCaseFilterStateId", 0);
        var symptomIds = HasUserSession.UserSession.Store.Get<HashSet<long>>("SelectedCaseFilterSymptomIds", null);
        var caseDrawingPinModels = drawingModel.DrawingPins.OfType<CaseDrawingPinModel>();

        if (statusId != 0)
        {
            caseDrawingPinModels = caseDrawingPinModels.Where(it => it.State != null && it.State.Id == statusId);
        }

        if (symptomIds != null && symptomIds.Count > 0)
        {
            caseDrawingPinModels = caseDrawingPinModels.Where(it => it.SrSymptomIds != null && it.SrSymptomIds.Overlaps(symptomIds));
        }

        var pins = caseDrawingPinModels.Select(drawingPinModel => new PinObject(drawingPinModel)).ToArray();

        var assemblies = sceneObjects.Items.OfType<AssemblyObject>().ToArray();
        var labels = sceneObjects.Items.OfType<LabelObject>().ToArray();
        UpdateSceneObjects(assemblies, labels, pins);
        OnSurfaceChanged();
    }
    [Subscribe(EventHandlerType.Default)]
    void OnCaseFilterDisplayEvent(CaseFilterDisplayEvent @event)
    {
        FilterPinObjects();
    }

    private void DoTogglePinPlacementMode()
    {
        EventBus.PostAnalyticsEvent(GetType(), "DrawingViewTogglePinPlacement").RunAndForget();
        // do this last so you don't accidentally place another pin untimely
        PinPlacementModeEnabled = !PinPlacementModeEnabled;
    }

    private void UpdatePinLocation(DrawingPinModel pinModel)
    {
        // The pin is matched by entity id and type. If none matches, nothing moves, but the
        // surface is still refreshed.
        sceneObjects.Items.OfType<PinObject>()
            .FirstOrDefault(it => it.EntityId == pinModel.EntityId && it.EntityType == pinModel.EntityType)
            ?.UpdatePoint(pinModel.X, pinModel.Y);
        OnSurfaceChanged();
    }

    #endregion
}
