/*
 * Positions a tool window centered over a placement reference element, or over its owner window,
 * and clamps it to the working area of the screen under that element's center. The window
 * recenters once on activation. For owners whose id is in a fixed list, it keeps recentering while
 * content slots fill in and sizes change. Content slots are ContentControls carrying a ViewDef id.
 * Once none is empty and no restart happens for 150 ms, a timer ends the tracking phase, so later
 * resizes no longer move the window. While the left button is down on a resizable window, size
 * changes are ignored and the timer is postponed.
 */
#nullable enable

using System;
using System.Reactive.Disposables;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.View;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.Controls;

/// <summary>
/// Holds the lookup that decides which owner windows get size-tracked recentering, plus the
/// descriptor used to watch Content changes on slots.
/// </summary>
internal static class HeadlessToolWindowPlacement
{
    /// <summary>
    /// Ids are matched exactly and case-sensitively against an owner view's Id; only these owners
    /// keep recentering after activation.
    /// </summary>
    internal static readonly HashSet<string> PlacementOwnerWindowIds = new()
    {
        "CaseUpdateWindow",
        "WorkTicketUpdateWindow",
        "TaskUpdateWindow",
        "AssetUpdateWindow",
        "AssetEditWindow",
        "LocationUpdateWindow",
        "ActivityUpdateWindow",
        "ResourceUsageUpdateWindow",
        "DeviceSelectAssetWindow",
        "DeviceRemoveAssetWindow",
        "DeviceAssetTransitionWindow",
        "BulkActionWindow.BulkActionContent",
        "BulkActionEntityWindow.BulkActionEntityContent",
        "SettingsWindow",
        "ExportWindow"
    };

    /// <summary>
    /// Created once and used for both adding and removing Content change handlers on each tracked
    /// slot.
    /// </summary>
    internal static readonly DependencyPropertyDescriptor ContentPropertyDescriptor =
        DependencyPropertyDescriptor.FromProperty(ContentControl.ContentProperty, typeof(ContentControl));

    /// <summary>
    /// Null or empty ids are never tracked.
    /// </summary>
    internal static bool IsTrackedOwner(string? ownerId)
    {
        return !string.IsNullOrEmpty(ownerId) && PlacementOwnerWindowIds.Contains(ownerId);
    }
}

/// <summary>
/// Window view that recenters itself over a placement reference. The fields below hold the tracking
/// state for one activation.
/// </summary>
public class HeadlessToolWindowView<TViewModel> : WindowView<TViewModel>, IPlacementReferenceTarget
    where TViewModel : class, IViewModel
{
    /// <summary>
    /// Weak, so the tool window does not keep its reference element alive. A collected or absent
    /// target falls back to the owner window.
    /// </summary>
    private WeakReference<FrameworkElement>? placementReference;
    /// <summary>
    /// True from activation until the completion timer finds no pending slot and no drag. It gates
    /// every recenter triggered by size or content changes.
    /// </summary>
    private bool canTrackInitialSizeRecentering;
    /// <summary>
    /// Set once all tracked slots hold content, or when there were none. After that, each size
    /// change restarts the completion timer.
    /// </summary>
    private bool hasObservedTrackedContentAttachment;
    /// <summary>
    /// Created per tracked activation and used to debounce the end of the tracking phase.
    /// </summary>
    private DispatcherTimer? trackedSizeRecenteringCompletionTimer;

    /// <summary>
    /// Recenters once right away. For tracked owners it also sets up the timer and the content
    /// watchers. The earlier timer is detached first so its Tick handler is not left attached, and
    /// detaching again on disposal ties the timer to this activation.
    /// </summary>
    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        canTrackInitialSizeRecentering = ShouldTrackSizeRecentering();
        hasObservedTrackedContentAttachment = false;
        ReCenterWindow();

        if (!canTrackInitialSizeRecentering)
        {
            return;
        }

        DetachTrackedSizeRecenteringCompletionTimer();
        trackedSizeRecenteringCompletionTimer = CreateTrackedSizeRecenteringCompletionTimer();
        disposables.Add(Disposable.Create(DetachTrackedSizeRecenteringCompletionTimer));

        TrackTrackedContentAttachments(disposables);
        // With no slot waiting for content there is no attachment to wait for, so the completion
        // countdown starts immediately.
        if (!HasPendingTrackedContentSlots())
        {
            hasObservedTrackedContentAttachment = true;
            RestartTrackedSizeRecenteringCompletionTimer();
        }
    }

    /// <summary>
    /// A null reference clears the reference, so placement falls back to the owner window.
    /// </summary>
    public void SetPlacementReference(FrameworkElement referenceElement)
    {
        placementReference = referenceElement == null ? null : new WeakReference<FrameworkElement>(referenceElement);
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);

        if (!canTrackInitialSizeRecentering)
        {
            return;
        }

        // Large shell views can report zero row heights before their trigger
        // content is measured. Only that initial post-activation size change
        // may request another recenter, and only if the owner is tracked.
        if (sizeInfo != null && !sizeInfo.HeightChanged && !sizeInfo.WidthChanged)
        {
            return;
        }

        // Live resize belongs to the user. Do not let a late delayed measurement
        // pass pull the window back to its original center while it is open.
        if (IsUserResizeInProgress())
        {
            return;
        }

        // Queued at Loaded priority rather than run inline, so it executes after the pending
        // layout and render work, when sizes are settled.
        Dispatcher.BeginInvoke((Action)ReCenterWindow, DispatcherPriority.Loaded);

        // Before every slot is filled, size changes recenter but do not start the countdown; the
        // content watcher starts it instead.
        if (hasObservedTrackedContentAttachment || !HasPendingTrackedContentSlots())
        {
            hasObservedTrackedContentAttachment = true;
            RestartTrackedSizeRecenteringCompletionTimer();
        }
    }

    /// <summary>
    /// Tracking applies only when an owner id can be found and that id is in the fixed list.
    /// </summary>
    private bool ShouldTrackSizeRecentering()
    {
        return TryGetPlacementOwnerId(out string? ownerId) &&
            HeadlessToolWindowPlacement.IsTrackedOwner(ownerId);
    }

    /// <summary>
    /// Subscribes to Content changes on the slots present at activation; slots added later are not
    /// watched. Each subscription is removed when the activation's disposables are disposed.
    /// </summary>
    private void TrackTrackedContentAttachments(CompositeDisposable disposables)
    {
        foreach (ContentControl trackedContentSlot in GetTrackedContentSlots())
        {
            // Each slot gets its own handler instance so that the matching removal can refer to
            // it.
            EventHandler handler = (_, _) => OnTrackedContentSlotChanged();
            HeadlessToolWindowPlacement.ContentPropertyDescriptor?.AddValueChanged(trackedContentSlot, handler);
            disposables.Add(Disposable.Create(() => HeadlessToolWindowPlacement.ContentPropertyDescriptor?.RemoveValueChanged(trackedContentSlot, handler)));
        }
    }

    /// <summary>
    /// Only the change that leaves no slot empty counts: it recenters and starts the completion
    /// countdown.
    /// </summary>
    private void OnTrackedContentSlotChanged()
    {
        if (!canTrackInitialSizeRecentering)
        {
            return;
        }

        if (HasPendingTrackedContentSlots())
        {
            return;
        }

        hasObservedTrackedContentAttachment = true;
        Dispatcher.BeginInvoke((Action)ReCenterWindow, DispatcherPriority.Loaded);
        RestartTrackedSizeRecenteringCompletionTimer();
    }

    /// <summary>
    /// Returns every ContentControl descendant with a non-empty ViewDef id.
    /// </summary>
    private IEnumerable<ContentControl> GetTrackedContentSlots()
    {
        return this.ChildrenOfType<ContentControl>()
            .Where(slot => !string.IsNullOrEmpty(ViewDef.GetId(slot)));
    }

    /// <summary>
    /// A slot with null Content is still waiting for its view. With zero slots, nothing is pending.
    /// </summary>
    private bool HasPendingTrackedContentSlots()
    {
        return GetTrackedContentSlots().Any(slot => slot.Content == null);
    }

    /// <summary>
    /// Background priority puts ticks behind layout and input work. Tick is unhooked again in
    /// Detach.
    /// </summary>
    private DispatcherTimer CreateTrackedSizeRecenteringCompletionTimer()
    {
        DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher)
        {
            Interval = TimeSpan.FromMilliseconds(150)
        };
        timer.Tick += OnTrackedSizeRecenteringCompletionTimerTick;
        return timer;
    }

    /// <summary>
    /// Stopping first makes each restart produce a single tick.
    /// </summary>
    private void OnTrackedSizeRecenteringCompletionTimerTick(object? sender, EventArgs e)
    {
        trackedSizeRecenteringCompletionTimer?.Stop();

        // While the user is dragging a resize, completion is postponed by another 150 ms.
        if (IsUserResizeInProgress())
        {
            RestartTrackedSizeRecenteringCompletionTimer();
            return;
        }

        // If a slot has been emptied again, tracking stays on with the timer stopped; the next
        // qualifying content or size change restarts it.
        if (HasPendingTrackedContentSlots())
        {
            return;
        }

        // From here on, size changes no longer recenter the window.
        canTrackInitialSizeRecentering = false;
    }

    /// <summary>
    /// Stop followed by Start resets the full 150 ms interval, which turns the timer into a
    /// debounce.
    /// </summary>
    private void RestartTrackedSizeRecenteringCompletionTimer()
    {
        trackedSizeRecenteringCompletionTimer?.Stop();
        trackedSizeRecenteringCompletionTimer?.Start();
    }

    /// <summary>
    /// A null timer returns early, so this runs both before a new timer is created and on disposal.
    /// </summary>
    private void DetachTrackedSizeRecenteringCompletionTimer()
    {
        if (trackedSizeRecenteringCompletionTimer == null)
        {
            return;
        }

        trackedSizeRecenteringCompletionTimer.Stop();
        trackedSizeRecenteringCompletionTimer.Tick -= OnTrackedSizeRecenteringCompletionTimerTick;
        trackedSizeRecenteringCompletionTimer = null;
    }

    /// <summary>
    /// Centers the window in device-independent units. The reference origin from PointToScreen is
    /// in device pixels and is converted; sizes are already in DIPs. Example at 1.5 scale: origin
    /// (300,200) px becomes (200,133.3) DIP. A 800x600 reference and a 400x300 window then give
    /// Left 200+200=400 and Top 133.3+150=283.3, before clamping.
    /// </summary>
    private void ReCenterWindow()
    {
        FrameworkElement? referenceElement = ResolvePlacementElement();
        if (referenceElement == null)
        {
            return;
        }

        Size referenceSize = GetElementSize(referenceElement);
        Size windowSize = GetElementSize(this);
        Point referenceOrigin = referenceElement.PointToScreen(new Point(0, 0));
        Point referenceCenter = referenceElement.PointToScreen(new Point(referenceSize.Width / 2, referenceSize.Height / 2));
        // The screen is chosen at the reference center, in device pixels, which is what
        // Screen.FromPoint expects.
        Screen windowScreen = Screen.FromPoint(new System.Drawing.Point((int)Math.Round(referenceCenter.X), (int)Math.Round(referenceCenter.Y)));

        // TransformFromDevice maps Windows device pixels back to device-independent pixels.
        // Without this step a render scale such as 1.5x offsets the left/top from the owner.
        Matrix transformFromDevice = PresentationSource.FromVisual(referenceElement)?.CompositionTarget?.TransformFromDevice ?? Matrix.Identity;
        Point referenceOriginDip = transformFromDevice.Transform(referenceOrigin);
        double centeredLeft = referenceOriginDip.X + (referenceSize.Width - windowSize.Width) / 2;
        double centeredTop = referenceOriginDip.Y + (referenceSize.Height - windowSize.Height) / 2;
        // The Windows Forms working area is in device pixels and is converted with the same
        // matrix, so it can be compared with the DIP position.
        Point workingAreaOriginDip = transformFromDevice.Transform(new Point(windowScreen.WorkingArea.Left, windowScreen.WorkingArea.Top));
        Point workingAreaBottomRightDip = transformFromDevice.Transform(new Point(windowScreen.WorkingArea.Right, windowScreen.WorkingArea.Bottom));

        // The maximum is the working-area edge minus the window size, which keeps the whole window
        // visible. If the window is larger than the area, Clamp pins it to the left or top edge.
        Left = Clamp(centeredLeft, workingAreaOriginDip.X, workingAreaBottomRightDip.X - windowSize.Width);
        Top = Clamp(centeredTop, workingAreaOriginDip.Y, workingAreaBottomRightDip.Y - windowSize.Height);
    }

    /// <summary>
    /// A live placement reference wins; otherwise the owner window is used, which may be null.
    /// </summary>
    private FrameworkElement? ResolvePlacementElement()
    {
        return placementReference?.TryGetTarget(out FrameworkElement? referenceElement) == true
            ? referenceElement
            : ((IWindowView)this).Owner;
    }

    /// <summary>
    /// Uses the placement element's own id when it is a window view. Otherwise it looks for a
    /// window view inside the owner window.
    /// </summary>
    private bool TryGetPlacementOwnerId(out string? ownerId)
    {
        ownerId = null;

        if (ResolvePlacementElement() is IWindowView ownerView && ownerView.Id != null)
        {
            ownerId = ownerView.Id;
            return true;
        }

        IWindowView? parentWindowView = ResolveOwnerWindowView(((IWindowView)this).Owner);
        if (parentWindowView?.Id != null)
        {
            ownerId = parentWindowView.Id;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks the owner's Content first, then the first WindowBase descendant that implements
    /// IWindowView. A null owner yields null.
    /// </summary>
    private static IWindowView? ResolveOwnerWindowView(Window? owner)
    {
        if (owner?.Content is IWindowView windowView)
        {
            return windowView;
        }

        return owner?.ChildrenOfType<WindowBase>()
            .OfType<IWindowView>()
            .FirstOrDefault();
    }

    /// <summary>
    /// Prefers the rendered size, then the explicit size, then MinWidth/MinHeight, then 400x300,
    /// and finally caps the result by the Max values. For example, an unrendered element with Width
    /// NaN and MinWidth 0 gets a width of 400.
    /// </summary>
    private static Size GetElementSize(FrameworkElement element)
    {
        double width = element.ActualWidth > 0 ? element.ActualWidth : element.Width;
        double height = element.ActualHeight > 0 ? element.ActualHeight : element.Height;

        if (double.IsNaN(width) || width <= 0)
        {
            width = element.MinWidth > 0 ? element.MinWidth : 400;
        }

        if (double.IsNaN(height) || height <= 0)
        {
            height = element.MinHeight > 0 ? element.MinHeight : 300;
        }

        if (!double.IsNaN(element.MaxWidth) && element.MaxWidth > 0)
        {
            width = Math.Min(width, element.MaxWidth);
        }

        if (!double.IsNaN(element.MaxHeight) && element.MaxHeight > 0)
        {
            height = Math.Min(height, element.MaxHeight);
        }

        return new Size(width, height);
    }

    /// <summary>
    /// An inverted range returns min, so a window larger than the working area keeps its top-left
    /// edge on screen. For example, Clamp(50, 0, -100) gives 0.
    /// </summary>
    private static double Clamp(double value, double min, double max)
    {
        if (max < min)
        {
            return min;
        }

        if (value < min)
        {
            return min;
        }

        if (value > max)
        {
            return max;
        }

        return value;
    }

    /// <summary>
    /// Treats a pressed left button on a resizable window as a live resize, wherever the pointer
    /// is.
    /// </summary>
    private bool IsUserResizeInProgress()
    {
        return ResizeMode is ResizeMode.CanResize or ResizeMode.CanResizeWithGrip
            && Mouse.LeftButton == MouseButtonState.Pressed;
    }
}
