/*
 * Builds the drawing surface's render scene and drives the right-hand sidebar for this view model.
 * CreateSceneObjectsAsync turns the loaded document geometry, the model's devices and its pins
 * into assembly, label, lock, badge and pin objects. It then swaps them into sceneObjects through
 * MainThreadHelper, restores the filter, updates assemblies, filters pins and applies any initial
 * zoom. Each main-thread step rechecks cancellation and that the same drawing model is still
 * current. Sidebar methods navigate the "RightFrame" presenter to a tabbed item list or to device
 * and case details, and give details a back stack that leads back to that list.
 */
using LordaLin;
using LordaLin.Imms.Data.Entities;
using SkiaSharp;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Renderers;
using LordaLin.Imms.Renderers.RenderObjects;
using LordaLin.Imms.Models;
using LordaLin.Imms.Views;
using LordaLin.Imms.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.ViewModels;

public partial class DrawingViewModel : BaseScreenViewModel<DrawingViewModel.Parameter>, IHasGoToOptions
{
    #region Core Logic

    /// <summary>
    /// Creates the list parameters only once, through ??=, and keeps them on ScreenParameter, so
    /// the list state survives re-creation; only DrawingModel is refreshed on every call.
    /// TabPosition is 1 when pin placement is allowed and 0 otherwise, including when the model is
    /// null.
    /// </summary>
    private ViewModelRequest NewSidebarListViewModelRequest()
    {
        var model = drawingModel;

        ScreenParameter.DeviceListParameter ??= new DrawingDeviceListViewModel.Parameter
        {
            DeviceContainer = ScreenParameter.DeviceContainer
        };

        ScreenParameter.CaseListParameter ??= new DrawingCaseListViewModel.Parameter
        {
            DeviceContainer = ScreenParameter.DeviceContainer
        };

        ScreenParameter.DeviceListParameter.DrawingModel = model;
        ScreenParameter.CaseListParameter.DrawingModel = model;

        return new ViewModelRequest(
            typeof(DrawingItemsTabContainerViewModel),
            new DrawingItemsTabContainerViewModel.Parameter
            {
                DeviceListParameter = ScreenParameter.DeviceListParameter,
                CaseListParameter = ScreenParameter.CaseListParameter,
                TabPosition = (model?.AllowPinPlacement ?? false) ? 1 : 0,
                OnItemSelected = OnItemSelected
            },
            new ViewPresenterOptions
            {
                Tag = "RightFrame"
            });
    }

    /// <summary>
    /// Callback handed to the tab container; it records the picked entity and its kind on the view
    /// model and the screen parameter.
    /// </summary>
    private void OnItemSelected(long selectedId, DrawingObjectType objectType)
    {
        SelectedEntityId = selectedId;
        ScreenParameter.DrawingObjectType = objectType;
    }

    /// <summary>
    /// Opens the sidebar before navigating when asked, so the list request is shown in a visible
    /// frame.
    /// </summary>
    private Task<IViewModel> DisplaySidebarListAsync(bool openSideBar = true, CancellationToken ct = default)
    {
        if (openSideBar)
        {
            EnsureOpenSideBar();
        }

        return Navigator.Navigate(NewSidebarListViewModelRequest(), ct);
    }

    /// <summary>
    /// Keeps the current RightFrame back stack only when it already holds a list entry. An empty
    /// stack, or one without a list, is replaced by a single fresh list entry, so closing details
    /// lands back on the item list.
    /// </summary>
    private IImmutableStack<ViewModelBackStackEntry> GetSidebarDetailsBackStack()
    {
        var backStack = Navigator.ViewPresenter.FindBackStackByTag("RightFrame");
        return backStack.IsEmpty || !HasDrawingSidebarBackStack(backStack)
            ? new ViewModelBackStackEntry(NewSidebarListViewModelRequest(), null).ToBackStack()
            : backStack;
    }

    /// <summary>
    /// Only the tab container parameter or the device list parameter counts as the drawing list
    /// being present.
    /// </summary>
    private static bool HasDrawingSidebarBackStack(IImmutableStack<ViewModelBackStackEntry> backStack) =>
        backStack.Any(it => it.Request.Parameter is DrawingItemsTabContainerViewModel.Parameter or DrawingDeviceListViewModel.Parameter);

    private void SetupDrawingScene()
    {
        // Skips scene building when no geometry is loaded; CreateSceneObjectsAsync repeats this
        // check because the model can change before it runs.
        if (drawingModel?.SplnxDocument?.Geometry == null) return;

        CreateSceneObjectsAsync(DisposeToken).RunAndForget();
    }

    private void ClearDrawingScene()
    {
        // The old drawing is disposed before the reference is dropped and the scene list is
        // emptied, and then Skia's caches are purged.
        Drawing?.Dispose();
        Drawing = null;
        sceneObjects.Clear();

        SKGraphics.PurgeAllCaches();
    }

    private async Task CreateSceneObjectsAsync(CancellationToken ct = default)
    {
        //Create scene objects from loaded splnx assembles
        //This is a bit intensive (lots of new objects), but quick to do.
        var model = drawingModel;
        var splnx = model?.SplnxDocument;
        // An image that cannot be loaded also yields no scene, even when geometry exists.
        if (splnx?.Geometry == null || !splnx.CanLoadImage)
        {
            return;
        }

        if (ct.IsCancellationRequested)
        {
            return;
        }

        var devices = model.Devices;
        var pins = model.DrawingPins;
        if (devices == null || pins == null)
        {
            return;
        }

        // Names are matched ordinally, and the first device with a given name wins, because TryAdd
        // ignores later ones. Only added devices raise the maximum depth. For example, devices at
        // depths 0, 2 and 1 give a maximum of 2 and a bucket array of length 3.
        var deviceByName = new Dictionary<string, DrawingDeviceModel>(StringComparer.Ordinal);
        var maxHierarchyDepth = 0; // tracks max depth to size the buckets array correctly
        foreach (var device in devices)
        {
            if (device is null || string.IsNullOrEmpty(device.Name)) continue;
            if (deviceByName.TryAdd(device.Name, device))
                maxHierarchyDepth = Math.Max(maxHierarchyDepth, device.HierarchyDepth);
        }

        // One slot per hierarchy depth; slots stay null until an assembly of that depth appears.
        var hierarchyDepthBuckets = new List<AssemblyObject>[maxHierarchyDepth + 1];
        foreach (var assemblyGeometry in splnx.Geometry)
        {
            var assemblyResolveName = assemblyGeometry.Assembly?.ResolveName;
            if (assemblyResolveName != null && deviceByName.TryGetValue(assemblyResolveName, out var device))
            {
                //Create and give a fill color.
                int depthIndex = Math.Max(0, device.HierarchyDepth);
                // Depth is clamped at 0 and added to a base z-index of 50, so a depth-2 device
                // gets 52. Deeper assemblies therefore rank higher, and GetTappedObject prefers
                // them on equal distance. Fill starts transparent.
                var assemblyObject = new AssemblyObject(device, assemblyGeometry, SKColors.Transparent, zIndex: 50 + depthIndex);
                (hierarchyDepthBuckets[depthIndex] ??= new List<AssemblyObject>()).Add(assemblyObject);
            }
        }

        //Concat buckets back to a single adding list.
        //Required as bucket eval does not allow setting AND checking dependant states.
        //I.E. i can do depth=0 -> list, depth=list[0] but not depth= list[0] and also check depth list[0].
        var assemblies = new List<AssemblyObject>(splnx.Geometry.Count);
        // Buckets are concatenated in ascending depth order, so shallower assemblies come first in
        // the scene list.
        foreach (var bucket in hierarchyDepthBuckets)
        {
            if (bucket != null) assemblies.AddRange(bucket);
        }

        //Process assemblies to handle duplicates and merge their object points.
        ProcessForDuplicates(assemblies);

        //Create labels from assemblies.
        var labels = new List<LabelObject>(assemblies.Count);
        foreach(var assembly in assemblies)
        {
            labels.Add(assembly.ToLabelObject());
        }

        //Create pin markers.
        var pinObjects = new List<PinObject>(assemblies.Count);
        // Null pins are skipped; every other pin becomes one marker.
        foreach (var drawingPin in pins)
        {
            if (drawingPin is null) continue;
            pinObjects.Add(new PinObject(drawingPin));
        }

        // Cancellation is checked before and inside each main-thread hop. IsDrawingModelCurrent
        // drops the result if a newer model replaced this one while work was awaited.
        ct.ThrowIfCancellationRequested();
        await MainThreadHelper.RunOnMainThreadAsync(() =>
        {
            ct.ThrowIfCancellationRequested();
            if (!IsDrawingModelCurrent(model))
            {
                return;
            }

            // Objects are replaced first so RestoreFilter acts on the new set rather than the
            // previous scene.
            UpdateSceneObjects(assemblies, labels, pinObjects);

            RestoreFilter();
        });

        ct.ThrowIfCancellationRequested();
        if (!IsDrawingModelCurrent(model))
        {
            return;
        }

        // Awaited between the two main-thread steps, so pin filtering and the initial zoom only
        // happen after this update completes.
        await UpdateAssembliesAsync(null, model, null, ct);

        ct.ThrowIfCancellationRequested();
        await MainThreadHelper.RunOnMainThreadAsync(() =>
        {
            ct.ThrowIfCancellationRequested();
            if (!IsDrawingModelCurrent(model))
            {
                return;
            }

            FilterPinObjects();

            OnSurfaceChanged();
            ApplyInitialZoomIfNeededAfterSceneLoaded();
        });
    }

    /// <summary>
    /// With ZoomToPin set and an object type present, only a pin zoom can happen; it needs an Id
    /// and may be skipped by ShouldSkipInitialPhoneCasePinZoom. Device zoom is reached only when
    /// that first pattern fails and the type is Device with an Id. A Device type with ZoomToPin
    /// true therefore goes down the pin branch.
    /// </summary>
    internal void ApplyInitialZoomIfNeededAfterSceneLoaded()
    {
        if (drawingNavigationOptions is { ZoomToPin: true, ObjectType: not null })
        {
            if (drawingNavigationOptions.Id != null)
            {
                if (ShouldSkipInitialPhoneCasePinZoom()) return;
                ZoomToPin(drawingNavigationOptions.ObjectType.Value, drawingNavigationOptions.Id.Value);
            }
        }
        else if (drawingNavigationOptions is not null && drawingNavigationOptions.ObjectType == DrawingObjectType.Device)
        {
            if (drawingNavigationOptions.Id != null)
            {
                ZoomToDevice(drawingNavigationOptions.Id.Value);
            }
        }
    }

    /// <summary>
    /// Merges assemblies sharing an EntityId. A later duplicate absorbs the points of the one
    /// already stored and replaces it, so a chain of three keeps the last, holding all points.
    /// Example: A(5), B(7), C(5) leaves C with A's points plus B, so the count drops from 3 to 2.
    /// </summary>
    private static void ProcessForDuplicates(List<AssemblyObject> assemblies)
    {
        //Guessing that the amount of duplicate assemblies is low.
        if (assemblies.Count <= 1) return;

        var dictionary = new Dictionary<long, AssemblyObject>(assemblies.Count);
        foreach (var assembly in assemblies)
        {
            if (dictionary.TryGetValue(assembly.EntityId, out var foundObject))
            {
                assembly.MergePoints(foundObject.Points);
                dictionary[assembly.EntityId] = assembly;
            }
            else
            {
                dictionary[assembly.EntityId] = assembly;
            }
        }

        // No duplicates means the list is left as it was; only rectangles of assemblies that
        // merged points are rebuilt.
        if (dictionary.Count == assemblies.Count)
        {
            foreach (var assembly in assemblies)
            {
                if (assembly.HasMergedPoints)
                {
                    assembly.RebuildRect();
                }
            }

            return;
        }

        //Duplicates found and were removed.
        assemblies.Clear();
        // The list is refilled from the dictionary, so the caller's list instance now holds only
        // surviving assemblies.
        assemblies.AddRange(dictionary.Values);

        foreach (var assembly in assemblies)
        {
            if (assembly.HasMergedPoints)
            {
                assembly.RebuildRect();
            }
        }
    }

    /// <summary>
    /// Replaces the whole scene in a single DynamicData edit, so subscribers see one change set.
    /// Layer order is assemblies, lock overlays, labels, red badges, then pins.
    /// </summary>
    private void UpdateSceneObjects(
        IReadOnlyList<AssemblyObject> assemblies,
        IReadOnlyList<LabelObject> labels,
        IReadOnlyList<PinObject> pins)
    {
        sceneObjects.Edit(list =>
        {
            list.Clear();
            list.AddRange(assemblies);
            list.AddRange(assemblies.Where(it => it.LockedObject != null).Select(it => it.LockedObject));
            list.AddRange(labels);
            list.AddRange(assemblies.Where(it => it.RedBadgeObject != null).Select(it => it.RedBadgeObject));
            list.AddRange(pins);
        });
    }

    /// <summary>
    /// Rebuilds the lookup index and recomputes which devices have any object flagged for the
    /// custom colour filter. Isolation state is reset when the scene is empty or isolation mode is
    /// off. It is left untouched when the isolation filter has not been applied yet.
    /// </summary>
    private void RebuildSceneObjectIndex()
    {
        sceneObjectIndex.Rebuild(sceneObjects.Items);
        customColorVisibleDeviceIds.Clear();

        foreach (var (deviceId, objects) in sceneObjectIndex.DeviceObjectsById)
        {
            if (objects.Exists(it => it.Visibility.HasFlag(RenderVisibility.CustomColorFilter)))
            {
                customColorVisibleDeviceIds.Add(deviceId);
            }
        }

        if (sceneObjectIndex.AllObjects.Count == 0 || !IsolationModeEnabled)
        {
            isolationFilterApplied = false;
            isolatedSceneObjectIds.Clear();
            return;
        }

        if (!isolationFilterApplied)
        {
            return;
        }

        // A null selection counts as empty, so every device object loses the Isolation flag.
        var selectedDeviceIds = objectSelectionManager.GetSelected(SelectedObjectType.Device) ?? new HashSet<long>();
        isolatedSceneObjectIds.Clear();
        isolatedSceneObjectIds.UnionWith(selectedDeviceIds);

        foreach (var (deviceId, objects) in sceneObjectIndex.DeviceObjectsById)
        {
            if (selectedDeviceIds.Contains(deviceId))
            {
                // Selected devices' objects gain the Isolation flag and all others lose it, so
                // visibility follows the current selection after every rebuild.
                objects.ForAll(it => it.Visibility |= RenderVisibility.Isolation);
            }
            else
            {
                objects.ForAll(it => it.Visibility &= ~RenderVisibility.Isolation);
            }
        }
    }

    /// <summary>
    /// Clears the highlight on the previous selection before setting the new one. Ids with no
    /// assembly in the index are dropped from selectedAssemblies, and the surface is marked for
    /// redraw.
    /// </summary>
    private void SelectAssemblies(ICollection<long> selectedDeviceIds)
    {
        foreach (var assemblyId in selectedAssemblies)
        {
            if (sceneObjectIndex.TryGetAssembly(assemblyId, out var assembly))
            {
                assembly.IsSelected = false;
            }
        }

        var selectedAssemblyIds = new List<long>(selectedDeviceIds.Count);
        foreach (var deviceId in selectedDeviceIds)
        {
            if (sceneObjectIndex.TryGetAssembly(deviceId, out var assembly))
            {
                assembly.IsSelected = true;
                selectedAssemblyIds.Add(deviceId);
            }
        }

        selectedAssemblies = selectedAssemblyIds;
        OnSurfaceChanged();
    }

    /// <summary>
    /// Returns false when no lasso exists, so callers can tell whether the scene changed. The path
    /// is cleared only after removal from the list.
    /// </summary>
    private bool RemoveLassoObjectFromRenderQueue() //Used to remove lasso from render queue.
    {
        if (lassoObject == null) return false;
        sceneObjects.Edit(list => list.Remove(lassoObject));

        lassoObject.ClearPath();
        lassoObject = null;
        return true;
    }

    /// <summary>
    /// Returns null when the index has no assembly for the id.
    /// </summary>
    private AssemblyObject? FindAssembly(long deviceId)
    {
        sceneObjectIndex.TryGetAssembly(deviceId, out var assembly);
        return assembly;
    }

    /// <summary>
    /// Ids without an assembly are skipped, so the result can be shorter than the input.
    /// </summary>
    private List<AssemblyObject> GetAssembliesById(ICollection<long> deviceIds)
    {
        var assemblies = new List<AssemblyObject>(deviceIds.Count);
        foreach (var deviceId in deviceIds)
        {
            if (sceneObjectIndex.TryGetAssembly(deviceId, out var assembly))
            {
                assemblies.Add(assembly);
            }
        }

        return assemblies;
    }

    #endregion

    #region Sidebar

    /// <summary>
    /// On phones the selected id is set to 0 and a loading flag is raised instead of highlighting
    /// the item. Any type other than Device or Case throws.
    /// </summary>
    private async Task DisplayItemDetailsAsync(DrawingObjectType type, long itemId, CancellationToken ct) //Fires when device is tapped on surface.
    {
        SelectedEntityId = AppDeviceIdiom.IsPhone ? 0 : itemId;
        ScreenParameter.DrawingObjectType = type;

        if (AppDeviceIdiom.IsPhone)
        {
            IsLoadingDeviceDetailsPhone = true;
        }

        EnsureOpenSideBar();

        switch (type)
        {
            case DrawingObjectType.Device:
                await DisplayDeviceItemDetailsAsync(itemId, ct);
                break;
            case DrawingObjectType.Case:
                await DisplayCaseItemDetails(itemId, ct);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
    }

    private async Task DisplayDeviceItemDetailsAsync(long itemId, CancellationToken ct)
    {
        // After initialization, a tap on the device whose details already head the RightFrame
        // stack does nothing, to avoid re-creating the same view.
        var found = Navigator.ViewPresenter.FindBackStackHeadParameterByTag<DeviceDetailsContainerViewModel.Parameter>("RightFrame", out var foundParameter);
        if(initialized && found && foundParameter!.EntityId == itemId) return;

        // Phones use this screen's own back stack, while other idioms use the sidebar list stack.
        // Zoom-here is offered only for devices present in the drawing, and duplicates of the view
        // model are allowed.
        var p = new DeviceDetailsContainerViewModel.Parameter
        {
            EntityId = itemId,
            ParentDeviceContainer = ScreenParameter.DeviceContainer,
            OnDeviceSynchronized = OnDeviceSynchronized,
            OnDrawingSelected = LockDrawing,
            IsDrawingOwnedDeviceDetails = true,
            DrawingDevices = drawingModel.Devices.Select(it => it.Id).ToHashSet(),
            BackStack = AppDeviceIdiom.IsPhone ? ToBackStack() : GetSidebarDetailsBackStack(),
            OnZoomHere = drawingModel.IsDeviceInDrawing(itemId) ? drawingModel.ZoomToDevice : null,
            OnClose = OnItemDetailsClosed
        };

        await Navigator.Navigate<DeviceDetailsContainerViewModel, DeviceDetailsContainerViewModel.Parameter>(
            p,
            ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow),
            ct);
    }

    private async Task DisplayCaseItemDetails(long caseId, CancellationToken ct)
    {
        // The same-case shortcut also requires a phone or an existing list in the stack. On other
        // idioms without the list, the view is re-created so it gets a back stack leading to the
        // list.
        var found = Navigator.ViewPresenter.FindBackStackHeadParameterByTag<CaseDetailsTabContainerViewModel.Parameter>("RightFrame", out var foundParameter);
        var hasDrawingSidebarBackStack = HasDrawingSidebarBackStack(Navigator.ViewPresenter.FindBackStackByTag("RightFrame"));
        if (initialized && found && foundParameter!.EntityId == caseId
            && (AppDeviceIdiom.IsPhone || hasDrawingSidebarBackStack))
        {
            //Do not re-create view if we are trying to create the same view.
            return;
        }

        // Android tablets make sure the device list is shown before case details are pushed over
        // it.
        if (AppDeviceIdiom.IsAndroidPad)
        {
            await EnsureDeviceListShownAsync(ct);
        }

        var p = new CaseDetailsTabContainerViewModel.Parameter
        {
            EntityId = caseId,
            BackStack = AppDeviceIdiom.IsPhone ? ToBackStack() : GetSidebarDetailsBackStack(),
            OnZoomHere = drawingModel.IsPinInDrawing(DrawingObjectType.Case, caseId) ? drawingModel.ZoomToPin : null,
            OnClose = OnItemDetailsClosed
        };

        await Navigator.Navigate<CaseDetailsTabContainerViewModel, CaseDetailsTabContainerViewModel.Parameter>(
            p,
            ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow),
            ct);
    }

    /// <summary>
    /// Phones keep the selection on close; other idioms clear it and undo the safety lock.
    /// </summary>
    private void OnItemDetailsClosed()
    {
        if (AppDeviceIdiom.IsPhone)
        {
            return;
        }

        SelectedEntityId = 0;
        ResetSafetyLockBeforeDetailsClose();
    }

    /// <summary>
    /// The lock only guards the check-and-clear of the flag, so only the first caller that finds it
    /// enabled goes on to the reset.
    /// </summary>
    private void ResetSafetyLockBeforeDetailsClose()
    {
        //Called when user taps the Close button.
        lock (safetyLockSync)
        {
            if (!safetyLockEnabled) return;
            safetyLockEnabled = false;
        }

        // Selected ids are copied before DeselectAll, because the copy is needed afterwards to
        // refresh those assemblies.
        var deviceIds = objectSelectionManager.GetSelected(SelectedObjectType.Device).ToHashSet();
        IsolationModeEnabled = false;
        FilterIsolatedSceneObjects(false);
        objectSelectionManager.DeselectAll(SelectedObjectType.Device);

        // The refresh runs fire-and-forget on DisposeToken and only when some selected id still
        // maps to an assembly.
        var assemblies = deviceIds.Count > 0 ? GetAssembliesById(deviceIds) : new List<AssemblyObject>();
        if (assemblies.Count > 0)
        {
            UpdateAssembliesAsync(assemblies, null, null, DisposeToken)
                .RunAndForget();
        }
    }

    #endregion

    #region Map Objects

    /// <summary>
    /// Dividing TouchDelta by the scene scale keeps the tap tolerance constant on screen. For
    /// example, a delta of 20 at scale 2 allows 10 scene units.
    /// </summary>
    private RenderObjectBase? GetTappedObject(SKPoint scenePoint, float sceneScale)
    {
        var factor = TouchDelta / sceneScale;

        RenderObjectBase? foundObj = null;
        double foundDistance = 0;
        var foundZIndex = 0;

        foreach (var renderObject in sceneObjects.Items)
        {
            if (!renderObject.IsTappable || !renderObject.Contains(scenePoint, factor)) continue;
            var distance = renderObject.GetDistanceFromBounds(scenePoint);

            // The closest object by distance from its bounds wins. On equal distance the higher
            // z-index wins, and an equal z-index keeps the earlier object. For example, A at
            // distance 0 with z 50 and B at distance 0 with z 52 gives B.
            if (foundObj != null)
            {
                switch (distance.CompareTo(foundDistance))
                {
                    case > 0:
                    case 0 when renderObject.ZIndex <= foundZIndex:
                        continue;
                }
            }

            //New closest tappable object.
            foundObj = renderObject;
            foundDistance = distance;
            foundZIndex = renderObject.ZIndex;
        }

        return foundObj;
    }

    /// <summary>
    /// Only raises the dirty flag; it does not draw anything itself.
    /// </summary>
    private void OnSurfaceChanged()
    {
        IsSurfaceDirty = true;
    }

    private void RestoreSelection()
    {
        DoRestoreSelectionAsync(DisposeToken).RunAndForget();
    }

    private async Task DoRestoreSelectionAsync(CancellationToken ct)
    {
        // The version is read before any await and passed on, so the work-package call receives
        // the lifecycle version current when the restore began.
        var selectionLifecycleVersion = Volatile.Read(ref workPackageSelectionLifecycleVersion);

        // A work-package selection takes precedence, and only its first id is applied.
        if (drawingModel?.SelectedWorkPackageIds is { Count: > 0 } workPackageIds)
        {
            await ApplyWorkPackageSelectionAsync(workPackageIds.First(), isInitialization: true, selectionLifecycleVersion: selectionLifecycleVersion, ct: ct);
            UpdateSelectionString();
            return;
        }

        //Confirm user selection.
        if (selectedAssemblies == null || selectedAssemblies.Count == 0)
        {
            // With no local selection and none saved on the screen parameter, the selection
            // becomes empty and nothing is selected.
            if (ScreenParameter?.SelectedAssemblies is not { Count: > 0 })
            {
                selectedAssemblies = [];
                return;
            }

            //Restore selection on re-created viewmodel from sidebar.
            await DataActionExecutor.Run(async (dc, ct) =>
            {
                // Saved ids are resolved against stored devices through the data context, so the
                // result depends on what GetSelectedEntityIds returns for them.
                selectedAssemblies = ScreenParameter?.SelectedAssemblies is { Count: > 0 } selectedAssemblyIds
                    ? await GetSelectedEntityIds<Device>(dc, selectedAssemblyIds, ct)
                    : [];
            }, ct);
        }

        if (selectedAssemblies.Count == 0)
        {
            return;
        }

        // Selection goes through objectSelectionManager rather than SelectAssemblies, so index and
        // rendering updates follow the manager's notifications.
        objectSelectionManager.Select(SelectedObjectType, selectedAssemblies);
        //Scene/index objects update from selection updates.
        //SelectAssemblies is called internally by OnSelectedObjectsUpdated. Do not update rendering directly here.
        UpdateSelectionString();
    }

    private void UpdateSelectionString()
    {
        UpdateSelectionString(objectSelectionManager.GetSelected(SelectedObjectType.Device).Count);
    }

    /// <summary>
    /// The count is appended after the localized prefix and a space.
    /// </summary>
    private void UpdateSelectionString(int selectedCount)
    {
        SelectedItemsString = $"{AppResources.SelectedColon} {selectedCount}";
    }

    private void RestoreFilter()
    {
        // HasFlag is true only when every bit of RenderLayer.All is set. Anything narrower is
        // applied as a layer filter instead of the show-everything label.
        if (ScreenParameter.RenderFilter.HasFlag(RenderLayer.All))
        {
            SelectedRenderFilter = AppResources.ShowEverything;
        }
        else
        {
            FilterViewObjects(ScreenParameter.RenderFilter);
        }
    }

    #endregion
}
