/*
 * Shows a drawing on a SkiaSharp canvas and turns mouse, wheel and Telerik touch input into pan,
 * zoom, tap, long-tap and lasso gestures for the view model. OnActivated subscribes to view-model
 * properties, binds the toolbar commands and registers the canvas input handlers;
 * UnsubscribeFromAllEvents removes those input handlers again on deactivation or when the drawing
 * is locked. The scene, renderer and gesture responder are built lazily by OnPaintSurface through
 * InitializeScene. ClearScene drops the scene whenever the drawing or the canvas size changes, so
 * the next paint rebuilds it at the new size. RedrawSurface invalidates the canvas and writes the
 * scene's center and scale back to the view model, and SetInitialPositionAndScale reads them back
 * to restore the view after a rebuild. GetSnapshot renders the drawing to a PNG file on the UI
 * thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using DynamicData;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.Utilities.SkiaScene;
using Microsoft.Maui.ApplicationModel;
using LordaLin.Imms.Models;
using LordaLin.Imms.Renderers;
using LordaLin.Imms.Renderers.Extensions;
using LordaLin.Imms.Renderers.RenderObjects;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Input.Touch;
using TapEventArgs = Telerik.Windows.Input.Touch.TapEventArgs;


namespace LordaLin.Imms.Wpf.View;


[ContentPresentation(ContentId = "NavigationView.NavCenterView", Tag = "CenterFrame")]
public partial class DrawingViewerView : ISnapshotHandler
{
    /// <summary>
    /// Null means the scene must be rebuilt; OnPaintSurface builds it on the next paint, and
    /// GetSnapshot builds a temporary one.
    /// </summary>
    private ISplnxScene? scene;
    private SplnxRenderer? sceneRenderer;
    private ISceneGestureResponder? sceneGestureResponder;
    /// <summary>
    /// Last mouse position in canvas pixels, used for pan deltas and tap location; SKPoint.Empty
    /// means no position is recorded yet.
    /// </summary>
    private SKPoint lastMousePosition;
    /// <summary>
    /// Squared finger distance seen at the last pinch event; zero until a pinch has started, which
    /// makes OnPinch skip zooming.
    /// </summary>
    private float lastScaleFactor;
    private int mouseDownTimestamp;
    /// <summary>
    /// Set by a left-button drag that panned, so OnMouseUp finishes the pan with inertia instead of
    /// reporting a tap.
    /// </summary>
    private bool mouseMoving;
    /// <summary>
    /// Timestamp in milliseconds of the mouse press or the latest pan move; OnMouseUp measures hold
    /// time and inertia duration from it.
    /// </summary>
    private int lastMouseMoveTimestamp;
    /// <summary>
    /// Lets UpdateActionState mark the selected render filter only once per view instance.
    /// </summary>
    private bool optionsMenuInitialized;
    /// <summary>
    /// True from StartLassoDrawing until CompleteLassoDrawing; while it is set, pan, pinch and
    /// wheel zoom are swallowed.
    /// </summary>
    private bool isDrawingLasso;
    /// <summary>
    /// Multiplier on the zoom-in limit in CalibrateZoom, letting the user zoom four times past the
    /// larger of the fit scale and its inverse.
    /// </summary>
    private const float MaxScaleBoundExpander = 4;
    /// <summary>
    /// The View drop-down's entries for the drawing's reports, rebuilt when the reports or the
    /// chosen report change.
    /// </summary>
    private readonly System.Collections.Generic.List<System.Windows.Controls.ListBoxItem> drawingReportItems = [];
    
    public DrawingViewerView()
    {
        InitializeComponent();
        // Sets the Telerik touch manager's pinch start distance to 10 before any handlers are
        // registered.
        TouchManager.PinchStartDistance = 10;
    }
    
    protected override void OnActivated(System.Reactive.Disposables.CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        // Without a view model nothing below is wired, including the canvas input handlers.
        if (ViewModel is null) return;
        
        // Any change to the scene objects pushes the full current list to the renderer. While no
        // renderer exists the change is not lost, because SetScene reads the same list when it
        // builds one.
        ViewModel.SceneObjects
            .Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(it =>
            {
                sceneRenderer?.UpdateRenderObjects(ViewModel.SceneObjects.Items.ToArray());
                RedrawSurface();
            }).DisposeWith(disposables);
        
        // A new drawing drops the scene so it is rebuilt for the new image on the next paint.
        ViewModel
            .WhenAnyValue(vm => vm.Drawing)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(OnDrawingUpdated)
            .DisposeWith(disposables);
        
        ViewModel.WhenAnyValue(vm => vm.ShowCantLoadMessage)
            .Where(it => it)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateImageUi())
            .DisposeWith(disposables);
        
        // These flags act only when they turn true; the false values are ignored.
        ViewModel.WhenAnyValue(vm => vm.IsSurfaceDirty)
            .Where(it => it)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(it => RedrawSurface())
            .DisposeWith(disposables);
        
        ViewModel.WhenAnyValue(vm => vm.RequireViewSizeUpdate)
            .Where(it => it)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(it => HandleViewSizeUpdateRequest())
            .DisposeWith(disposables);
        
        ViewModel.WhenAnyValue(vm => vm.HasNoDrawing)
            .Where(it => it)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(it => ShowNoDrawingText())
            .DisposeWith(disposables);
        
        // A locked drawing removes the canvas input handlers. Nothing here adds them back until
        // the view is activated again.
        ViewModel.WhenAnyValue(vm => vm.DrawingLocked)
            .Where(it => it)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UnsubscribeFromAllEvents())
            .DisposeWith(disposables);

        // A zoom request is ignored while no scene exists, but SetupScene replays the pending
        // ObjectToZoom once the scene is built.
        ViewModel
            ?.WhenAnyValue(vm => vm.ObjectToZoom)
            .Where(it => it is not null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(HandleViewZoomUpdateRequest)
            .DisposeWith(disposables);

        ViewModel
            ?.WhenAnyValue(vm => vm.SelectedRenderFilter)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(filter =>
            {
                UpdateActionState(ViewModel.SelectedRenderFilter);
            })
            .DisposeWith(disposables);
            
        ViewModel
            ?.WhenAnyValue(vm => vm.HasQuickFilters)
            .Where(it => it)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => QuickFilterContainer?.Refresh(ViewModel.QuickFilters))
            .DisposeWith(disposables);

        ViewModel
            ?.WhenAnyValue(vm => vm.ShowBackNavigationRequested)
            .Where(it => it)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => ShowBackNavigationDialog())
            .DisposeWith(disposables);

        // StartWith feeds the current theme at once, so the renderer's colour inversion matches
        // the theme without waiting for a change.
        Observable
            .FromEvent<AppTheme>(
                handler => WpfThemeManager.ThemeChanged += handler,
                handler => WpfThemeManager.ThemeChanged -= handler)
            .StartWith(WpfThemeManager.CurrentTheme)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(ApplyDrawingTheme)
            .DisposeWith(disposables);

        // Touch gestures on the canvas; UnsubscribeFromAllEvents removes the same set.
        TouchManager.AddTapEventHandler(CanvasView, OnTap);
        TouchManager.AddTapHoldAndReleaseEventHandler(CanvasView, OnLongTap);
        TouchManager.AddPinchEventHandler(CanvasView, OnPinch);
        TouchManager.AddPinchStartedEventHandler(CanvasView, OnPinchStarted);
        TouchManager.AddSwipeEventHandler(CanvasView, OnSwipe);
        TouchManager.AddSwipeInertiaStartedEventHandler(CanvasView, OnSwipeInertiaStarted);
        TouchManager.AddSwipeInertiaEventHandler(CanvasView, OnSwipeInertia);
        TouchManager.AddTouchDownEventHandler(CanvasView, OnTouchDown);
        TouchManager.AddTouchMoveEventHandler(CanvasView, OnTouchMove);
        TouchManager.AddTouchUpEventHandler(CanvasView, OnTouchUp);
        // Keeps touch input from also arriving through the mouse handlers below, so one gesture is
        // not handled twice.
        TouchManager.SetShouldSuspendMousePromotion(CanvasView, true);
        
        // Mouse input drives the same gesture responder as touch, passing true for its mouse flag
        // where touch passes false.
        CanvasView.PreviewMouseWheel += OnPreviewMouseWheel;
        CanvasView.PreviewMouseMove += OnPreviewMouseMove;
        CanvasView.MouseDown += OnMouseDown;
        CanvasView.MouseUp += OnMouseUp;
        CanvasView.SizeChanged += OnCanvasSizeChanged;
        
        QuickFilterContainer.ClickCommand = ViewModel?.QuickFilterSelectedCommand;
        QuickFilterContainer.FilterButtonClicked += OnQuickFilterButtonClicked;

        // Steps a work package sweep on to its next target; disabled while no sweep target is left.
        this.BindCommand(ViewModel, vm => vm.NextSweepCommand, v => v.SweepButton)
            .DisposeWith(disposables);

        // Lasso mode on and off; the canvas handlers above draw the lasso while it is on.
        this.BindCommand(ViewModel, vm => vm.ToggleLassoSelectionModeCommand, v => v.LassoButton)
            .DisposeWith(disposables);

        // The drawing's work packages, offered while the drawing has any.
        this.BindCommand(ViewModel, vm => vm.ShowWorkPackagesCommand, v => v.WorkPackagesButton)
            .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.IsWorkPackagesVisible, v => v.WorkPackagesButton.Visibility,
                visible => visible ? Visibility.Visible : Visibility.Collapsed)
            .DisposeWith(disposables);

        // A click on the arrow (its MouseUp) opens the off-sheet references, shown while the
        // drawing has any.
        this.BindCommand(ViewModel, vm => vm.ShowOffSheetReferencesCommand, v => v.OffSheetReferencesOutboundArrow)
            .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.IsOffSheetReferencesVisible, v => v.OffSheetReferencesOutboundArrow.Visibility,
                visible => visible ? Visibility.Visible : Visibility.Collapsed)
            .DisposeWith(disposables);
        
        // Focuses the popup content as it opens so the Enter key handler below receives key input.
        QuickFilterPopup
            .Events()
            .Opened
            .Subscribe(it => QuickFilterContent.Focus())
            .DisposeWith(disposables);

        QuickFilterPopup
            .Events()
            .KeyUp
            .Where(it => it.Key == System.Windows.Input.Key.Enter)
            .Subscribe(it => QuickFilterPopup.IsOpen = false)
            .DisposeWith(disposables);
        
        // The popup closes itself once its content is cleared.
        this.WhenAnyValue(v => v.QuickFilterContent.Content)
            .Where(it => it is null)
            .Subscribe(it => QuickFilterPopup.IsOpen = false)
            .DisposeWith(disposables);

        // Steps to the previous / next drawing of the set, shown with the set position ("2 / 5").
        this.BindCommand(ViewModel, vm => vm.ShowPreviousCommand, v => v.ShowPreviousButton)
            .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.IsPreviousAvailable, v => v.ShowPreviousButton.Visibility,
                visible => visible ? Visibility.Visible : Visibility.Collapsed)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowNextCommand, v => v.ShowNextButton)
            .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.IsNextAvailable, v => v.ShowNextButton.Visibility,
                visible => visible ? Visibility.Visible : Visibility.Collapsed)
            .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.SequenceName, v => v.SequenceNameTextBlock.Text)
            .DisposeWith(disposables);

        // Pin placement: while on, a tap on the drawing places a pin and starts a case there.
        this.BindCommand(ViewModel, vm => vm.TogglePinPlacementModeCommand, v => v.PinPlacementButton)
            .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.PinPlacementModeEnabled, v => v.PinPlacementButton.IsChecked, enabled => (bool?)enabled)
            .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.PinPlacementAvailable, v => v.PinPlacementButton.Visibility,
                visible => visible ? Visibility.Visible : Visibility.Collapsed)
            .DisposeWith(disposables);

        // Isolation shows only the selected devices; offered while something is selected.
        this.BindCommand(ViewModel, vm => vm.ToggleIsolationModeCommand, v => v.IsolationModeButton)
            .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.IsolationModeEnabled, v => v.IsolationModeButton.IsChecked, enabled => (bool?)enabled)
            .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.IsolationModeVisible, v => v.IsolationModeButton.Visibility,
                visible => visible ? Visibility.Visible : Visibility.Collapsed)
            .DisposeWith(disposables);

        // Clears the selection, isolation and work package highlight (and ends a sweep).
        this.BindCommand(ViewModel, vm => vm.ClearSelectionCommand, v => v.ClearSelectionButton)
            .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.ClearSelectionVisible, v => v.ClearSelectionButton.Visibility,
                visible => visible ? Visibility.Visible : Visibility.Collapsed)
            .DisposeWith(disposables);

        // Leaves a work package sweep before its targets are exhausted.
        this.BindCommand(ViewModel, vm => vm.ToggleSweepCommand, v => v.EndSweepButton)
            .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.ShowSweepControls, v => v.EndSweepButton.Visibility,
                visible => visible ? Visibility.Visible : Visibility.Collapsed)
            .DisposeWith(disposables);

        // Saves the drawing as a favourite screen, or removes it.
        this.BindCommand(ViewModel, vm => vm.ToggleAddToFavoritesCommand, v => v.AddToFavoritesButton)
            .DisposeWith(disposables);
        ViewModel.WhenAnyValue(vm => vm.IsFavorite)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isFavorite =>
            {
                // Swaps the glyph and the tooltip text depending on whether the drawing is already
                // a favourite.
                AddToFavoritesGlyph.Glyph = isFavorite ? "\uE735" : "\uE734";
                AddToFavoritesButton.ToolTip = isFavorite ? AppResources.RemoveFromFavorites : AppResources.AddToFavorites;
            })
            .DisposeWith(disposables);

        // The drawing's reports in the View drop-down, offered while the drawing has any.
        ViewModel.WhenAnyValue(vm => vm.IsDrawingReportColoringVisible, vm => vm.SelectedDrawingReportTitle, vm => vm.Drawing)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateDrawingReportItems())
            .DisposeWith(disposables);

        // Set once per activation from a feature switch rather than bound, so a change to the
        // switch shows only after reactivation.
        LassoButton.Visibility = BranchBehaviors.AreBulkUpdatesEnabled
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    protected override void OnDeactivated()
    {
        UnsubscribeFromAllEvents();
        base.OnDeactivated();
    }

    /// <summary>
    /// Dispatcher.Invoke runs the export on the UI thread and blocks the caller until it finishes,
    /// so it can be called from another thread. An exception thrown inside, such as the null check,
    /// reaches the caller through Invoke.
    /// </summary>
    public DrawingSnapshotArtifact GetSnapshot(PdfExportConfiguration configuration) =>
        Dispatcher.Invoke(() =>
        {
            if (configuration is null) throw new ArgumentNullException(nameof(configuration));
            // Without a drawing no file is written and null is returned despite the non-nullable
            // return type.
            if (ViewModel?.Drawing is null) return null!;

            // UpdateDrawingForSnapshot is called with false before rendering and with true in the
            // finally block, so the view model's state is restored even when rendering fails.
            ViewModel.UpdateDrawingForSnapshot(false);

            var imageSize = ViewModel.Drawing.Info.Size;
            // The output size comes from the image size and the export configuration; the scene is
            // rendered from the full image extent into those dimensions.
            var snapshotDimensions = DrawingSnapshotSizing.Calculate(
                imageSize.Width,
                imageSize.Height,
                configuration);
            var snapshotPath = CreateSnapshotFilePath();
            // A scene dropped by a size or drawing change is built for the export only and dropped
            // again below, so the next paint still builds it at the canvas's new size.
            var isSceneBuiltForSnapshot = scene is null;
            if (isSceneBuiltForSnapshot) InitializeScene();
            // Remembers the dark-theme inversion so the export can be rendered uninverted and the
            // on-screen setting restored afterwards.
            var shouldInvertColors = sceneRenderer?.ShouldInvertColors ?? false;
            try
            {
                if (sceneRenderer is not null) sceneRenderer.ShouldInvertColors = false;
                // Renders the whole image extent to a PNG at quality 100; scene is non-null here
                // because InitializeScene ran if it was missing.
                scene!.SnapshotToFile(
                    imageSize.Width,
                    imageSize.Height,
                    snapshotDimensions.Width,
                    snapshotDimensions.Height,
                    snapshotPath,
                    SKEncodedImageFormat.Png,
                    100);

                return new DrawingSnapshotArtifact(
                    snapshotPath,
                    snapshotDimensions.Width,
                    snapshotDimensions.Height,
                    true);
            }
            catch
            {
                // Deletes a partly written file before rethrowing so no broken export is left in
                // the temp folder.
                if (File.Exists(snapshotPath)) File.Delete(snapshotPath);
                throw;
            }
            finally
            {
                if (sceneRenderer is not null) sceneRenderer.ShouldInvertColors = shouldInvertColors;
                ViewModel.UpdateDrawingForSnapshot(true);
                // Drops only a scene built for this export; a scene that already existed stays in
                // use by the canvas.
                if (isSceneBuiltForSnapshot) ClearScene();
            }
        });

    /// <summary>
    /// Each call returns a new file name: a GUID in "N" format (32 hex digits, no hyphens) under a
    /// DrawingSnapshots folder in the temp path. CreateDirectory does nothing when the folder
    /// exists.
    /// </summary>
    private static string CreateSnapshotFilePath()
    {
        var snapshotDirectory = Path.Combine(Path.GetTempPath(), "DrawingSnapshots");
        Directory.CreateDirectory(snapshotDirectory);
        return Path.Combine(snapshotDirectory, $"{Guid.NewGuid():N}.png");
    }

    /// <summary>
    /// The order matters: SetupScene and the gesture responder both need the scene created by
    /// SetScene. Without a view model SetScene leaves the scene null and the later steps return
    /// early.
    /// </summary>
    private void InitializeScene()
    {
        SetScene();
        SetupScene();
        SetupSceneGestureResponder();
    }

    /// <summary>
    /// The renderer starts from a copy of the current scene objects and the current theme's
    /// inversion. Later object and theme changes reach it through UpdateRenderObjects and
    /// ApplyDrawingTheme.
    /// </summary>
    private void SetScene()
    {
        if (ViewModel is null) return;
        
        sceneRenderer = new SplnxRenderer(
            ViewModel.Drawing,
            ViewModel.SceneObjects.Items.ToArray())
        {
            ShouldInvertColors = WpfThemeManager.CurrentTheme == AppTheme.Dark
        };

        scene = new SplnxScene(sceneRenderer);
    }

    private void ApplyDrawingTheme(AppTheme theme)
    {
        if (sceneRenderer is null) return;

        sceneRenderer.ShouldInvertColors = theme == AppTheme.Dark;
        RedrawSurface();
    }

    /// <summary>
    /// Zoom limits and the center boundary must be set first, because SetInitialPositionAndScale
    /// clamps the restored scale and center to them. A pending zoom target then overrides the
    /// restored position.
    /// </summary>
    private void SetupScene()
    {
        CalibrateZoom();
        SetSceneCenter();
        SetInitialPositionAndScale();
        
        if (ViewModel?.ObjectToZoom is not null)
            HandleViewZoomUpdateRequest(ViewModel.ObjectToZoom);

        UpdateViewport();
    }

    private void SetupSceneGestureResponder()
    {
        if (scene is null) return;
        
        // Each rebuild creates a new responder that redraws through RedrawSurface and reports taps
        // back to OnTapped and OnLongTapped.
        sceneGestureResponder = new SplnxSceneGestureResponder(scene, RedrawSurface);

        sceneGestureResponder.OnTapped += OnTapped;
        sceneGestureResponder.OnLongTapped += OnLongTapped;
    }

    private void OnLongTapped(SKPoint scenePoint)
    {
        if (ViewModel is null) return;

        // In lasso mode a long tap starts a lasso at the tapped point instead of being passed to
        // the view model as a tap.
        if (ViewModel.IsLassoModeEnabled)
        {
            StartLassoDrawing(scenePoint);
            return;
        }
        
        // The last argument marks a long tap; OnTapped passes false for a plain tap.
        ViewModel.HandleTap(scenePoint, scene!.GetScale(), true);
        RedrawSurface();
    }

    private void OnTapped(SKPoint scenePoint)
    {
        if (scene is null || ViewModel is null) return;

        ViewModel.HandleTap(scenePoint, scene.GetScale(), false);
        RedrawSurface();
    }

    /// <summary>
    /// Sets the minimum scale to the one that fits the whole image into the canvas and the maximum
    /// four times beyond it. Example: a 1000×800 canvas and a 2000×1000 image give ratios 0.8 by
    /// height and 0.5 by width, so the minimum is 0.5 and the maximum is max(0.5, 2) × 4 = 8.
    /// </summary>
    private void CalibrateZoom()
    {
        if (scene is null || ViewModel?.Drawing is null) return;

        var imageSize = ViewModel.Drawing.Info.Size;
        if (imageSize.Width <= 0 || imageSize.Height <= 0) return;

        // CanvasSize is in device pixels, the same units the renderer draws in.
        var zoomRatioByHeight = CanvasView.CanvasSize.Height / imageSize.Height;
        var zoomRatioByWidth = CanvasView.CanvasSize.Width / imageSize.Width;

        var minScale = Math.Min(zoomRatioByHeight, zoomRatioByWidth);
        var maxScale = Math.Max(minScale, 1f / minScale) * MaxScaleBoundExpander;

        scene.MinScale = minScale;
        scene.MaxScale = maxScale;
        // The renderer receives the same bounds as the scene; the null-forgiving operator relies
        // on scene and renderer being created together in SetScene.
        sceneRenderer!.MinSceneScale = minScale;
        sceneRenderer.MaxSceneScale = maxScale;
    }
    
    private void SetSceneCenter()
    {
        if (scene is null) return;

        // center of screen
        scene.ScreenCenter = new SKPoint(
            CanvasView.CanvasSize.Width / 2, 
            CanvasView.CanvasSize.Height / 2);

        // center within boundary
        if (ViewModel?.Drawing is not null)
        {
            var imageSize = ViewModel.Drawing.Info.Size;
            // The boundary is the image rectangle, so the view's center is kept within the
            // drawing.
            scene.CenterBoundary = new SKRect(
                0, 
                0, 
                imageSize.Width, 
                imageSize.Height);
        }
    }

    private void SetInitialPositionAndScale()
    {
        if (scene is null || ViewModel?.Drawing is null) return;

        var imageSize = ViewModel.Drawing.Info.Size;
        // An empty saved center, as on the first display, starts at the middle of the image.
        // Because SKPoint.IsEmpty is true at (0,0), a saved center exactly at the origin is
        // treated the same way.
        var point = ViewModel.SceneCenter.IsEmpty
            ? new SKPoint(imageSize.Width / 2f, imageSize.Height / 2f)
            : new SKPoint(
                Math.Clamp(ViewModel.SceneCenter.X, scene.CenterBoundary.Left, scene.CenterBoundary.Right),
                Math.Clamp(ViewModel.SceneCenter.Y, scene.CenterBoundary.Top, scene.CenterBoundary.Bottom));
        
        scene.MoveToPoint(point);

        // The saved scale is clamped to the new bounds. For example, a scale of 10 saved before a
        // resize becomes 8 when the new maximum is 8.
        var initialScale = Math.Clamp(ViewModel.SceneScale, scene.MinScale, scene.MaxScale);
        scene.Zoom(point, initialScale);
    }

    private void OnQuickFilterButtonClicked(FrameworkElement button)
    {
        QuickFilterPopup.PlacementTarget = button;
        QuickFilterPopup.IsOpen = true;
    }
    
    private void OnCanvasSizeChanged(object sender, System.Windows.SizeChangedEventArgs args)
    {
        HandleViewSizeUpdateRequest();
    }

    /// <summary>
    /// Saves the current center and scale before dropping the scene so the rebuild restores the
    /// same view. After ClearScene, RedrawSurface finds no scene and so cannot overwrite the saved
    /// values.
    /// </summary>
    private void HandleViewSizeUpdateRequest()
    {
        if (scene is not null)
            ViewModel?.UpdateSceneParameters(scene.GetCenter(), scene.GetScale());
        
        ClearScene();
        RedrawSurface();
        ViewModel?.OnViewSizeUpdated();
    }

    private void HandleViewZoomUpdateRequest(IZoomableObject zoomableObject)
    {
        if (scene is null) return;

        // The zoom gets RedrawSurface as its callback, and the surface is also redrawn right after
        // the call.
        scene.ZoomToObject(
            zoomableObject.GetCenterPoint(),
            zoomableObject.GetSize(),
            CanvasView.CanvasSize,
            RedrawSurface);

        RedrawSurface();
    }

    /// <summary>
    /// The new image itself is not used here; the rebuilt renderer reads the drawing from the view
    /// model.
    /// </summary>
    private void OnDrawingUpdated(SKImage drawing)
    {
        ClearScene();
        RedrawSurface();
    }
    
    private void ClearScene()
    {
        // Only the scene is dropped; the renderer and gesture responder stay until the next
        // InitializeScene replaces them, so theme changes still reach the old renderer meanwhile.
        scene = null;
    }

    private void ShowNoDrawingText()
    {
        // A drawing package without an image is shown with its own message in black on white. Any
        // other missing drawing clears those local brushes so the styled colours apply again.
        var hasMissingImage = ViewModel?.HasMissingSplnxImage ?? false;
        NoDrawingTextView.Text = hasMissingImage
            ? AppResources.NoImageInSplnx
            : AppResources.DrawingNotFound;

        if (hasMissingImage)
        {
            NoDrawingTextView.Background = System.Windows.Media.Brushes.White;
            NoDrawingTextView.Foreground = System.Windows.Media.Brushes.Black;
        }
        else
        {
            NoDrawingTextView.ClearValue(System.Windows.Controls.TextBlock.BackgroundProperty);
            NoDrawingTextView.ClearValue(System.Windows.Controls.TextBlock.ForegroundProperty);
        }

        CanvasView.Visibility = Visibility.Collapsed;
        NoDrawingTextView.Visibility = Visibility.Visible;
        MessageContainer.Visibility = Visibility.Collapsed;
    }

    private void UpdateImageUi()
    {
        CantLoadDrawingTextView.Text = ViewModel?.GetCantLoadMessageText();
        NoDrawingTextView.Visibility = Visibility.Collapsed;
        MessageContainer.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Removes the canvas and quick filter handlers added in OnActivated; the view-model
    /// subscriptions are ended by their disposables instead.
    /// </summary>
    private void UnsubscribeFromAllEvents()
    {
        if (sceneGestureResponder is not null)
        {
            sceneGestureResponder.OnTapped -= OnTapped;
            sceneGestureResponder.OnLongTapped -= OnLongTapped;
        }

        TouchManager.RemoveTapEventHandler(CanvasView, OnTap);
        TouchManager.RemoveTapHoldAndReleaseEventHandler(CanvasView, OnLongTap);
        TouchManager.RemoveSwipeEventHandler(CanvasView, OnSwipe);
        TouchManager.RemoveSwipeInertiaStartedEventHandler(CanvasView, OnSwipeInertiaStarted);
        TouchManager.RemoveSwipeInertiaEventHandler(CanvasView, OnSwipeInertia);
        TouchManager.RemovePinchEventHandler(CanvasView, OnPinch);
        TouchManager.RemovePinchStartedEventHandler(CanvasView, OnPinchStarted);
        TouchManager.RemoveTouchDownEventHandler(CanvasView, OnTouchDown);
        TouchManager.RemoveTouchMoveEventHandler(CanvasView, OnTouchMove);
        TouchManager.RemoveTouchUpEventHandler(CanvasView, OnTouchUp);

        if (CanvasView is null) return;
        
        CanvasView.PreviewMouseWheel -= OnPreviewMouseWheel;
        CanvasView.PreviewMouseMove -= OnPreviewMouseMove;
        CanvasView.MouseDown -= OnMouseDown;
        CanvasView.MouseUp -= OnMouseUp;
        CanvasView.SizeChanged -= OnCanvasSizeChanged;
        
        QuickFilterContainer.FilterButtonClicked -= OnQuickFilterButtonClicked;
    }
    
    /// <summary>
    /// InvalidateVisual only schedules a paint. The scene's center and scale are written back on
    /// every redraw, which keeps the view model's saved view current for the next rebuild.
    /// </summary>
    private void RedrawSurface()
    {
        CanvasView?.InvalidateVisual();
        ViewModel?.OnSurfaceRedrawn();
        
        if (scene is not null)
            ViewModel?.UpdateSceneParameters(scene.GetCenter(), scene.GetScale());
    }

    /// <summary>
    /// The first paint after a ClearScene builds the scene, so the zoom limits and center are
    /// computed from the canvas size at paint time.
    /// </summary>
    private void OnPaintSurface(object sender, SkiaSharp.Views.Desktop.SKPaintSurfaceEventArgs e)
    {
        if (scene is null)
            InitializeScene();
        
        // Null-conditional because InitializeScene leaves the scene null when there is no view
        // model.
        scene?.Render(e.Surface.Canvas);
    }

    private void OnTap(object sender, TapEventArgs args)
    {
        // Converts the touch position from device-independent units to canvas pixels, because the
        // responder works in canvas pixels.
        var touchLocation = ((Telerik.Windows.Input.Touch.TouchEventArgs) args)
            .GetTouchPoint(CanvasView).Position;
        
        var tappedPoint = ConvertToSkPixelPoint(touchLocation);
        sceneGestureResponder!.OnTap(tappedPoint, args.TapCount, false);

        args.Handled = true;
    }

    private void OnLongTap(object sender, Telerik.Windows.Input.Touch.TouchEventArgs args)
    {
        var touchLocation = args.GetTouchPoint(CanvasView).Position;
        
        var tappedPoint = ConvertToSkPixelPoint(touchLocation);
        sceneGestureResponder!.OnLongTap(tappedPoint, false);

        args.Handled = true;
    }

    /// <summary>
    /// While a lasso is being drawn, the swipe is swallowed so the drawing does not pan under the
    /// lasso.
    /// </summary>
    private void OnSwipe(object sender, Telerik.Windows.Input.Touch.SwipeEventArgs args)
    {
        if (ViewModel?.IsLassoModeEnabled == true && isDrawingLasso)
        {
            args.Handled = true;
            return;
        }

        var delta = new SKPoint(
            (float)args.HorizontalChange,
            (float)args.VerticalChange);

        sceneGestureResponder!.OnPan(delta);
        UpdateViewport();
        
        args.Handled = true;
    }

    /// <summary>
    /// Marks inertia start as handled; the inertia movement itself arrives in OnSwipeInertia.
    /// </summary>
    private static void OnSwipeInertiaStarted(object sender, RadRoutedEventArgs args)
    {
        args.Handled = true;
    }

    private void OnSwipeInertia(object sender, Telerik.Windows.Input.Touch.SwipeInertiaEventArgs args)
    {
        if (ViewModel?.IsLassoModeEnabled == true && isDrawingLasso)
        {
            args.Handled = true;
            return;
        }

        // Scales inertia deltas down only when zoomed out. For example, at scale 3 the factor is 1
        // and deltas pass unchanged, while at scale 0.5 with a minimum scale of 0.3 the factor is
        // 0.5 and deltas are halved.
        var clampedScale = Math.Clamp(scene!.GetScale(), Math.Min(scene.MinScale, 1), 1);
        
        var delta = new SKPoint(
            (float)args.HorizontalChange * clampedScale,
            (float)args.VerticalChange * clampedScale);
        
        sceneGestureResponder!.OnPan(delta);
        
        args.Handled = true;
    }
    
    private void OnPinch(object sender, Telerik.Windows.Input.Touch.PinchEventArgs args)
    {
        if (ViewModel?.IsLassoModeEnabled == true && isDrawingLasso)
        {
            args.Handled = true;
            return;
        }

        var touchLocation1 = args.GetTouchPoint1(CanvasView).Position;
        var touchLocation2 = args.GetTouchPoint2(CanvasView).Position;

        var point1 = ConvertToSkPixelPoint(touchLocation1);
        var point2 = ConvertToSkPixelPoint(touchLocation2);

        // The zoom focuses on the midpoint between the two fingers.
        var focalPoint = (point1 + point2).Scale(0.5f);
        // The ratio of squared distances is passed as the zoom factor. For example, fingers moving
        // from 100 to 120 pixels apart give 10000 → 14400, a factor of 1.44.
        var scale = SKPoint.DistanceSquared(point1, point2);

        if (lastScaleFactor > 0)
        {
            var scaleFactor = scale / lastScaleFactor;
            lastScaleFactor = scale;
            
            sceneGestureResponder!.OnPinch(focalPoint, scaleFactor);
        }

        UpdateViewport();
        args.Handled = true;
    }

    private void OnPinchStarted(object sender, Telerik.Windows.Input.Touch.PinchEventArgs args)
    {
        if (ViewModel?.IsLassoModeEnabled == true && isDrawingLasso)
        {
            args.Handled = true;
            return;
        }

        var touchLocation1 = args.GetTouchPoint1(CanvasView).Position;
        var touchLocation2 = args.GetTouchPoint2(CanvasView).Position;

        var point1 = ConvertToSkPixelPoint(touchLocation1);
        var point2 = ConvertToSkPixelPoint(touchLocation2);

        // Seeds the baseline distance so the first OnPinch has a ratio to compute.
        lastScaleFactor = SKPoint.DistanceSquared(point1, point2);
    }

    private void OnTouchDown(object sender, Telerik.Windows.Input.Touch.TouchEventArgs args)
    {
        // A touch press starts a lasso only in lasso mode; without a scene the point is Empty and
        // StartLassoDrawing ignores it.
        if (ViewModel?.IsLassoModeEnabled != true) return;

        var touchLocation = args.GetTouchPoint(CanvasView).Position;
        var scenePoint = ConvertToScenePoint(touchLocation);

        StartLassoDrawing(scenePoint);
        args.Handled = true;
    }

    private void OnTouchMove(object sender, Telerik.Windows.Input.Touch.TouchEventArgs args)
    {
        if (!isDrawingLasso) return;

        var touchLocation = args.GetTouchPoint(CanvasView).Position;
        var scenePoint = ConvertToScenePoint(touchLocation);

        UpdateLassoDrawing(scenePoint);
        args.Handled = true;
    }

    private void OnTouchUp(object sender, Telerik.Windows.Input.Touch.TouchEventArgs args)
    {
        if (!isDrawingLasso) return;

        CompleteLassoDrawing();
        args.Handled = true;
    }

    private void OnPreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs args)
    {
        if (ViewModel?.IsLassoModeEnabled == true && isDrawingLasso)
        {
            args.Handled = true;
            return;
        }

        var mousePoint = ConvertToSkPixelPoint(args.GetPosition(CanvasView));
        // One wheel notch (Delta 120) zooms by 1.3 around the cursor, and one notch back by 1/1.3
        // ≈ 0.77.
        var zoomFactor = Math.Pow(1.3, args.Delta / 120f);

        sceneGestureResponder!.OnPinch(mousePoint, (float)zoomFactor);
        UpdateViewport();
        args.Handled = true;
    }

    private void OnMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs args)
    {
        // A press that started a lasso ends it on release, so the release is not treated as a tap.
        if (isDrawingLasso)
        {
            CompleteLassoDrawing();
            args.Handled = true;
            return;
        }

        if (!mouseMoving)
        {
            // Timestamps are in milliseconds, and lastMouseMoveTimestamp still holds the press
            // time when nothing moved. For example, a press at 1000 and a release at 1300 is a
            // tap, while a release at 1600 is a long tap.
            if (args.Timestamp - lastMouseMoveTimestamp < 500)
            {
                // Double clicks are skipped here because OnMouseDown already reported them on the
                // second press.
                if (args.ClickCount != 2)
                    sceneGestureResponder!.OnTap(lastMousePosition, args.ClickCount, true);
            }
            else
                sceneGestureResponder!.OnLongTap(lastMousePosition, true);
        }
        else
        {
            // The time since the last move tells the responder how fresh the drag was when it
            // finishes with inertia.
            var moveDuration = args.Timestamp - lastMouseMoveTimestamp;
            
            sceneGestureResponder!.FinishMouseMoveWithInertia(moveDuration);
        }

        // Resets the press state so the next drag starts from its own first position.
        lastMousePosition = SKPoint.Empty;
        mouseMoving = false;
        mouseDownTimestamp = 0;
    }

    private void OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs args)
    {
        if (ViewModel?.IsLassoModeEnabled == true)
        {
            StartLassoDrawing(ConvertToScenePoint(args.GetPosition(CanvasView)));
            args.Handled = true;
            return;
        }

        lastMousePosition = ConvertToSkPixelPoint(args.GetPosition(CanvasView));
        mouseDownTimestamp = args.Timestamp;
        lastMouseMoveTimestamp = args.Timestamp;

        // A double click is reported on the second press, with a click count of 2.
        if (args.ClickCount == 2)
            sceneGestureResponder!.OnTap(lastMousePosition, args.ClickCount, true);
    }
    
    private void OnPreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs args)
    {
        if (isDrawingLasso)
        {
            UpdateLassoDrawing(ConvertToScenePoint(args.GetPosition(CanvasView)));
            args.Handled = true;
            return;
        }

        // Panning follows only left-button drags; other moves are ignored.
        if (args.LeftButton != System.Windows.Input.MouseButtonState.Pressed) return;

        var mousePoint = ConvertToSkPixelPoint(args.GetPosition(CanvasView));

        // The first move after a reset seeds the position, so it pans by a zero delta instead of
        // jumping.
        if (lastMousePosition.IsEmpty) lastMousePosition = mousePoint;
        if (mouseDownTimestamp == 0) mouseDownTimestamp = args.Timestamp;

        var delta = mousePoint - lastMousePosition;
        lastMousePosition = mousePoint;

        sceneGestureResponder!.OnPan(delta);

        UpdateViewport();
        args.Handled = true;
        mouseMoving = true;
        lastMouseMoveTimestamp = args.Timestamp;
    }

    private SKPoint ConvertToScenePoint(System.Windows.Point touchPoint)
    {
        // Returns Empty without a scene, which the lasso methods treat as "no point" and ignore.
        if (scene is null) return SKPoint.Empty;
        
        var skPixelPoint = ConvertToSkPixelPoint(touchPoint);
        return scene.GetCanvasPointFromViewPoint(skPixelPoint);
    }

    /// <summary>
    /// Maps device-independent units to canvas pixels using the canvas's pixel-to-layout ratio. For
    /// example, with ActualWidth 500 and CanvasSize.Width 1000 (200 % scaling), x = 100 becomes
    /// 200.
    /// </summary>
    private SKPoint ConvertToSkPixelPoint(System.Windows.Point touchPoint)
    {
        var skPointDips = touchPoint.ToSKPoint();
        return new SKPoint(
            (float)(CanvasView.CanvasSize.Width * skPointDips.X / CanvasView.ActualWidth),
            (float)(CanvasView.CanvasSize.Height * skPointDips.Y / CanvasView.ActualHeight));
    }

    private void StartLassoDrawing(SKPoint scenePoint)
    {
        // Empty points are skipped, which includes a point exactly at (0,0).
        if (scenePoint.IsEmpty || ViewModel is null || scene is null) return;
        
        // Starts a new lasso path and adds its first point before lasso mode is marked as active.
        ViewModel.StartSelectionLassoPath();
        ViewModel.UpdateSelectionLassoPath(scenePoint);
        isDrawingLasso = true;
        RedrawSurface();
    }

    private void UpdateLassoDrawing(SKPoint scenePoint)
    {
        if (scenePoint.IsEmpty || !isDrawingLasso || ViewModel is null || scene is null) return;
        
        ViewModel.UpdateSelectionLassoPath(scenePoint);
        RedrawSurface();
    }

    /// <summary>
    /// Also resets the mouse press state so the release that ends a lasso cannot be read later as a
    /// tap or a pan.
    /// </summary>
    private void CompleteLassoDrawing()
    {
        if (!isDrawingLasso) return;
        
        isDrawingLasso = false;
        lastMousePosition = SKPoint.Empty;
        mouseMoving = false;
        mouseDownTimestamp = 0;

        ViewModel?.ApplySelectionLasso();
        RedrawSurface();
    }

    /// <summary>
    /// Click handlers for the View drop-down's render filter entries; each one invokes the matching
    /// view-model command.
    /// </summary>
    private void OnBoxesOnlySelected(object sender, System.Windows.RoutedEventArgs e)
    {
        ViewModel?.ShowBoxesOnlyCommand.InvokeCommand();
    }
    
    private void OnLabelsOnlySelected(object sender, System.Windows.RoutedEventArgs e)
    {
        ViewModel?.ShowLabelsOnlyCommand.InvokeCommand();
    }

    private void OnShowEverythingSelected(object sender, System.Windows.RoutedEventArgs e)
    {
        ViewModel?.ShowEverythingCommand.InvokeCommand();
    }
    
    private void OnShowNothingSelected(object sender, System.Windows.RoutedEventArgs e)
    {
        ViewModel?.ShowNothingCommand.InvokeCommand();
    }

    /// <summary>
    /// "Reports: …" opens the report picker (choose one or clear); it is handled before the list
    /// selects it, so the render filter entry stays selected.
    /// </summary>
    private void OnDrawingReportsItemMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        e.Handled = true;
        ShowViewOptionsDropDownButton.IsOpen = false;
        ViewModel?.SelectDrawingReportCommand.InvokeCommand();
    }

    /// <summary>
    /// Lists the drawing's reports under "Reports: …"; picking one colours the drawing by it, and
    /// "None" (shown while a report is chosen) goes back to the plain colouring.
    /// </summary>
    private void UpdateDrawingReportItems()
    {
        // Removes only the report entries added last time; the tracked list lets the fixed entries
        // of the list box stay in place.
        foreach (var item in drawingReportItems)
        {
            OptionsListBox.Items.Remove(item);
        }

        drawingReportItems.Clear();
        if (ViewModel is null) return;

        var isVisible = ViewModel.IsDrawingReportColoringVisible;
        var selectedTitle = ViewModel.SelectedDrawingReportTitle;
        var hasSelectedReport = !string.IsNullOrWhiteSpace(selectedTitle);
        DrawingReportsItem.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        // The entry reads "Reports: <chosen title>…", or "Reports: None…" while no report is
        // chosen.
        DrawingReportsTextBlock.Text = $"{AppResources.Reports}: {(hasSelectedReport ? selectedTitle : AppResources.None)}\u2026";
        if (!isVisible) return;

        // The report names are sorted with the default string comparer before being listed.
        var names = ViewModel.DrawingReports.Keys.OrderBy(it => it).ToList();
        if (hasSelectedReport)
        {
            // An empty name selects no report.
            names.Insert(0, string.Empty);
        }

        foreach (var name in names)
        {
            // The empty entry is shown as None, and the chosen report gets a check mark in front
            // of its name.
            var text = name.Length == 0 ? AppResources.None : name == selectedTitle ? $"\u2713 {name}" : name;
            var item = new System.Windows.Controls.ListBoxItem
            {
                Content = new System.Windows.Controls.TextBlock { Text = text, Margin = new Thickness(12, 0, 0, 0) }
            };
            // The press is handled before the list box can select the entry, so the render filter
            // selection stays. Each handler captures its own name from the loop.
            item.PreviewMouseLeftButtonDown += (_, args) =>
            {
                args.Handled = true;
                ShowViewOptionsDropDownButton.IsOpen = false;
                ViewModel?.DrawingReportSelectedCommand.InvokeCommand(name);
            };
            drawingReportItems.Add(item);
            OptionsListBox.Items.Add(item);
        }
    }

    private void OnViewOptionsListSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        // Choosing any View entry closes the drop-down.
        ShowViewOptionsDropDownButton.IsOpen = false;
    }

    /// <summary>
    /// Selects the list box entry whose text equals the render filter name. It runs only on the
    /// first call, so later filter changes are not reflected here.
    /// </summary>
    private void UpdateActionState(string selectedRenderFilter)
    {
        if (optionsMenuInitialized) return;
        
        foreach (var item in OptionsListBox.Items)
        {
            if (item is System.Windows.Controls.ListBoxItem listBoxItem &&
                listBoxItem.Content is System.Windows.Controls.TextBlock textBlock)
            {
                listBoxItem.IsSelected = textBlock.Text == selectedRenderFilter;
            }
        }

        optionsMenuInitialized = true;
    }

    private void UpdateViewport()
    {
        // Reports the visible part of the scene in canvas pixels to the view model after pans and
        // zooms.
        if (scene is null) return;
        ViewModel?.UpdateViewport(scene.GetCurrentViewport(CanvasView.CanvasSize));
    }

    /// <summary>
    /// Builds a modal window with two navigation choices. The first button leads to the work
    /// package details when available, otherwise to the case listing.
    /// </summary>
    private void ShowBackNavigationDialog()
    {
        if (ViewModel is null) return;

        var dialogContent = new System.Windows.Controls.StackPanel
        {
            Margin = new System.Windows.Thickness(10),
            MinWidth = 200
        };

        var btnWorkPackage = new Telerik.Windows.Controls.RadButton
        {
            Content = ViewModel.CanNavigateToWorkPackageDetails
                ? AppResources.WorkPackageDetails
                : AppResources.CaseListing,
            Margin = new System.Windows.Thickness(0, 5, 0, 5),
            Padding = new System.Windows.Thickness(20, 10, 20, 10),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch
        };

        var btnDrawingSets = new Telerik.Windows.Controls.RadButton
        {
            Content = AppResources.DrawingSets,
            Margin = new System.Windows.Thickness(0, 5, 0, 5),
            Padding = new System.Windows.Thickness(20, 10, 20, 10),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch
        };

        dialogContent.Children.Add(btnWorkPackage);
        dialogContent.Children.Add(btnDrawingSets);

        var dialogWindow = new Telerik.Windows.Controls.RadWindow
        {
            Header = null,
            Content = dialogContent,
            Owner = System.Windows.Window.GetWindow(this),
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
            CanClose = true,
            ResizeMode = System.Windows.ResizeMode.NoResize,
            SizeToContent = SizeToContent.WidthAndHeight
        };

        // Each button closes the dialog first and then starts navigation without awaiting it.
        btnWorkPackage.Click += (_, _) =>
        {
            dialogWindow.Close();
            if (ViewModel.CanNavigateToWorkPackageDetails)
                ViewModel.NavigateToWorkPackageDetailsAsync().RunAndForget();
            else
                ViewModel.NavigateToCaseListingAsync().RunAndForget();
        };

        btnDrawingSets.Click += (_, _) =>
        {
            dialogWindow.Close();
            ViewModel.NavigateToDrawingSetsAsync().RunAndForget();
        };
        
        // Resetting the flag when the window closes, by button or close box, lets a later request
        // turn it true again and reopen the dialog.
        dialogWindow.Closed += (_, _) => ViewModel.ShowBackNavigationRequested = false;

        // ShowDialog blocks until the window closes.
        dialogWindow.ShowDialog();
    }
}
