namespace LordaLin.Imms.ViewModels;

using System.Reactive.Threading.Tasks;

/// <summary>
/// View model for displaying an engineering drawing within the application.
/// </summary>
public partial class DrawingViewModel
{
    /// <summary>
    /// Determines whether the specified view destruction flags require the drawing-related state and resources to be cleared.
    /// </summary>
    /// <remarks>Drawing-related resources are not cleared if the view is being destroyed due to a
    /// configuration change.</remarks>
    /// <param name="flags">
    /// The view state flags indicating the reason for view destruction.
    /// Use this parameter to determine if cleanup should be deferred for configuration changes.
    /// </param>
    protected override void OnViewDestroyed(ViewStateFlags flags)
    {
        // Rotation and theme changes keep the sweep, scene and device selection, so the recreated
        // view can show the same state without reloading.
        if (!flags.HasFlag(ViewStateFlags.ChangingConfigurations))
        {
            // only clear things when UI is destroyed because of something other than rotation, dark mode change, etc.
            sweepPlanPublished = false;
            // Sweep state is reset before UpdateSweepAvailability so that availability is computed
            // from the cleared session.
            workPackageSweepSession.Reset();
            IsSweepActive = false;
            ShowSweepControls = false;
            UpdateSweepAvailability();
            ClearDrawingScene();
            // Once drawingModel is null, GetSelectedWorkPackageIds returns an empty list and
            // GetCantLoadMessageText returns null.
            drawingModel = null;
            objectSelectionManager.DeselectAll(SelectedObjectType.Device);
        }

        // The base cleanup runs in every case, including configuration changes.
        base.OnViewDestroyed(flags);
    }

    /// <summary>
    /// Retrieves a list of identifiers for the currently selected work packages.
    /// </summary>
    /// <returns>A list containing the IDs of the selected work packages. Returns an empty list if no work packages are selected.</returns>
    public List<long> GetSelectedWorkPackageIds()
    {
        return drawingModel?.SelectedWorkPackageIds ?? [];
    }

    /// <summary>
    /// Handles a tap gesture on the drawing, performing actions such as toggling device selection or displaying
    /// details.
    /// </summary>
    /// <param name="scenePoint">The point in the scene where the tap occurred.</param>
    /// <param name="sceneScale">The scale of the scene when the tap was made.</param>
    /// <param name="shouldShowDetails">
    /// Indicates whether to display details of the tapped object.
    /// If <c>true</c>, the details will be shown if selection mode is disabled or not available.
    /// </param>
    public void HandleTap(SKPoint scenePoint, float sceneScale, bool shouldShowDetails = false)
    {
        if (IsLassoModeEnabled)
        {
            return;
        }

        // If in pin placement mode, place the pin
        if (PinPlacementModeEnabled || PinReplacementModeEnabled)
        {
            PlacePin(scenePoint);
            return;
        }

        // This check runs after the lasso and pin branches, so a zero or NaN scale only throws
        // when hit-testing would actually use it. The negated comparison also rejects NaN.
        if (!(sceneScale > 0))
        {
            throw new ArgumentException("sceneScale");
        }

        if (GetTappedObject(scenePoint, sceneScale) is { } tappedObject)
        {
            // A tap toggles selection only when selection mode is both available and enabled, and
            // the caller did not ask for details. In every other case a tapped object opens its
            // details instead.
            if (SelectionModeAvailable && SelectionModeEnabled && !shouldShowDetails)
            {
                objectSelectionManager.ToggleSelection(SelectedObjectType.Device, tappedObject.EntityId);
            }
            else
            {
                // Fire-and-forget, so the tap handler returns at once. DisposeToken cancels the
                // lookup if the view model goes away.
                DisplayItemDetailsAsync(tappedObject.EntityType, tappedObject.EntityId, DisposeToken).RunAndForget(false);
            }
        }
    }

    /// <summary>
    /// Handles surface redraw callback to identify when surface has been redrawn after being
    /// loaded or refreshed due to surface size change or shown/hidden sidebar.
    /// </summary>
    public void OnSurfaceRedrawn()
    {
        IsSurfaceDirty = false;

        // Memory is logged only once, after the first redraw that has a drawing. Later redraws
        // only clear the dirty flag.
        if (hasLoggedMemoryAfterRender || Drawing == null)
        {
            return;
        }

        hasLoggedMemoryAfterRender = true;

        EventBus.Post(new LogMemoryEvent()).RunAndForget(false);
    }

    /// <inheritdoc />
    protected override Task GoBackCore(CancellationToken ct = default)
    {
        EventBus.PostAnalyticsEvent(GetType(), "DrawingBackButtonClick").RunAndForget(false);

        // signal search to be deactivated
        Navigator.ViewPresenter.ViewModelStore.OfType<MainViewModel>().FirstOrDefault()
            ?.DeactivateSearchCommand.InvokeCommand();

        // When the drawing was opened from work package details or a case listing, the system back
        // action only raises a request, and the view decides where to go. The base back navigation
        // is skipped.
        if (cameFromWorkPackageDetails && sourceWorkPackageId.HasValue)
        {
            ShowBackNavigationRequested = true;
            return Task.CompletedTask;
        }

        if (CanNavigateToCaseListing)
        {
            ShowBackNavigationRequested = true;
            return Task.CompletedTask;
        }

        if (!BackStack.IsEmpty)
        {
            // On Apple phones the drawing list entry on the back stack is left unchanged.
            if (!AppDeviceIdiom.IsApplePhone)
            {
                // Avoid entering an ObjectDisposedException when navigating back to container from drawing.
                // Until the graph dependencies are automated, we'll explicitly handle it here...
                ViewModelBackStackEntry entry = BackStack.Peek();
                if (entry.Request.ViewModelType == typeof(DrawingListViewModel) &&
                    entry.Request.Parameter is DrawingListViewModel.Parameter parameter)
                {
                    // The drawing list entry is given this screen's back stack, so returning to it
                    // restores the chain from before the drawing was opened.
                    parameter.BackStack = ToBackStack();
                }
            }

            // remove all buttons pertaining to drawing
            buttonStateManager.Hide(ButtonIdentifier.WorkActivity, ButtonIdentifier.CaseFilter);
            EventBus.Post(new NavigationPointChangeEvent(NavigationPoint.DrawingSelector)).RunAndForget(false);
        }

        return base.GoBackCore(ct);
    }

    /// <summary>
    /// Navigates back to the work package details screen when this drawing was opened from a work package.
    /// </summary>
    public async Task NavigateToWorkPackageDetailsAsync(CancellationToken ct = default)
    {
        if (!sourceWorkPackageId.HasValue)
        {
            return;
        }

        buttonStateManager.Hide(ButtonIdentifier.WorkActivity, ButtonIdentifier.CaseFilter);
        EventBus.Post(new NavigationPointChangeEvent(NavigationPoint.DrawingSelector)).RunAndForget(false);

        await EventBus.Post(new DisplaySideBarEvent(true));

        long? sidebarId = await DataActionExecutor.Run((dc, ct2) => dc.Set<SR>()
                .Where(sr => sr.Id == sourceWorkPackageId.Value)
                .Select(sr => sr.SyncId)
                .FirstOrDefaultAsync(ct2), ct);

        // Pass ShouldOpenSidebar=true to trigger ResolveRightSideScreen which recreates the right frame,
        // along with SidebarId so BackStack restoration can resolve the work package sidebar target.
        WorkPackageListViewModel.Parameter? parameter;
        if (sourceWorkPackageListParameter != null)
        {
            try
            {
                // The clone copies the filter dictionaries into new sets, so changing SidebarId
                // and ShouldOpenSidebar here leaves the stored source parameter untouched.
                parameter = CloneWorkPackageListParameter(sourceWorkPackageListParameter);
                parameter.SidebarId = sidebarId;
                parameter.ShouldOpenSidebar = true;
            }
            catch (Exception ex)
            {
                // A failed clone still leads back to the work package list. The minimal parameter
                // loses filters, sorting and scroll position, but keeps the container and the
                // sidebar target.
                Logger.LogWarning(ex, "Failed to clone WorkPackageListParameter, using minimal parameter");
                // Fallback to minimal parameter
                parameter = new WorkPackageListViewModel.Parameter
                {
                    DeviceContainer = ScreenParameter.DeviceContainer,
                    SidebarId = sidebarId,
                    ShouldOpenSidebar = true
                };
            }
        }
        else
        {
            parameter = new WorkPackageListViewModel.Parameter
            {
                DeviceContainer = ScreenParameter.DeviceContainer,
                SidebarId = sidebarId,
                ShouldOpenSidebar = true
            };
        }

        // The result is discarded. The drawing screen takes no further action after handing off to
        // the work package list.
        _ = await Navigator.Navigate<WorkPackageListViewModel, WorkPackageListViewModel.Parameter>(parameter, null, ct);
    }

    /// <summary>
    /// Navigates back to the source case listing screen and preserves the current drawing/pin state.
    /// </summary>
    public async Task NavigateToCaseListingAsync(CancellationToken ct = default)
    {
        if (!CanNavigateToCaseListing)
        {
            return;
        }

        BaseCaseListParameter? navigationParameter = DeserializeSourceCaseListParameter();
        if (navigationParameter is null)
        {
            return;
        }

        buttonStateManager.Hide(ButtonIdentifier.WorkActivity, ButtonIdentifier.CaseFilter);

        // Cloning means the JSON-derived object is never shared with the target screen, so the
        // sidebar flags set below only apply to this navigation.
        navigationParameter = navigationParameter.Clone();
        navigationParameter.ShouldOpenSidebar = true;
        // The sidebar id sent onward is the case's sync id rather than its local id. When no
        // source case is known it is null and no case sidebar is targeted.
        navigationParameter.SidebarId = sourceCaseId.HasValue
            ? await DataActionExecutor.Run((dc, ct2) => GetSelectedCaseSyncId(dc, sourceCaseId!.Value, ct2), ct)
            : null;

        NavigationViewModel? navigationViewModel = Navigator.ViewPresenter.ViewModelStore
            .OfType<NavigationViewModel>()
            .FirstOrDefault();

        if (navigationViewModel is null)
        {
            Logger.LogWarning("Unable to navigate to source case listing because {ViewModelName} is unavailable.", nameof(NavigationViewModel));
            return;
        }

        await navigationViewModel.DisplayScreenCommand.Execute(navigationParameter).ToTask(ct);
    }

    /// <summary>
    /// Navigates back to the drawings within the selected set from the drawing's selection branch.
    /// </summary>
    public async Task NavigateToDrawingSetsAsync(CancellationToken ct = default)
    {
        // The source context is written back into the screen parameter so a later restore of this
        // drawing from the back stack still knows where it came from.
        if (ScreenParameter is not null)
        {
            ScreenParameter.CameFromWorkPackageDetails = cameFromWorkPackageDetails;
            ScreenParameter.SourceWorkPackageId = sourceWorkPackageId;
            ScreenParameter.SourceWorkPackageListParameter = sourceWorkPackageListParameter;
            ScreenParameter.SourceCaseId = sourceCaseId;
            ScreenParameter.SourceCaseListParameterJson = sourceCaseListParameterJson;
        }

        // Don't set SelectedDrawing - we don't know the drawing's actual set (drawingModel.Name is just the filename)
        // Setting it would cause the query for SelectedLocation to filter by wrong set and return null

        // remove buttons pertaining to drawing
        buttonStateManager.Hide(ButtonIdentifier.WorkActivity, ButtonIdentifier.CaseFilter);

        EventBus.Post(new NavigationPointChangeEvent(NavigationPoint.DrawingSelector)).RunAndForget(false);

        // A phone with an empty back stack has no list screen to pop back to, so a new drawing
        // list screen is pushed from the stored source parameter.
        if (ShouldNavigateDirectlyToDrawingSets())
        {
            await NavigateDirectlyToDrawingSetsAsync(ct);
            return;
        }

        // If in BackStack, update the back stack parameter... references the same object but it's easier this way
        if (!BackStack.IsEmpty)
        {
            ViewModelBackStackEntry entry = BackStack.Peek();
            if (entry.Request.ViewModelType == typeof(DrawingListViewModel) &&
                entry.Request.Parameter is DrawingListViewModel.Parameter drawingListParameter)
            {
                drawingListParameter.BackStack = ToBackStack();
                // SelectedLocation is cleared because it may belong to a different drawing set and
                // would filter the list down to nothing.
                drawingListParameter.SelectedLocation = null;  // Clear the stored location to prevent incorrect filtering
            }
        }

        await base.GoBackCore(ct);
    }

    private bool ShouldNavigateDirectlyToDrawingSets()
    {
        return AppDeviceIdiom.IsPhone
            && BackStack.IsEmpty
            && ScreenParameter?.SourceDrawingListParameter != null;
    }

    private bool ShouldPreserveDirectPhoneCaseSourceNavigationContext()
    {
        return AppDeviceIdiom.IsPhone
            && BackStack.IsEmpty
            && ScreenParameter?.SourceDrawingListParameter != null
            && sourceCaseId.HasValue
            && !string.IsNullOrWhiteSpace(sourceCaseListParameterJson);
    }

    private bool ShouldSkipInitialPhoneCaseDetailsDisplay()
    {
        return AppDeviceIdiom.IsPhone
            && drawingNavigationOptions is
            {
                ObjectType: DrawingObjectType.Case,
                Id: not null
            }
            && sourceCaseId.HasValue;
    }

    /// <summary>
    /// The pin zoom is skipped only for a case target with an id on a phone, when the source case
    /// is known. Device pins and tablet layouts still zoom.
    /// </summary>
    private bool ShouldSkipInitialPhoneCasePinZoom()
    {
        return AppDeviceIdiom.IsPhone
            && drawingNavigationOptions is not null
            && drawingNavigationOptions.ZoomToPin
            && drawingNavigationOptions is
            {
                ObjectType: DrawingObjectType.Case,
                Id: not null
            }
            && sourceCaseId.HasValue;
    }

    private async Task NavigateDirectlyToDrawingSetsAsync(CancellationToken ct)
    {
        if (ScreenParameter == null)
        {
            return;
        }

        DrawingListViewModel.Parameter drawingListParameter = ScreenParameter.SourceDrawingListParameter?.Clone()
            ?? new DrawingListViewModel.Parameter
            {
                SelectedDrawingSet = ScreenParameter.SelectedDrawingSet,
                SelectedLocation = ScreenParameter.SelectedLocation
            };

        // The container is copied without its drawing, so the list screen does not open a specific
        // drawing again.
        drawingListParameter.DeviceContainer = ScreenParameter.DeviceContainer.CloneWithoutDrawing();
        drawingListParameter.BackStack = ToBackStack();
        // The location is cleared here too, even when it came from the source parameter, for the
        // same filtering reason.
        drawingListParameter.SelectedLocation = null;

        _ = await Navigator.Navigate<DrawingListViewModel, DrawingListViewModel.Parameter>(drawingListParameter,
            null, ct);
    }

    /// <summary>
    /// Clears the view size update requirement after the surface size has been set.
    /// This will ensure the drawing will not be rendered on a 0x0 sized canvas.
    /// </summary>
    public void OnViewSizeUpdated()
    {
        RequireViewSizeUpdate = false;
    }

    /// <summary>
    /// Zooms the drawing view so the specified device fills the available space, a bit.
    /// </summary>
    public void ZoomToDevice(long deviceId)
    {
        AssemblyObject? device = FindAssembly(deviceId);

        if (device == null)
        {
            return;
        }

        ObjectToZoom = device;
    }

    /// <summary>
    /// Starts a lasso selection.
    /// </summary>
    public void StartSelectionLassoPath()
    {
        // bail if lasso selection is not active
        if (!IsLassoModeEnabled)
        {
            return;
        }

        // ensure previous lasso is removed from render queue first; don't need to render change event notification
        _ = RemoveLassoObjectFromRenderQueue();

        // create a new one and add it to the scene
        CreateAndAddLassoObjectToRenderQueue();
    }

    /// <summary>
    /// Updates the lasso selection.
    /// </summary>
    public void UpdateSelectionLassoPath(SKPoint newPoint)
    {
        // An empty point is rejected even when lasso mode is off, so callers must never send one.
        if (newPoint.IsEmpty)
        {
            throw new InvalidOperationException(nameof(newPoint));
        }

        // bail if lasso selection is not active
        if (!IsLassoModeEnabled)
        {
            return;
        }

        // update the not-null lasso object
        lassoObject?.UpdatePathPoints(newPoint);
    }

    /// <summary>
    /// Completes the lasso selection.
    /// </summary>
    public void ApplySelectionLasso()
    {
        // bail if lasso selection is not active
        if (!IsLassoModeEnabled)
        {
            // Leftover lasso geometry is removed when the mode was switched off mid-gesture. The
            // surface is redrawn only if something was actually removed.
            if (RemoveLassoObjectFromRenderQueue())
            {
                OnSurfaceChanged();
            }
            return;
        }

        // handle case where lasso was never added; e.g. legend was not visible when started
        if (lassoObject == null)
        {
            return;
        }

        // finalize selected objects
        long[] selectedObjectIds = sceneObjects.Items.OfType<AssemblyObject>()
            .Where(it => it.CanRender && lassoObject.Contains(it.GetBounds()))
            .Select(it => it.EntityId)
            .ToArray();

        // remove lasso from scene
        _ = RemoveLassoObjectFromRenderQueue();

        // The selection goes through the manager, which may add to any existing selection. Lasso
        // mode then switches off after a single use.
        objectSelectionManager.Select(SelectedObjectType.Device, selectedObjectIds);

        IsLassoModeEnabled = false;

        OnSurfaceChanged();
    }

    /// <summary>
    /// Sets whether the given drawing can be color-inverted.
    /// </summary>
    /// <param name="canInvert">true when the drawing has no color information; false when the drawing has at least some color information.</param>
    public void SetCanInvertColors(bool canInvert)
    {
        CanInvertColors = canInvert;
        // Inversion is on by default when the drawing has no color information, unless the screen
        // parameter explicitly turns it off. A colored drawing is never inverted.
        ShouldInvertColors = canInvert && (ScreenParameter.ShouldInvertColors ?? true);
    }

    /// <summary>
    /// Builds a message describing the available system memory and the memory needed to render the drawing.
    /// </summary>
    public string? GetCantLoadMessageText()
    {
        if (drawingModel?.SplnxDocument == null)
        {
            return null;  // concurrency; user clicked away before doc loaded
        }

        var availableMemory = DrawingImageSizeAnalyzer.GetAvailableMemory();
        string availableMemoryText = ConversionUtils.BytesToString(availableMemory);

        var drawingHeight = drawingModel.SplnxDocument.Metadata.Height;
        var drawingWidth = drawingModel.SplnxDocument.Metadata.Width;
        // Estimated in-memory size of the decoded drawing at 4 bytes per pixel, e.g. 10000 x 8000
        // px gives 320,000,000 bytes. The factor assumes a 32-bit pixel format.
        var drawingSizeBytes = drawingHeight * drawingWidth * 4;
        string drawingSizeText = ConversionUtils.BytesToString(drawingSizeBytes);

        return string.Format(AppResources.OpeningDrawingMayResultInPerformanceIssues, drawingModel.Name, availableMemoryText, drawingSizeText);
    }

    /// <summary>
    /// Updates available drawing export settings.
    /// </summary>
    public void UpdateExportSettings()
    {
        // The LOTO export option is offered only when the drawing has a report title and at least
        // one assembly has a locked object.
        bool hasLotoDevices = !string.IsNullOrWhiteSpace(SelectedDrawingReportTitle)
            && sceneObjectIndex.Assemblies.Exists(it => it.LockedObject != null);

        HasUserSession.UserSession.Store.Set("ExportPdfShowLotoOption", hasLotoDevices);
    }

    /// <summary>
    /// Updates the drawing for export snapshot
    /// </summary>
    public void UpdateDrawingForSnapshot(bool reset = false)
    {
        if (string.IsNullOrWhiteSpace(SelectedDrawingReportTitle))
        {
            return;
        }

        bool shouldGenerateLoto = HasUserSession.UserSession.Store.Get("ExportPdfShowLotoOption", false)
            && HasUserSession.UserSession.Store.Get("ExportPdfGenerateLoto", false);

        // resetting the filter restores those devices removed for LOTO; the lock-out overlays
        // (one layer here) stay in the snapshot only when LOTO is generated.
        FilterRenderLayer(reset ? filter
            : shouldGenerateLoto ? filter
            : filter & ~RenderLayer.LockOut);
    }

    private async Task ShowMessageAsync(DrawingModel expectedDrawingModel, CancellationToken ct = default)
    {
        DrawingViewOptionsViewModel? optionsViewModel = await Navigator.Navigate<DrawingViewOptionsViewModel, DrawingViewOptionsViewModel.Parameter>(new()
        {
            MessageText = GetCantLoadMessageText()
        }, ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow), ct);

        if (optionsViewModel is null)
        {
            return;
        }

        DrawingViewOptions result = await optionsViewModel.Result;

        // The dialog can stay open while a different drawing loads or this one is cleared, so the
        // choice is applied only if the model it was asked for is still the current one.
        if (!IsDrawingModelCurrent(expectedDrawingModel))
        {
            return;
        }

        switch (result)
        {
            case DrawingViewOptions.OnWeb:
                ShowCantLoadMessage = true;
                ViewOnWebCommand.InvokeCommand();

                break;
            case DrawingViewOptions.InApp:
                ShowCantLoadMessage = false;
                ViewInAppCommand.InvokeCommand();

                break;
            case DrawingViewOptions.ItemsOnly:
                ShowCantLoadMessage = true;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(result), result, null);
        }
    }

    /// <summary>
    /// Loads the drawing into a double-buffered texture image structure
    /// only if the size is within the range of GPU resource cache.
    /// </summary>
    /// <param name="grContext">The GPU resource context</param>
    /// <param name="maxTextureSize">The GPU resource cache size</param>
    public void LoadDrawingAsTexture(GRContext? grContext, int maxTextureSize)
    {
        var drawing = Drawing;
        // Drawings already on the GPU, or larger than the maximum texture size in either
        // dimension, stay as they are. A texture that large could not be created.
        if (drawing == null || drawing.IsTextureBacked || Drawing.Width > maxTextureSize || Drawing.Height > maxTextureSize)
        {
            return;  // original drawing gets thrown away by RenderDrawingAsBitmap or RenderDrawingAsTexture
        }

        Logger.LogInformation("Loading drawing {Width:N0} x {Height:N0} as a texture ...", drawing.Width, Drawing.Height);

        // The raster image is disposed only after ToTextureImage has produced the texture from it.
        // Disposing it earlier would leave nothing to upload.
        using var originalDrawing = drawing;
        Drawing = originalDrawing.ToTextureImage(grContext);
    }

    private static WorkPackageListViewModel.Parameter CloneWorkPackageListParameter(WorkPackageListViewModel.Parameter source)
    {
        ArgumentNullException.ThrowIfNull(source);

        return new WorkPackageListViewModel.Parameter
        {
            DeviceContainer = source.DeviceContainer,
            SidebarId = source.SidebarId,
            ShouldOpenSidebar = source.ShouldOpenSidebar,
            LastVisit = source.LastVisit,
            Filters = source.Filters.ToDictionary(kvp => kvp.Key, kvp => (ISet<long>)new HashSet<long>(kvp.Value)),
            LocalFilters = source.LocalFilters.ToDictionary(kvp => kvp.Key, kvp => (ISet<long>)new HashSet<long>(kvp.Value)),
            Sorting = source.Sorting,
            CalendarFilters = source.CalendarFilters,
            CalendarObject = source.CalendarObject,
            ScrollPosition = source.ScrollPosition,
            Name = source.Name,
            NavigatedFromHomeScreen = source.NavigatedFromHomeScreen,
            IsTransientScreenParameter = source.IsTransientScreenParameter,
            AssignedUserId = source.AssignedUserId,
            WorkPackagePriorityAndTiming = source.WorkPackagePriorityAndTiming
        };
    }

    private BaseCaseListParameter? DeserializeSourceCaseListParameter()
    {
        if (string.IsNullOrWhiteSpace(sourceCaseListParameterJson))
        {
            return null;
        }

        return ScreenParameterJsonSerializer.Deserialize(sourceCaseListParameterJson) as BaseCaseListParameter;
    }

    private void InitiateZoomToDeviceIfNeeded()
    {
        DrawingNavigationOptions drawingNavigationOptions = this.drawingNavigationOptions;
        if (drawingNavigationOptions is { ObjectType: DrawingObjectType.Device, Id: not null })
        {
            drawingModel.ZoomToDevice(drawingNavigationOptions.Id.Value);
        }
    }

    private void InitiateZoomToPinIfNeeded()
    {
        DrawingNavigationOptions drawingNavigationOptions = this.drawingNavigationOptions;
        if (drawingNavigationOptions is not { ZoomToPin: true, ObjectType: not null, Id: not null })
        {
            return;
        }

        if (ShouldSkipInitialPhoneCasePinZoom())
        {
            return;
        }

        drawingModel.ZoomToPin(drawingNavigationOptions.ObjectType.Value, drawingNavigationOptions.Id.Value);
    }

    private async Task ResolveRightSideScreen(DbContext dc, CancellationToken ct = default)
    {
        // A missing parameter or any other object type gives 0, which means no entity is selected
        // for the side panel.
        SelectedEntityId = ScreenParameter?.DrawingObjectType switch
        {
            DrawingObjectType.Device => await GetSelectedEntityId<Data.Entities.Device>(dc, ScreenParameter.SidebarId, ct),
            DrawingObjectType.Case => await GetSelectedEntityId<SR>(dc, ScreenParameter.SidebarId, ct),
            _ => 0L
        };

        await DoResolveRightSideScreen(ct);
    }

    /// <summary>
    /// Reopens the side panel for the selected device or case when the parameter asks for it.
    /// </summary>
    private async Task DoResolveRightSideScreen(CancellationToken ct = default)
    {
        if (ScreenParameter is not { ShouldOpenSidebar: true } || SelectedEntityId <= 0)
        {
            return;
        }

        await DisplayItemDetailsAsync(ScreenParameter.DrawingObjectType, SelectedEntityId, ct);
    }

    private void ConsumeShowDeviceDetailsIntent()
    {
        DrawingNavigationOptions drawingNavigationOptions = this.drawingNavigationOptions;
        // A new options instance replaces the shared one instead of changing it in place, and the
        // parameter is pointed at it, so the view model and the parameter stay in sync.
        this.drawingNavigationOptions = new DrawingNavigationOptions
        {
            ZoomToPin = drawingNavigationOptions.ZoomToPin,
            ObjectType = drawingNavigationOptions.ObjectType,
            Id = drawingNavigationOptions.Id,
            WorkPackageId = drawingNavigationOptions.WorkPackageId,
            WorkPackageName = drawingNavigationOptions.WorkPackageName,
            IsP6ActivityId = drawingNavigationOptions.IsP6ActivityId,
            StartSweep = drawingNavigationOptions.StartSweep,
            CameFromWorkPackageDetails = drawingNavigationOptions.CameFromWorkPackageDetails,
            SelectedDeviceSyncIds = drawingNavigationOptions.SelectedDeviceSyncIds,
            DrawingInSetSyncIds = drawingNavigationOptions.DrawingInSetSyncIds,
            SourceWorkPackageListParameter = drawingNavigationOptions.SourceWorkPackageListParameter,
            SourceCaseId = drawingNavigationOptions.SourceCaseId,
            SourceCaseListParameterJson = drawingNavigationOptions.SourceCaseListParameterJson
        };

        ScreenParameter.DrawingNavigationOptions = this.drawingNavigationOptions;
    }

    internal bool TryRestoreRecoverableDeviceDetailsSidebar(IImmutableStack<ViewModelBackStackEntry> newBackStack)
    {
        // A recoverable device details sidebar is restored only on non-phone layouts, when the
        // session still holds the ShowGoToDetails key and a right frame entry is found.
        if (HasUserSession?.UserSession?.Store is null ||
            Navigator?.ViewPresenter is null ||
            ScreenParameter?.DeviceContainer is null ||
            !HasUserSession.UserSession.Store.ContainsKey("ShowGoToDetails") ||
            AppDeviceIdiom.IsPhone)
        {
            return false;
        }

        if (!Navigator.ViewPresenter.FindRecoverableBackStackParameterByTag("RightFrame", out DeviceDetailsContainerViewModel.Parameter? rightFrameParameter))
        {
            return false;
        }

        // The restored details are re-parented to this screen's container, so they belong to the
        // current drawing rather than the one that was saved.
        rightFrameParameter!.ParentDeviceContainer = ScreenParameter.DeviceContainer;
        DisplayDeviceDetailsView(Navigator, rightFrameParameter, newBackStack);
        return true;
    }
}
