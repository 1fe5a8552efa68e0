namespace LordaLin.Imms.ViewModels;

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading;
using Autodesk.DataManagement.Model;
using DynamicData;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Renderers;
using LordaLin.Imms.Renderers.RenderObjects;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Splat;
using SkiaScene;
using Enum = System.Enum;
using Task = System.Threading.Tasks.Task;

/// <summary>
/// Represents the Drawing screen.
/// </summary>
public partial class DrawingViewModel : BaseScreenViewModel<DrawingViewModel.Parameter>, IHasGoToOptions
{
    /// <summary>
    /// Isolation and work package mode exclude each other, so the work package selection is dropped
    /// before the mode flips.
    /// </summary>
    private void DoToggleIsolationMode()
    {
        EventBus.PostAnalyticsEvent(this.GetType(), "DrawingViewToggleIsolation", nameof(DoToggleIsolationMode)).RunAndForget();
        TurnSafetyLockOff();
        drawingModel?.SelectedWorkPackageIds?.Clear();
        WorkPackageModeEnabled = false;
        IsolationModeEnabled = !IsolationModeEnabled;

        FilterIsolatedSceneObjects(IsolationModeEnabled);
    }

    private void DoToggleLassoSelectionMode()
    {
        EventBus.PostAnalyticsEvent(this.GetType(), "DrawingViewToggleLassoSelection", nameof(DoToggleLassoSelectionMode)).RunAndForget();
        IsLassoModeEnabled = !IsLassoModeEnabled;
        // A redraw is requested only when leaving lasso mode actually removed a lasso object from
        // the render queue.
        if (!IsLassoModeEnabled && RemoveLassoObjectFromRenderQueue())
        {
            OnSurfaceChanged();
        }

        WorkPackageModeEnabled = false;
        drawingModel?.SelectedWorkPackageIds?.Clear();
    }

    /// <summary>
    /// selectedSnapshot lets a caller isolate a fixed set instead of the live device selection. If
    /// drawingModel is null, nothing changes, not even the mode flag.
    /// </summary>
    private void FilterIsolatedSceneObjects(bool isolationModeEnabled, HashSet<long> selectedSnapshot = null)
    {
        if (drawingModel == null)
        {
            return;
        }

        var selected = selectedSnapshot ?? objectSelectionManager.GetSelected(Utilities.SelectedObjectType.Device);
        if (isolationModeEnabled)
        {
            // An empty selection cannot be isolated, so the mode is forced off and everything is
            // made visible again, rather than showing an empty drawing.
            if (selected.Count == 0)
            {
                Logger.LogInformation("Isolation mode request ignored because no items are selected");
                IsolationModeEnabled = false;
                drawingModel.ClearIsolation();
                RestoreIsolationVisibility();
                OnSurfaceChanged();
                return;
            }

            Logger.LogInformation("Isolation mode is enabled, selected items count {SelectedItemsCount}", selected.Count);
            drawingModel.ClearIsolation();
            ApplyIsolationVisibility(selected);
            // Visibility above is applied to every selected id that has scene objects. The model's
            // isolation list only receives ids known as assemblies.
            var selectedObjectIds = new List<long>(selected.Count);
            foreach (var assemblyId in selected)
            {
                if (sceneObjectIndex.AssembliesById.ContainsKey(assemblyId))
                {
                    selectedObjectIds.Add(assemblyId);
                }
            }

            drawingModel.AddToIsolation(selectedObjectIds);
        }
        else
        {
            Logger.LogInformation("Isolation mode is disabled");
            RestoreIsolationVisibility();
            drawingModel.ClearIsolation();
        }

        OnSurfaceChanged();
    }

    /// <summary>
    /// Isolation visibility is updated as a diff against the previous call. On the first call every
    /// object loses the Isolation flag. Later calls clear it only on ids that were isolated before
    /// and are no longer selected. Example: previously {1,2}, now {2,3}: 1 loses the flag, 3 gains
    /// it, 2 is untouched.
    /// </summary>
    private void ApplyIsolationVisibility(ISet<long> selectedObjects)
    {
        // While no filter is applied, objects carry the Isolation flag from
        // RestoreIsolationVisibility, so all of them must be cleared first. Otherwise unselected
        // objects would stay visible.
        if (!isolationFilterApplied)
        {
            sceneObjectIndex.AllObjects.ForAll(it =>
                it.Visibility &= ~RenderVisibility.Isolation);
        }
        else
        {
            foreach (var objectId in isolatedSceneObjectIds)
            {
                if (!selectedObjects.Contains(objectId) &&
                    sceneObjectIndex.TryGetObjects(objectId, out var objects))
                {
                    objects.ForAll(it =>
                        it.Visibility &= ~RenderVisibility.Isolation);
                }
            }
        }

        foreach (var objectId in selectedObjects)
        {
            // Ids already isolated keep their flag from the earlier call, so only newly selected
            // ids are set here.
            if (!isolatedSceneObjectIds.Contains(objectId) &&
                sceneObjectIndex.TryGetObjects(objectId, out var objects))
            {
                objects.ForAll(it =>
                    it.Visibility |= RenderVisibility.Isolation);
            }
        }

        // isolatedSceneObjectIds must mirror exactly the ids flagged above, because the next call
        // diffs against it.
        isolatedSceneObjectIds.Clear();
        isolatedSceneObjectIds.UnionWith(selectedObjects);
        isolationFilterApplied = true;
    }

    /// <summary>
    /// Puts the Isolation flag back on every object and resets the tracking set. The next
    /// ApplyIsolationVisibility then starts again from a full clear.
    /// </summary>
    private void RestoreIsolationVisibility()
    {
        sceneObjectIndex.AllObjects.ForAll(it =>
            it.Visibility |= RenderVisibility.Isolation);
        isolatedSceneObjectIds.Clear();
        isolationFilterApplied = false;
    }

    /// <summary>
    /// Only objects of the given entity type are touched. Objects of other types keep their
    /// ActiveEntity flag as it was.
    /// </summary>
    private void FilterActiveEntities(DrawingObjectType type, ISet<long> entityIds)
    {
        sceneObjects.Items.ForAll(it =>
        {
            if (it.EntityType != type)
            {
                return;
            }

            if (entityIds.Contains(it.EntityId))
            {
                it.Visibility |= RenderVisibility.ActiveEntity;
            }
            else
            {
                it.Visibility &= ~RenderVisibility.ActiveEntity;
            }
        });
        OnSurfaceChanged();
    }

    private void DoShowPrevious()
    {
        if (drawingModel == null)
        {
            return;
        }

        ClearDrawingScene();
        LockDrawing();
        EventBus.PostAnalyticsEvent(this.GetType(), "DrawingViewShowPrevious", nameof(DoShowPrevious)).RunAndForget();
        // A null SyncId is looked up as 0. A drawing missing from the set gives -1 and ends here,
        // after the scene has already been cleared and locked.
        var indexOfCurrent = drawingInSetIds.IndexOf(drawingModel.SyncId ?? 0);
        if (indexOfCurrent < 0 || indexOfCurrent > drawingInSetIds.Count - 1)
        {
            return;
        }

        ShowAtIndexAsync(indexOfCurrent, false).RunAndForget();
    }

    private void DoShowNext()
    {
        if (drawingModel == null)
        {
            return;
        }

        ClearDrawingScene();
        LockDrawing();
        EventBus.PostAnalyticsEvent(this.GetType(), "DrawingViewShowNext", nameof(DoShowNext)).RunAndForget();

        var indexOfCurrent = drawingInSetIds.IndexOf(drawingModel.SyncId ?? 0);
        if (indexOfCurrent < 0 || indexOfCurrent > drawingInSetIds.Count - 1)
        {
            return;
        }

        ShowAtIndexAsync(indexOfCurrent, true).RunAndForget();
    }

    private void DoClearSelection()
    {
        EventBus.PostAnalyticsEvent(this.GetType(), "DrawingViewClearSelection", nameof(DoClearSelection)).RunAndForget();
        TurnSafetyLockOff();
        WorkPackageModeEnabled = false;
        drawingModel?.SelectedWorkPackageIds?.Clear();
        objectSelectionManager.DeselectAll(Utilities.SelectedObjectType.Device);
        IsolationModeEnabled = false;

        // Assigning All resets every visibility flag at once, including isolation and
        // active-entity filtering, before RestoreFilter reapplies the filter.
        sceneObjects.Items.ForAll(it =>
            it.Visibility = RenderVisibility.All);

        RestoreFilter();

        // The surface is marked clean and then redrawn once, so the reset above is rendered in a
        // single pass.
        IsSurfaceDirty = false;
        OnSurfaceChanged();

        // DisposeToken is used so the assembly refresh outlives this command but stops when the
        // screen is disposed.
        var ct = DisposeToken;
        UpdateAssembliesAsync(ct: ct).RunAndForget();
        DisableSweepMode();
        ClearDirectSourceNavigationContext();
    }

    private void ClearDirectSourceNavigationContext()
    {
        // Returns early when there is no source context, so nothing is rebuilt and no banner is
        // cleared needlessly.
        if (drawingNavigationOptions == null &&
            !cameFromWorkPackageDetails &&
            !sourceWorkPackageId.HasValue &&
            sourceWorkPackageListParameter == null &&
            !sourceCaseId.HasValue &&
            string.IsNullOrWhiteSpace(sourceCaseListParameterJson))
        {
            return;
        }

        // The options are rebuilt with only the zoom pin, object type, id and selected devices.
        // Any other source-related fields of the old instance are left behind.
        drawingNavigationOptions = drawingNavigationOptions == null
            ? null
            : new DrawingNavigationOptions
            {
                ZoomToPin = drawingNavigationOptions.ZoomToPin,
                ObjectType = drawingNavigationOptions.ObjectType,
                Id = drawingNavigationOptions.Id,
                SelectedDeviceSyncIds = drawingNavigationOptions.SelectedDeviceSyncIds,
            };

        cameFromWorkPackageDetails = false;
        sourceWorkPackageId = null;
        sourceWorkPackageListParameter = null;
        sourceCaseId = null;
        sourceCaseListParameterJson = null;

        // The screen parameter is updated too, so that re-creating the screen from it does not
        // bring the source context back.
        if (ScreenParameter is not null)
        {
            ScreenParameter.DrawingNavigationOptions = drawingNavigationOptions;
            ScreenParameter.ClearDirectSourceNavigationContext();
        }

        PendingWorkPackageBanner = null;
    }

    /// <summary>
    /// Gets whether this viewmodel can navigate back to the work package details screen
    /// </summary>
    public bool CanNavigateToWorkPackageDetails => cameFromWorkPackageDetails && sourceWorkPackageId.HasValue;

    /// <summary>
    /// Gets whether this viewmodel can navigate back to the related case listing.
    /// </summary>
    public bool CanNavigateToCaseListing => sourceCaseId.HasValue && !string.IsNullOrWhiteSpace(sourceCaseListParameterJson);

    private void DoToggleColorsInversion()
    {
        EventBus.PostAnalyticsEvent(this.GetType(), "DrawingViewToggleColorsInversion", nameof(DoToggleColorsInversion)).RunAndForget();
        ShouldInvertColors = !ShouldInvertColors;
    }

    private async Task DoQuickFilterSelected(DrawingModel.QuickFilterModel quickFilter, CancellationToken ct)
    {
        var options = ViewPresenterOptionsProvider.GetOptions(null, quickFilter.Name);

        await Navigator.Navigate<DrawingQuickFilterViewModel, DrawingQuickFilterViewModel.Parameter>(
            new DrawingQuickFilterViewModel.Parameter
            {
                WorkActivity = workActivity,
                DeviceIds = quickFilter.DeviceIds,
                QuickFilter = quickFilter,
                BackStack = Navigator.GetBackStack(false, () => ImmutableStack<ViewModelBackStackEntry>.Empty),
                OnSelectionInitiatedAction = TurnSafetyLockOff,
                ValueSelectedAction = enable => IsolationModeEnabled = enable,
            },
            options,
            DisposeToken);
    }

#if REPORT_LIST_COPY // other version of the report picker: DrawingReportListViewModel and its report items exist nowhere; DrawingViewModel.Startup.cs's DoSelectDrawingReport picks the drawing's reports for SelectDrawingReportCommand
    private async Task DoSelectDrawingReport(CancellationToken ct)
    {
        var options = ViewPresenterOptionsProvider.GetOptions();
        var viewModel = await Navigator.Navigate<DrawingReportListViewModel, DrawingReportListViewModel.Parameter>(
            new DrawingReportListViewModel.Parameter(), options, ct);

        var result = await viewModel.Result;
        if (result == null || result.Value.Item1 != true)
        {
            return;
        }

        var value = result.Value.Item2;
        // A report tied to both a work activity and an activity report id, or one without a title,
        // yields an empty title. Later steps treat an empty title as "no report selected".
        var drawingReportTitle = value is
            { WorkActivity: not null, ActivityReportId: not null } ||
            string.IsNullOrWhiteSpace(value.Title)
            ? string.Empty
            : value.Title;

        await DoDrawingReportSelectedAsync(drawingReportTitle);
    }
#endif

    private async Task DoDrawingReportSelectedAsync(string drawingReportTitle, CancellationToken ct = default)
    {
        SelectedDrawingReportTitle = drawingReportTitle;
        var isNoReportSelected = string.IsNullOrWhiteSpace(SelectedDrawingReportTitle);
        // The title is persisted in the user session store, so the choice survives beyond this
        // screen.
        HasUserSession.UserSession.Store.Set(nameof(SelectedDrawingReportTitle), SelectedDrawingReportTitle);
        await RestoreAssembliesAfterSafetyLockAsync(objectSelectionManager.GetSelected(Utilities.SelectedObjectType.Device), true, ct);
        UpdateExportSettings();
        // The work activity button shows the report title and stays enabled only while no report
        // is selected.
        buttonStateManager.SetState(
            ButtonIdentifier.WorkActivity,
            new ButtonState(true)
            {
                Title = SelectedDrawingReportTitle,
                IsEnabled = isNoReportSelected
            });

        // With no report, or with a work activity other than AllWork, the activity is reset to
        // AllWork and announced through the event bus. Only when AllWork was already active are
        // the assemblies refreshed directly here.
        if (isNoReportSelected || WorkActivity.Get(HasUserSession) != WorkActivity.AllWork)
        {
            WorkActivity.AllWork.Save(HasUserSession);
            EventBus.Post(new WorkActivityDisplayEvent(WorkActivity.AllWork, null, isNoReportSelected ? null : SelectedDrawingReportTitle)).RunAndForget();
        }
        else
        {
            await UpdateAssembliesAsync(ct: ct);
        }
    }

    private async Task DoViewOnWebAsync()
    {
        await App.Essentials.Get<IBrowser>().OpenAsync(
            $"{HasUserSession.UserSession.Uri}#:DrawingFullPage;viewModelId={drawingModel.SyncId}",
            BrowserLaunchMode.External);
    }

    private async Task DoViewInAppAsync()
    {
        var browserView = new EmbeddedBrowser();
        browserView.OpenAsync($"{HasUserSession.UserSession.Uri}#:DrawingFullPage;viewModelId={drawingModel.SyncId}").RunAndForget();
        await EventBus.Post(new PresenterModalEvent(browserView));
    }

    private async Task DoShowWorkPackagesAsync(CancellationToken ct)
    {
        if (drawingModel == null)
        {
            Logger.LogWarning("DrawingModel is null in DoShowWorkPackagesAsync");
            return;
        }

        // The model is captured before navigation. The screen may have moved to another drawing by
        // the time the user picks a package.
        var originatingDrawingModel = drawingModel;
        var viewModel = await Navigator.Navigate<SplnxWorkPackageListViewModel, SplnxWorkPackageListViewModel.Parameter>(
            new SplnxWorkPackageListViewModel.Parameter()

            {
                DrawingId = originatingDrawingModel.Id,
                SelectedWorkPackageId = originatingDrawingModel.SelectedWorkPackageIds.FirstOrDefault(),
                BackStack = AppDeviceIdiom.IsAndroidPhone ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty,
            },
            ViewPresenterOptionsProvider.GetOptions(), ct);

        if (viewModel == null)
        {
            return;
        }

        long workPackageId;
        try
        {
            workPackageId = await viewModel.Result;
        }
        catch (OperationCanceledException)
        {
            return;
        }

        // A result of 0 means no work package was chosen.
        if (workPackageId == 0)
        {
            return;
        }

        // The lifecycle version is read before the name lookup awaits. If a newer selection or
        // drawing change happens meanwhile, the check below drops this stale result.
        var selectionLifecycleVersion = Volatile.Read(in workPackageSelectionLifecycleVersion);
        var workPackageName = await DataActionExecutor.Run(
            (dc, ct) => new GetWorkPackageNameOrP6ActivityIdAction(workPackageId).Execute(dc, ct),
            ct);

        if (!IsExpectedWorkPackageSelectionActive(originatingDrawingModel, selectionLifecycleVersion, ct))
        {
            return;
        }

        // A missing name only suppresses the banner. The selection is still applied.
        if (!string.IsNullOrWhiteSpace(workPackageName))
        {
            Logger.LogInformation("Showing work package banner: {WorkPackageName} ({WorkPackageId})", workPackageName, workPackageId);
            ShowWorkPackageBannerCommand.Execute(new DrawingWorkPackageData(workPackageName, workPackageId)).Subscribe();
        }
        else
        {
            Logger.LogWarning("WorkPackageName is null or empty for workPackageId: {WorkPackageId}", workPackageId);
        }

        await ApplyWorkPackageSelectionAsync(workPackageId, false, selectionLifecycleVersion, originatingDrawingModel, ct);
    }

    /// <summary>
    /// Answers whether any device on the drawing has off-sheet references. A drawing without a
    /// model or without devices counts as having none.
    /// </summary>
    private async Task<bool> ResolveOffSheetReferencesVisibleAsync(DataContext dc, CancellationToken ct)
    {
        var currentDrawingModel = drawingModel;
        if (currentDrawingModel == null)
        {
            return false;
        }

        var allDeviceIds = currentDrawingModel.Devices.Select(it => it.Id).ToList();
        if (allDeviceIds.Count == 0)
        {
            return false;
        }

        var allScope = await new GetOffSheetDrawingReferencesAction(
                currentDrawingModel.Id,
                allDeviceIds,
                OffSheetReferenceScope.AllDevices)
            .Execute(dc, ct);
        return allScope.HasReferences;
    }

    private async Task DoShowOffSheetReferencesAsync(CancellationToken ct)
    {
        var model = drawingModel;
        if (model == null)
        {
            Logger.LogWarning("DrawingModel is null in DoShowOffSheetReferencesAsync");
            return;
        }

        // Without devices there is nothing to scope references to, so no view is opened.
        var allDeviceIds = model.Devices.Select(it => it.Id).ToList();
        if (allDeviceIds.Count == 0)
        {
            return;
        }

        var scopeSelection = await ResolvePreferredOffSheetReferenceScopeAsync(allDeviceIds, ct);
        if (AppDeviceIdiom.IsNotPhone)
        {
            await EventBus.Post(new DisplaySideBarEvent(true, MainViewSideBarWidth.Wide));
        }

        // Awaiting the scope lookup and the side bar event may let the drawing change, so
        // navigation is skipped for a stale model.
        if (!IsDrawingModelCurrent(model))
        {
            return;
        }

        var viewModel = await Navigator.Navigate<OffSheetDrawingReferencesViewModel, OffSheetDrawingReferencesViewModel.Parameter>(
            new OffSheetDrawingReferencesViewModel.Parameter
            {
                CurrentDrawingId = model.Id,
                CurrentDrawingName = model.Name,
                AllDeviceIds = allDeviceIds,
                SelectedDeviceIds = scopeSelection.SelectedDeviceIds,
                ActiveScope = scopeSelection.ActiveScope,
                BackStack = GetOffSheetReferencesBackStack(),
            },
            ViewPresenterOptionsProvider.GetOptions(),
            ct);
    }

    /// <summary>
    /// Scope preference: first the device selection limited to this drawing's devices, then a
    /// device open in the side bar details, otherwise all devices. A selection without references
    /// falls back to all devices, not to the side bar device.
    /// </summary>
    private async Task<OffSheetReferenceScopeSelection> ResolvePreferredOffSheetReferenceScopeAsync(List<long> allDeviceIds, CancellationToken ct)
    {
        var allDeviceIdSet = allDeviceIds.ToHashSet();
        var selectedAssemblyIds = (objectSelectionManager.GetSelected(Utilities.SelectedObjectType.Device) ?? [])
            .Where(allDeviceIdSet.Contains)
            .ToList();
        if (selectedAssemblyIds.Count > 0)
        {
            return await HasOffSheetReferencesAsync(selectedAssemblyIds, ct)
                ? new OffSheetReferenceScopeSelection(selectedAssemblyIds, OffSheetReferenceScope.SelectedDevices)
                : OffSheetReferenceScopeSelection.AllDevices;
        }

        if (TryGetCurrentDeviceDetailsId(allDeviceIdSet, out var deviceDetailsId) &&
            await HasOffSheetReferencesAsync([deviceDetailsId], ct))
        {
            return new OffSheetReferenceScopeSelection([deviceDetailsId], OffSheetReferenceScope.SelectedDevices);
        }

        return OffSheetReferenceScopeSelection.AllDevices;
    }

    /// <summary>
    /// Searches right-frame view models that are not disposed, released or destroyed. Visible or
    /// just-hidden ones are searched first, then those with higher metadata ids. The first device
    /// details entry whose id belongs to this drawing wins.
    /// </summary>
    private bool TryGetCurrentDeviceDetailsId(HashSet<long> allDeviceIds, out long deviceId)
    {
        var sidebarFrames = Navigator.ViewPresenter
            .FindViewModelsByTag("RightFrame")
            .OfType<IViewModelWithBackStack>()
            .Where(IsEligibleOffSheetScopeViewModel)
            .OrderByDescending(IsActiveOffSheetScopeViewModel)
            .ThenByDescending(viewModel => viewModel.Metadata.Id);
        foreach (var sidebarFrame in sidebarFrames)
        {
            foreach (var viewModel in sidebarFrame.ToBackStack())
            {
                if (viewModel.Request.Parameter is DeviceDetailsContainerViewModel.Parameter parameter &&
                    allDeviceIds.Contains(parameter.EntityId))
                {
                    deviceId = parameter.EntityId;
                    return true;
                }
            }
        }

        // 0 is only a placeholder for the out parameter. Callers must rely on the return value.
        deviceId = 0;
        return false;
    }

    private static bool IsEligibleOffSheetScopeViewModel(IViewModel viewModel)
    {
        var metadata = viewModel?.Metadata;
        return metadata is { Disposed: false, MarkedForRelease: false, ViewState: not ViewState.Destroyed };
    }

    private static bool IsActiveOffSheetScopeViewModel(IViewModel viewModel)
    {
        return viewModel?.Metadata.ViewState is ViewState.Visible or ViewState.Disappearing or ViewState.JustDisappeared;
    }

    private async Task<bool> HasOffSheetReferencesAsync(List<long> deviceIds, CancellationToken ct)
    {
        // A missing model or an empty id list is reported as having no references without querying
        // data.
        if (drawingModel == null || deviceIds.Count == 0)
        {
            return false;
        }

        var references = await DataActionExecutor.Run(
            (dc, ct) => new GetOffSheetDrawingReferencesAction(
                    drawingModel.Id,
                    deviceIds,
                    OffSheetReferenceScope.SelectedDevices)
                .Execute(dc, ct),
            ct);

        return references.HasReferences;
    }

    private IImmutableStack<ViewModelBackStackEntry> GetOffSheetReferencesBackStack()
    {
        // Phones push onto this screen's own stack. Larger screens use the right-frame stack,
        // seeded with a new side bar list entry when that stack is empty.
        if (AppDeviceIdiom.IsPhone)
        {
            return ToBackStack();
        }

        var sidebarStack = Navigator.ViewPresenter.FindBackStackByTag("RightFrame");
        return sidebarStack.IsEmpty
            ? new ViewModelBackStackEntry(NewSidebarListViewModelRequest()).ToBackStack()
            : sidebarStack;
    }

    /// <summary>
    /// Open off-sheet reference views are told the new selection, filtered to this drawing's
    /// devices. A null selection is passed as an empty list.
    /// </summary>
    private void InvalidateOffSheetSelectedScope(HashSet<long> selectedDeviceIds)
    {
        if (drawingModel == null || Navigator?.ViewPresenter?.ViewModelStore == null)
        {
            return;
        }

        var allDeviceIds = drawingModel.Devices.Select(it => it.Id).ToHashSet();
        var selectedIds = (selectedDeviceIds ?? [])
            .Where(allDeviceIds.Contains)
            .ToList();
        foreach (var viewModel in Navigator.ViewPresenter.ViewModelStore.OfType<OffSheetDrawingReferencesViewModel>())
        {
            viewModel.InvalidateSelectedScope(drawingModel.Id, selectedIds);
        }
    }
}
