/*
 * Recolors the drawing's assemblies, which are device render objects, from per-device fill and
 * border color maps fetched through data actions. It also applies user custom-color overrides,
 * highlights upstream or downstream devices, and refreshes issue badges and lockout markers after
 * cases change. Device sync and device or task change handlers funnel into UpdateAssembliesAsync.
 * That method is serialized by a semaphore because it reuses the shared assemblyUpdateBuffer and
 * deviceIdBuffer. Scene objects are changed on the main thread and queries run off it, with the
 * expected drawing rechecked after each await. Most paths end with OnSurfaceChanged to request a
 * redraw.
 */
using DynamicData;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Renderers.RenderObjects;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Serilog;
using SkiaSharp;
using System.Collections.Concurrent;

namespace LordaLin.Imms.ViewModels;

public partial class DrawingViewModel
    : BaseScreenViewModel<DrawingViewModel.Parameter>, IHasGoToOptions
{
    /// <summary>
    /// Recolors just the one assembly of the synchronized device, in the background, tied to
    /// DisposeToken; devices without an assembly on the drawing are ignored.
    /// </summary>
    private void OnDeviceSynchronized(long deviceId)
    {
        var assembly = FindAssembly(deviceId);
        if (assembly == null)
            return;

        // A List is handed over as-is, while any other collection would be copied into
        // assemblyUpdateBuffer first.
        List<AssemblyObject> assemblies = [assembly];
        var cancellationToken = DisposeToken;
        _ = UpdateAssembliesAsync(assemblies, ct: cancellationToken)
            .RunAndForget();
    }

    /// <summary>
    /// Only assemblies in the current device selection are touched. For example, with selection
    /// {5,7,9}, deviceId 5 and deviceIds {7}, assembly 5 gets the single-device color, 7 gets the
    /// group color and 9 is left unchanged. A deviceId of 0 or an empty selection does nothing.
    /// </summary>
    private void UpdateDownstreamUpstreamAssemblies(bool isDownstream, long deviceId, HashSet<long> deviceIds)
    {
        if (deviceId == 0)
            return;

        var selectedIds = objectSelectionManager.GetSelected(SelectedObjectType.Device).ToHashSet();
        if (selectedIds.Count == 0)
            return;

        AssemblyObject? selectedAssembly = null;
        var objectsColor = isDownstream ? AppConstants.DownstreamDevicesColor : AppConstants.UpstreamDevicesColor;
        var selectedColor = isDownstream ? AppConstants.DownstreamDeviceColor : AppConstants.UpstreamDeviceColor;
        foreach (var selectedId in selectedIds)
        {
            if (!sceneObjectIndex.TryGetAssembly(selectedId, out var assembly))
                continue;

            if (assembly.EntityId == deviceId)
                selectedAssembly = assembly;
            else if (deviceIds.Contains(assembly.EntityId))
                assembly.UpdateColor(objectsColor);
        }

        // Stays null when deviceId is not among the selected assemblies, in which case no
        // single-device color is applied.
        selectedAssembly?.UpdateColor(selectedColor);

        OnSurfaceChanged();
    }


    /// <summary>
    /// A null assemblies argument means every assembly in the scene. With no expected drawing
    /// model, the active-drawing checks always pass.
    /// </summary>
    private async Task UpdateAssembliesAsync(
        ICollection<AssemblyObject>? assemblies = null,
        DrawingModel? expectedDrawingModel = null,
        int? expectedWorkPackageSelectionLifecycleVersion = null,
        CancellationToken ct = default)
    {
        // While the session stores a custom coloring option, no recoloring happens, so colors set
        // by UpdateDrawingCustomColorsAsync stay in place.
        if (HasUserSession.UserSession.Store.ContainsKey("DrawingCustomColoringOption"))
            return;

        // Overlapping runs would clear each other's shared buffers, so only one run proceeds at a
        // time.
        await updateAssembliesSemaphore.WaitAsync(ct);
        try
        {
            ct.ThrowIfCancellationRequested();
            // The drawing or work package selection may have changed while waiting. The check is
            // repeated after every await below.
            if (!IsExpectedDrawingActive(expectedDrawingModel, expectedWorkPackageSelectionLifecycleVersion))
                return;

            var usingUpdateBuffer = false;
            List<AssemblyObject>? assemblyList = null;
            var expectedDrawingIsActive = true;
            await MainThreadHelper.RunOnMainThreadAsync(() =>
            {
                ct.ThrowIfCancellationRequested();
                expectedDrawingIsActive =
                    IsExpectedDrawingActive(expectedDrawingModel, expectedWorkPackageSelectionLifecycleVersion);
                if (!expectedDrawingIsActive)
                    return;

                // Resets filtering so every object shows under the custom color filter. Every
                // device id is recorded so UpdateDrawingCustomColorsAsync can later strip the flag
                // again.
                sceneObjectIndex.AllObjects.ForAll(it => it.Visibility |= RenderVisibility.CustomColorFilter);
                customColorVisibleDeviceIds.Clear();
                customColorVisibleDeviceIds.UnionWith(sceneObjectIndex.DeviceObjectsById.Keys);

                if (assemblies is List<AssemblyObject> assemblyCollection)
                {
                    assemblyList = assemblyCollection;
                    return;
                }

                // Null or non-List input is copied into the shared buffer. The flag makes sure
                // that buffer is emptied when the run ends.
                usingUpdateBuffer = true;
                assemblyUpdateBuffer.Clear();
                assemblyUpdateBuffer.AddRange(assemblies ?? sceneObjectIndex.Assemblies);
                assemblyList = assemblyUpdateBuffer;
            });

            if (!expectedDrawingIsActive)
                return;

            deviceIdBuffer.Clear();
            foreach (var it in assemblyList)
                deviceIdBuffer.Add(it.EntityId);

            // Nothing to color: the buffers are emptied here because this exit is outside the
            // inner finally.
            if (deviceIdBuffer.Count == 0)
            {
                if (usingUpdateBuffer)
                    assemblyUpdateBuffer.Clear();

                deviceIdBuffer.Clear();
                return;
            }

            try
            {
                // Border colors are queried before fill colors. Outside all-work mode the map is
                // empty, so every assembly has its border reset.
                IDictionary<long, int>? deviceColors;
                IDictionary<long, int> deviceBorderColors =
                    await GetDeviceListBorderColors(deviceIdBuffer, ct);

                var hideTransparent = false;
                // A selected drawing report supplies its own ColoringMap instead of the query. In
                // that case, assemblies missing from the map lose the filter flag as well as
                // turning transparent.
                if (!string.IsNullOrWhiteSpace(SelectedDrawingReportTitle) &&
                    DrawingReports.TryGetValue(SelectedDrawingReportTitle, out var report))
                {
                    deviceColors = report.ColoringMap;
                    hideTransparent = true;
                }
                else
                    deviceColors = await GetDeviceListColors(deviceIdBuffer, ct);

                // A null map leaves colors unchanged; the finally block still empties the buffers.
                if (deviceColors == null)
                    return;

                ct.ThrowIfCancellationRequested();
                if (!IsExpectedDrawingActive(expectedDrawingModel, expectedWorkPackageSelectionLifecycleVersion))
                    return;

                await MainThreadHelper.RunOnMainThreadAsync(() =>
                {
                    ct.ThrowIfCancellationRequested();
                    if (!IsExpectedDrawingActive(expectedDrawingModel, expectedWorkPackageSelectionLifecycleVersion))
                        return;

                    // Example: with report map {12: c}, assembly 12 gets c and keeps the filter
                    // flag, while assembly 13 turns transparent and is filtered out. Without a
                    // report, 13 turns transparent but stays visible to the filter.
                    foreach (var assembly in assemblyList)
                    {
                        var color = SKColors.Transparent;
                        if (hideTransparent)
                            assembly.Visibility &= ~RenderVisibility.CustomColorFilter;

                        if (deviceColors.TryGetValue(assembly.EntityId, out var mergedColorValue))
                        {
                            color = new SKColor((uint)mergedColorValue.ToArgbColor());
                            assembly.Visibility |= RenderVisibility.CustomColorFilter;
                        }

                        assembly.UpdateColor(color);
                        // A stored border value of 0 counts as no border.
                        if (deviceBorderColors.TryGetValue(assembly.EntityId, out var borderColor) && borderColor != 0)
                            assembly.UpdateBorderColor(new SKColor((uint)borderColor.ToArgbColor()));
                        else
                            assembly.ResetBorderColor();
                    }

                    OnSurfaceChanged();
                });
            }
            finally
            {
                // Runs on cancellation and exceptions too, so the next run starts with empty
                // buffers.
                if (usingUpdateBuffer)
                    assemblyUpdateBuffer.Clear();

                deviceIdBuffer.Clear();
            }
        }
        finally
        {
            updateAssembliesSemaphore.Release();
        }
    }

    /// <summary>
    /// Passes when no drawing is expected. Otherwise the current drawingModel must be the same
    /// instance, and a given version must equal workPackageSelectionLifecycleVersion, read with
    /// Volatile.Read to see writes from other threads.
    /// </summary>
    private bool IsExpectedDrawingActive(
        DrawingModel? expectedDrawingModel,
        int? expectedWorkPackageSelectionLifecycleVersion)
    {
        return expectedDrawingModel == null ||
               (
                   ReferenceEquals(drawingModel, expectedDrawingModel) &&
                   (
                       !expectedWorkPackageSelectionLifecycleVersion.HasValue ||
                       expectedWorkPackageSelectionLifecycleVersion.Value ==
                       Volatile.Read(ref workPackageSelectionLifecycleVersion)));
    }

    /// <summary>
    /// Compares by reference and logs at debug level, including whether the current model is null,
    /// when an initialization has gone stale.
    /// </summary>
    private bool IsDrawingModelCurrent(DrawingModel expectedDrawingModel)
    {
        if (ReferenceEquals(drawingModel, expectedDrawingModel))
            return true;

        Logger.LogDebug(
            "Drawing model changed while initializing (isNull={IsNull}), skipping the rest of the stale initialization",
            drawingModel == null);
        return false;
    }

    /// <summary>
    /// Fill colors depend on the session user, the requested device ids and the current work
    /// activity.
    /// </summary>
    private async Task<IDictionary<long, int>> GetDeviceListColors(List<long> deviceIds,
        CancellationToken ct = default)
    {
        return await DataActionExecutor.Run<IDictionary<long, int>>(new GetDeviceListColorsAction()
        {
            HasUserSession = HasUserSession,
            UserId = HasUserSession.UserSession.UserId,
            DeviceIds = deviceIds,
            WorkActivity = workActivity,
        }, ct);
    }

    /// <summary>
    /// Border colors are only queried in all-work mode; otherwise an empty map is returned without
    /// touching data.
    /// </summary>
    private async Task<IDictionary<long, int>> GetDeviceListBorderColors(List<long> deviceIds, CancellationToken ct)
    {
        if (workActivity.IsAllWork)
        {
            var action = new GetDeviceBorderColorListAction() { DeviceIds = deviceIds };
            return await DataActionExecutor.Run(action, ct);
        }

        return new Dictionary<long, int>();
    }

    /// <summary>
    /// Stores the flag on the current drawing model. Turning isolation on also checks that the
    /// selected work activity still fits the selection.
    /// </summary>
    private void OnIsolationEnabled(bool enabled)
    {
        if (drawingModel == null)
            return;

        drawingModel.IsIsolationEnabled = enabled;

        if (enabled)
            _ = UpdateSelectedWorkActivityIfNeededAsync()
                .RunAndForget();
    }

    /// <summary>
    /// Loads the work activities for the selected devices. If the current one is not among them,
    /// falls back to AllWork, saves it to the session and announces it with an event. Skipped with
    /// no selection or when already in all-work mode.
    /// </summary>
    private async Task UpdateSelectedWorkActivityIfNeededAsync()
    {
        var deviceIds = objectSelectionManager.GetSelected(SelectedObjectType.Device).ToList();
        if (deviceIds.Count == 0 || workActivity.IsAllWork)
            return;

        var workActivityListModel = await DataActionExecutor.Run((dc, ct) =>
            {
                return new GetWorkActivityListModelAction
                {
                    DeviceIds = deviceIds,
                    WorkActivity = workActivity,
                    ObjectSelectionManager = objectSelectionManager,
                    HasUserSession = HasUserSession
                }.Execute(dc, ct);
            },
            DisposeToken);

        if (!workActivityListModel.WorkActivities.Any(it => it.WorkActivity == workActivity))
        {
            WorkActivity.AllWork.Save(HasUserSession);
            _ = EventBus.Post(new WorkActivityDisplayEvent(WorkActivity.AllWork))
                .RunAndForget();
        }
    }

    /// <summary>
    /// First strips the filter flag from the lasso and from every previously custom-colored device.
    /// Then it applies per-device colors, and then the status color for listed devices without
    /// their own color. Example: AllDeviceColors {1: red} and DeviceIds {1,2} give device 1 red and
    /// device 2 the status color. Runs synchronously and returns a completed task.
    /// </summary>
    private Task UpdateDrawingCustomColorsAsync(DrawingCustomColoringValueModel model, CancellationToken ct)
    {
        if (lassoObject != null)
            lassoObject.Visibility &= ~RenderVisibility.CustomColorFilter;

        foreach (var deviceId in customColorVisibleDeviceIds)
        {
            if (!sceneObjectIndex.TryGetDeviceObjects(deviceId, out var objects))
                continue;

            objects.ForAll(it => it.Visibility &= ~RenderVisibility.CustomColorFilter);
        }

        // Emptied here so the set ends up holding exactly the devices recolored below.
        customColorVisibleDeviceIds.Clear();

        if (model.AllDeviceColors != null)
        {
            foreach (var (deviceId, customColor) in model.AllDeviceColors)
            {
                ApplyCustomColor(deviceId, new SKColor((uint)customColor.ArgbColor));
            }
        }

        if (model.DeviceIds != null)
        {
            var statusColor = new SKColor((uint)model.StatusArgbColor);

            foreach (var deviceId in model.DeviceIds)
            {
                if (model.AllDeviceColors?.ContainsKey(deviceId) == true)
                    continue;

                ApplyCustomColor(deviceId, statusColor);
            }
        }

        OnSurfaceChanged();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Every object of the device becomes visible to the filter, but only assemblies are recolored,
    /// using the color's own alpha, with the border reset. Devices absent from the scene are
    /// neither colored nor recorded.
    /// </summary>
    private void ApplyCustomColor(long deviceId, SKColor color)
    {
        if (!sceneObjectIndex.TryGetDeviceObjects(deviceId, out var objects))
            return;

        foreach (var it in objects)
        {
            it.Visibility |= RenderVisibility.CustomColorFilter;
            if (it is AssemblyObject assembly)
            {
                assembly.UpdateColor(color, color.Alpha);
                assembly.ResetBorderColor();
            }
        }

        customColorVisibleDeviceIds.Add(deviceId);
    }

    /// <summary>
    /// Adds the devices behind the given device tasks, skipping tasks with no device. A full
    /// recolor of every assembly follows only if at least one id is an assembly on this drawing.
    /// </summary>
    private async Task UpdateDevicesAsync(IEnumerable<long> deviceIds, ICollection<long> deviceTaskIds,
        CancellationToken ct = default)
    {
        var ids = deviceIds.ToHashSet();
        if (deviceTaskIds.Count > 0)
        {
            ids.UnionWith(
                await DataActionExecutor.Run((dc, ct2) =>
                        dc.Set<DeviceTask>()
                            .Where(it => deviceTaskIds.Contains(it.Id) && it.DeviceId != null)
                            .Select(it => it.DeviceId!.Value)
                            .ToListAsync(ct2),
                    ct));
        }

        if (ids.Count == 0)
            return;

        var shouldShowSpinner = false;
        foreach (var id in ids)
        {
            if (sceneObjectIndex.AssembliesById.ContainsKey(id))
            {
                shouldShowSpinner = true;
                break;
            }
        }

        if (!shouldShowSpinner)
            return;

        // The flag is read under the lock. While the safety lock is enabled, no recolor happens.
        using (safetyLockSync.EnterScope())
            if (safetyLockEnabled)
                return;

        var cancellationToken = ct;
        await UpdateAssembliesAsync(ct: cancellationToken);
    }

    /// <summary>
    /// Maps case ids to the devices with those issues and to their parents, keeps the ones shown as
    /// assemblies, then loads open issue counts and lockout cases for them. Scene changes are
    /// applied after the query completes.
    /// </summary>
    private async Task UpdateDeviceBadgesAndLockoutAsync(HashSet<long> caseIds, CancellationToken ct = default)
    {
        if (caseIds.Count == 0)
            return;

        // Snapshot of assembly ids taken before the query and used inside it to filter results.
        var activeAssemblyIds = sceneObjectIndex.AssembliesById.Keys.ToHashSet();
        if (activeAssemblyIds.Count == 0)
            return;

        var updates = await DataActionExecutor.Run(async (dc, ct2) =>
        {
            var caseDeviceIds = await dc.Set<DeviceIssue>()
                .Where(it => caseIds.Contains(it.SrId))
                .Select(it => it.DeviceId)
                .Distinct()
                .ToListAsync(ct2);
            if (caseDeviceIds.Count == 0)
                return [];

            var childIssueDeviceIds = await dc.Set<Device>()
                .Where(it => caseDeviceIds.Contains(it.Id) && it.ParentId != null)
                .Select(it => it.ParentId!.Value)
                .Distinct()
                .ToListAsync(ct2);
            // Example: a case on device 40, whose parent 10 is on the drawing while 40 is not,
            // yields affected ids {10}.
            var affectedAssemblyIds = caseDeviceIds
                .Concat(childIssueDeviceIds)
                .Where(activeAssemblyIds.Contains)
                .ToHashSet();
            if (affectedAssemblyIds.Count == 0)
                return [];

            var devices = await dc.Set<Device>()
                .Include(it => it.Children)
                .Where(it => affectedAssemblyIds.Contains(it.Id))
                .AsNoTracking()
                .ToListAsync(ct2);
            if (devices.Count == 0)
                return [];

            var deviceIds = devices.GetIds().ToList();
            // Children are included so a locked-out child can be flagged on its parent.
            var lockoutDeviceIds = devices.Select(it => it.Id)
                .Concat(devices.SelectMany(it => it.Children.Select(child => child.Id)))
                .Distinct()
                .ToList();

            var openIssuesCount = await new GetOpenProblemCasesCountAction(deviceIds) { HasUserSession = HasUserSession }.Execute(dc, ct2);
            var lockOutCases = await new GetLockOutCasesAction(lockoutDeviceIds) { HasUserSession = HasUserSession }.Execute(dc, ct2);
            // HasLockedComponentsOffDrawing is set when a child has a lockout case and that child
            // is not itself an assembly on the drawing.
            return devices.Select(device => new DeviceBadgeLockoutUpdate(
                    device.Id,
                    openIssuesCount.GetValueOrDefault(device.Id),
                    lockOutCases.Contains(device.Id),
                    device.Children.Any(child =>
                        lockOutCases.Contains(child.Id) && !activeAssemblyIds.Contains(child.Id))))
                .ToArray();
        }, ct);
        if (updates.Length == 0)
            return;

        var assemblies = sceneObjectIndex.Assemblies.ToArray();
        if (assemblies.Length == 0)
            return;

        var hasUpdated = false;
        foreach (var update in updates)
        {
            if (sceneObjectIndex.TryGetAssembly(update.DeviceId, out var assembly))
            {
                assembly.UpdateBadge(update.OpenIssuesCount);
                assembly.AddLockIfNeeded(update.HasLockoutCase, update.HasLockedComponentsOffDrawing);
                hasUpdated = true;
            }
        }

        if (!hasUpdated)
            return;

        // Scene objects are rebuilt only when at least one assembly was actually updated.
        UpdateSceneObjects(assemblies, sceneObjectIndex.Labels.ToArray(), sceneObjectIndex.Pins.ToArray());
        OnSurfaceChanged();
    }

    /// <summary>
    /// Carries the per-device badge and lock results from the query back to the scene update.
    /// </summary>
    private readonly record struct DeviceBadgeLockoutUpdate(
        long DeviceId,
        int OpenIssuesCount,
        bool HasLockoutCase,
        bool HasLockedComponentsOffDrawing);

    /// <summary>
    /// True only when there are case ids, the drawing has pins but no assemblies, and some case pin
    /// matches one of the case ids.
    /// </summary>
    private bool ShouldSkipDeviceBadgesAndLockoutUpdate(HashSet<long> caseIds)
    {
        return caseIds.Count > 0 &&
               drawingModel?.DrawingPins != null &&
               sceneObjectIndex.Assemblies.Count == 0 &&
               drawingModel.DrawingPins.OfType<CaseDrawingPinModel>().Any(it => caseIds.Contains(it.EntityId));
    }

    /// <summary>
    /// The new lasso becomes the current lassoObject and is appended to the rendered scene objects.
    /// </summary>
    private void CreateAndAddLassoObjectToRenderQueue()
    {
        lassoObject = new LassoObject();
        sceneObjects.Edit(list => list.Add(lassoObject));
    }

    /// <summary>
    /// Posts the analytics event in the background, then flips selection mode.
    /// </summary>
    private void DoToggleSelectionMode()
    {
        _ = EventBus.PostAnalyticsEvent(GetType(), "DrawingViewToggleSelection")
            .RunAndForget();
        SelectionModeEnabled = !SelectionModeEnabled;
    }
}
