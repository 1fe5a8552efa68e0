/*
 * Presents view models in a WPF application by picking a window or user-control path from the view
 * type. Windows are shown, reused by Id or closed. User controls are placed into, or removed from,
 * a content control found in some window. Requests for the right frame share a lock-guarded
 * request counter, so a newer show or close supersedes an older show that is still running. Each
 * such show rechecks that it is still current after every step that may yield or take time, and
 * undoes its changes if it is not. PostOnMainThread moves work onto the application dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using LordaLin.Imms.Wpf.Controls;
using LordaLin.Imms.Wpf.View;
using Microsoft.Extensions.Logging;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.Utilities;

public sealed class WpfViewPresenter : ViewPresenter
{
    public WpfViewPresenter(IViewModelFactory viewModelFactory, IViewModelStore viewModelStore,
        IViewTypeResolver viewTypeResolver, IServiceFactory serviceFactory) :
        base(viewModelFactory, viewModelStore, viewTypeResolver)
    {
        // A null factory fails here at construction instead of at the first view request that
        // needs to resolve a view or binder.
        this.serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
    }

    /// <summary>
    /// The returned task is driven by a TaskCompletionSource, so it completes when the action's
    /// task completes, not when the dispatcher merely picks up the work; with no current
    /// Application the call throws InvalidOperationException.
    /// </summary>
    protected override Task<TResult> PostOnMainThread<TResult>(Func<Task<TResult>> action)
    {
        var dispatcher = Application.Current?.Dispatcher
                         ?? throw new InvalidOperationException();

        var tcs = new TaskCompletionSource<TResult>();

        // BeginInvoke only queues the lambda, so the calling thread is not blocked; because of
        // ConfigureAwait(false), code after the await may continue off the UI thread.
        dispatcher.BeginInvoke(async () =>
        {
            try
            {
                var result = await action().ConfigureAwait(false);

                // TrySetResult returns false only if the task has already completed; that case is
                // only logged, never thrown.
                if (!tcs.TrySetResult(result))
                {
                    Logger.LogWarning("PostOnMainThread result already set");
                }
            }
            catch (Exception e)
            {
                // Since action() is invoked inside the try, both a synchronous throw and a faulted
                // task end up in the returned task instead of on the dispatcher.
                tcs.TrySetException(e);
            }
        });

        // !! don't await the task, otherwise it might deadlock
        // the dispatcher waits for the tcs to complete,
        // which would deadlock the thread calling PostToMainThread

        return tcs.Task;
    }

    /// <summary>
    /// The window check comes first, so a type implementing both interfaces is shown as a window;
    /// any other type throws NotSupportedException carrying the type name.
    /// </summary>
    protected override Task<bool> OnViewRequest(ViewRequest request, Type viewType, CancellationToken ct)
    {
        if (typeof(IWindowView).IsAssignableFrom(viewType))
        {
            return ShowWindow(request, viewType, ct);
        }

        if (typeof(IUserControlView).IsAssignableFrom(viewType))
        {
            return ShowUserControl(request, viewType, ct);
        }

        throw new NotSupportedException(viewType.FullName);
    }

    /// <summary>
    /// Uses the same order as OnViewRequest, so a view type is always closed through the same path
    /// it was shown by.
    /// </summary>
    protected override Task<bool> OnCloseViewRequest(IViewModel viewModel, Type viewType, CancellationToken ct)
    {
        if (typeof(IWindowView).IsAssignableFrom(viewType))
        {
            return CloseWindow(viewModel, viewType, ct);
        }

        if (typeof(IUserControlView).IsAssignableFrom(viewType))
        {
            return CloseUserControl(viewModel, viewType, ct);
        }

        throw new NotSupportedException(viewType.FullName);
    }

    /// <summary>
    /// Only the first WindowPresentationAttribute is used; without one a warning is logged and the
    /// window is created with no Id, owned by the active window, and shown non-modally.
    /// </summary>
    private Task<bool> ShowWindow(ViewRequest request, Type viewType, CancellationToken ct)
    {
        var viewModel = request.ViewModel;
        var presentation = GetViewPresentations(viewType, request.Options).OfType<WindowPresentationAttribute>()
            .FirstOrDefault();

        if (presentation is null)
        {
            Logger.LogWarning("{TypeName} -- {PresentationAttribute} not found", viewType.FullName,
                nameof(WindowPresentationAttribute));
        }

        // check whether an existing window exists, if so, just replace the view model with the given view model
        if (!String.IsNullOrEmpty(presentation?.WindowId))
        {
            var existingWin = Application.Current.Windows.OfType<Window>()
                .Select(AsWindowView)
                .FirstOrDefault(it => it?.Id == presentation.WindowId);

            // The pattern rejects both null and closed windows, so a closed window with the same
            // Id falls through to creating a fresh one.
            if (existingWin is { ViewState: not ViewState.Closed })
            {
                Logger.LogDebug("Replacing existing window VM for: {TypeName}", viewType.FullName);
                var existingViewModel = ((IView)existingWin).ViewModel;

                viewModel.Metadata.Presentation = presentation;
                viewModel.Metadata.ViewHandle = existingWin;
                ((IView)existingWin).ViewModel = viewModel;
                // The previous view model is released only after the new one is assigned, so the
                // window never refers to a released model; the reused window is not shown or
                // activated again.
                existingViewModel?.Release();

                return Task.FromResult(true);
            }
        }

        // The cast throws if the service registered for viewType does not implement IWindowView.
        var win = (IWindowView) serviceFactory.GetRequiredService(viewType);

        win.Id = presentation?.WindowId;
        ((IView)win).ViewModel = viewModel;

        // A missing attribute counts as owned, matching the default of owning the active window.
        if (presentation is null || presentation.Owned)
        {
            // With an OwnerId the matching window is used, falling back to the active window when
            // none matches; without an OwnerId the active window is used directly. The
            // null-forgiving operator only silences the compiler, so owner can still be null.
            var owner =
                (String.IsNullOrEmpty(presentation?.OwnerId)
                    ? Application.Current!.GetActiveWindow()
                    : Application.Current.Windows.OfType<Window>()
                        .FirstOrDefault(it => AsWindowView(it)?.Id == presentation.OwnerId)
                    ?? Application.Current.GetActiveWindow())!;

            // Climbs the Owner chain past windows already in the Closed state, so the new window
            // is attached to a live ancestor; it stops at null, leaving the window unowned.
            while (owner is not null && AsWindowView(owner) is { ViewState: ViewState.Closed })
            {
                owner = owner.Owner;
            }

            win.Owner = owner;
        }

        if (win is IPlacementReferenceTarget placementReferenceTarget)
        {
            // Computed from the owner chosen above; with no owner the reference is null.
            var placementReference = ResolvePlacementReference(win.Owner);
            placementReferenceTarget.SetPlacementReference(placementReference);
        }

        // ViewHandle is recorded so CloseWindow can find this window without scanning every open
        // window.
        viewModel.Metadata.Presentation = presentation;
        viewModel.Metadata.ViewHandle = win;

        // Modal display requires an attribute whose Modal is true; a missing attribute falls to
        // the non-modal branch.
        if (presentation?.Modal ?? false)
        {
            win.ShowDialog();
        }
        else
        {
            win.Show();
        }

        return Task.FromResult(true);
    }

    private Task<bool> CloseWindow(IViewModel viewModel, Type viewType, CancellationToken ct)
    {
        // The stored handle wins; otherwise the open windows are scanned for the one whose view
        // holds this exact view model instance.
        var win = viewModel.Metadata.ViewHandle as IWindowView
                  ?? Application.Current.Windows.OfType<Window>().Select(AsWindowView).FirstOrDefault(it =>
                      (it as IView)?.ViewModel == viewModel);

        if (win is null)
        {
            Logger.LogWarning("Unable to close {TypeName} -- window not found", viewType.FullName);
            // A window that cannot be found yields false; the view model is not released in that
            // case.
            return Task.FromResult(false);
        }

        // The window is closed and disposed before its view model is released, and the owner is
        // activated last so focus returns to it.
        win.Close();
        (win as IDisposable)?.Dispose();

        viewModel.Release();

        win.Owner?.Activate();

        return Task.FromResult(true);
    }

    private async Task<bool> ShowUserControl(ViewRequest request, Type viewType, CancellationToken ct)
    {
        // An already cancelled request returns false before any state is touched.
        if (ct.IsCancellationRequested)
        {
            return false;
        }

        var viewModel = request.ViewModel;

        var presentation = FindUserControlPresentation(viewType, request.Options);

        if (presentation is null)
        {
            Logger.LogWarning("{TypeName} -- {PresentationAttribute} not found", viewType.FullName,
                nameof(ContentPresentationAttribute));
        }

        // Right-frame requests get a new id that supersedes older ones; other presentations get 0,
        // which every later currency check accepts.
        var presentationRequestId = BeginTaggedPresentationRequest(presentation);

        // Each such check returns false without side effects when the token is cancelled or a
        // newer right-frame request or close has advanced the id.
        if (ct.IsCancellationRequested || !IsCurrentTaggedPresentationRequest(presentation, presentationRequestId))
        {
            return false;
        }

        // With a WindowId the window carrying that Id is targeted, otherwise the active window; a
        // window view that is not a FrameworkElement makes the Cast throw.
        var win =
            (!String.IsNullOrEmpty(presentation?.WindowId)
                ? Application
                    .Current.Windows.OfType<Window>()
                    .Select(AsWindowView)
                    .Where(it => it?.Id == presentation.WindowId)
                    .Cast<FrameworkElement>()
                    .FirstOrDefault()
                : Application.Current!.GetActiveWindow());

        if (win is null)
        {
            // When no target window exists but the presentation names a window view model type,
            // that window is opened first and then assumed to be the active window.
            if (presentation?.WindowViewModelType is not null)
            {
                await Execute(new ViewModelRequest(presentation.WindowViewModelType), ct);

                // The await above lets other requests run, so currency is checked again before the
                // result is used.
                if (ct.IsCancellationRequested || !IsCurrentTaggedPresentationRequest(presentation, presentationRequestId))
                {
                    return false;
                }

                win = Application.Current!.GetActiveWindow();
            }
        }

        if (win is null)
        {
            Logger.LogError("Unable to show {TypeName} -- window not found", viewType.FullName);
            return false;
        }

        // The target window is searched first; otherwise the root visuals of all live HwndSources
        // except the target are searched, so a container in another window or root can still be
        // found.
        var contentControl =
            ViewDef.FindViewContainer<ContentControl>(win, presentation?.ContentId)
            ?? (PresentationSource.CurrentSources.OfType<HwndSource>().Where(it => !it.IsDisposed)
                .Select(it => it.RootVisual)
                .OfType<FrameworkElement>()
                .Where(it => it != win)
                .Select(it => ViewDef.FindViewContainer<ContentControl>(it, presentation?.ContentId))
                .FirstOrDefault(it => it is not null));

        if (contentControl is null)
        {
            Logger.LogError("Unable to show {TypeName} -- content control ({ContentId}) not found", viewType.FullName,
                presentation?.ContentId);
            return false;
        }

        viewModel.Metadata.Presentation = presentation;

        if (ct.IsCancellationRequested || !IsCurrentTaggedPresentationRequest(presentation, presentationRequestId))
        {
            return false;
        }

        // Side-bar width changes are switched on for the right frame; CloseUserControl switches
        // them back off.
        UpdateSideBarAvailability(presentation, true);

        // A binder type on the presentation means a fresh binder instance is resolved for every
        // request.
        var viewModelBinder = presentation?.BinderType != null
            ? (IViewModelBinder) serviceFactory.GetRequiredService(presentation.BinderType)
            : null;

        if (viewModelBinder is not null)
        {
            // When the current content is already a view the binder accepts, that view is reused:
            // the view model's old binder is disposed and replaced by the new one.
            if (contentControl.Content is IView view && viewModelBinder.Bind(view, viewModel))
            {
                viewModel.Metadata.Binder?.Dispose();
                viewModel.Metadata.Binder = viewModelBinder;

                // A request that was superseded while binding undoes its binder and releases the
                // view model, leaving the reused view as it was.
                if (ct.IsCancellationRequested || !IsCurrentTaggedPresentationRequest(presentation, presentationRequestId))
                {
                    viewModel.Metadata.Binder.Dispose();
                    viewModel.Metadata.Binder = null;
                    viewModel.Release();

                    return false;
                }

                Logger.LogDebug("Attached {AttachedTypeName} to {TypeName} using {BinderTypeName}",
                    viewModel.GetType(), view.GetType().Name, viewModelBinder.GetType().Name);

                return true;
            }
        }

        // Reached when there is no binder or the binder rejected the existing content; the cast
        // throws if the service does not implement IUserControlView.
        var newView = (IUserControlView) serviceFactory.GetRequiredService(viewType);

        // With a binder the new view replaces the content, but the previous content is kept so it
        // can be restored if the request turns out stale.
        if (viewModelBinder is not null && viewModelBinder.Bind(newView, viewModel))
        {
            viewModel.Metadata.Binder?.Dispose();
            viewModel.Metadata.Binder = viewModelBinder;
            var previousContent = contentControl.Content;
            contentControl.Content = newView;

            // On cancel or supersede, the previous content goes back, the binder and view model
            // are released, and the new view is disposed.
            if (ct.IsCancellationRequested || !IsCurrentTaggedPresentationRequest(presentation, presentationRequestId))
            {
                contentControl.Content = previousContent;
                viewModel.Metadata.Binder.Dispose();
                viewModel.Metadata.Binder = null;
                viewModel.Release();

                (newView as IDisposable)?.Dispose();
                return false;
            }

            (previousContent as IDisposable)?.Dispose();
            (previousContent as IView)?.ViewModel?.Release();

            // The previous content and its view model are disposed and released only after the
            // request is known to be current, because rollback needs them intact.
            Logger.LogDebug("Attached {AttachedTypeName} to {TypeName} using {BinderTypeName}",
                viewModel.GetType(), newView.GetType().Name, viewModelBinder.GetType().Name);

            return true;
        }

        ((IView)newView).ViewModel = viewModel;
        // Recording ViewHandle lets CloseUserControl find this view directly instead of searching
        // every window's containers.
        viewModel.Metadata.ViewHandle = newView;
        var oldContent = contentControl.Content;
        contentControl.Content = newView;

        // Rollback undoes every change made above in reverse: content, view model link, handle,
        // then disposal and release.
        if (ct.IsCancellationRequested || !IsCurrentTaggedPresentationRequest(presentation, presentationRequestId))
        {
            contentControl.Content = oldContent;
            ((IView)newView).ViewModel = null;
            viewModel.Metadata.ViewHandle = null;
            (newView as IDisposable)?.Dispose();
            viewModel.Release();

            return false;
        }

        (oldContent as IDisposable)?.Dispose();
        (oldContent as IView)?.ViewModel?.Release();

        return true;
    }

    /// <summary>
    /// Only right-frame presentations are tracked; 0 marks the request as untracked.
    /// </summary>
    private long BeginTaggedPresentationRequest(ContentPresentationAttribute? presentation)
    {
        if (!IsRightFramePresentation(presentation))
        {
            return 0;
        }

        return AdvanceTaggedPresentationRequest(RightFrameTag);
    }

    /// <summary>
    /// Advancing the id without keeping it makes any right-frame show still in progress fail its
    /// next currency check and abort.
    /// </summary>
    private void InvalidateTaggedPresentationRequest(ContentPresentationAttribute? presentation)
    {
        if (!IsRightFramePresentation(presentation))
        {
            return;
        }

        AdvanceTaggedPresentationRequest(RightFrameTag);
    }

    /// <summary>
    /// One counter serves all tags under one lock. Example: with the counter at 4, a new request
    /// stores 5 under RightFrame, and an older request holding 4 is no longer current.
    /// </summary>
    private long AdvanceTaggedPresentationRequest(string tag)
    {
        lock (taggedPresentationRequestLock)
        {
            var requestId = ++nextTaggedPresentationRequestId;
            taggedPresentationRequestIds[tag] = requestId;
            return requestId;
        }
    }

    private bool IsCurrentTaggedPresentationRequest(ContentPresentationAttribute? presentation, long requestId)
    {
        // Untracked requests (id 0) and non-right-frame presentations always count as current.
        if (requestId is 0 || !IsRightFramePresentation(presentation))
        {
            return true;
        }

        lock (taggedPresentationRequestLock)
        {
            // A missing entry also means not current; once any id is recorded the entry is only
            // ever replaced.
            return taggedPresentationRequestIds.TryGetValue(RightFrameTag, out var currentRequestId) &&
                   currentRequestId == requestId;
        }
    }

    private Task<bool> CloseUserControl(IViewModel viewModel, Type viewType, CancellationToken ct)
    {
        // Invalidating first abandons a pending right-frame show even if this close fails further
        // down.
        var presentation = viewModel.Metadata.Presentation as ContentPresentationAttribute;
        InvalidateTaggedPresentationRequest(presentation);

        // For a binder-bound view model only the binder is disposed and true is returned; the
        // content and view model are left as they are.
        if (viewModel.Metadata.Binder is not null)
        {
            viewModel.Metadata.Binder.Dispose();
            return Task.FromResult(true);
        }

        // The stored handle wins; otherwise each window's container for the same ContentId is
        // checked for a view holding this view model.
        var view = viewModel.Metadata.ViewHandle as IUserControlView
                   ?? Application.Current.Windows.OfType<Window>().Select(it =>
                       ViewDef.FindViewContainer<ContentControl>(it, presentation?.ContentId)?.Content)
                       .OfType<IUserControlView>().FirstOrDefault(it => ((IView)it).ViewModel == viewModel);

        if (view is null)
        {
            Logger.LogError("Unable to close {TypeName} -- view not found", viewType.FullName);
            return Task.FromResult(false);
        }

        // The nearest ancestor ContentControl is the container whose content gets cleared.
        var contentControl = ((FrameworkElement)view).ParentOfType<ContentControl>();

        if (contentControl is null)
        {
            Logger.LogError("Unable to close {TypeName} -- content control ({ContentId}) not found", viewType.FullName,
                presentation?.ContentId);
            return Task.FromResult(false);
        }

        // Runs only after both view and container were found, so a failed close leaves side-bar
        // width changes disabled.
        UpdateSideBarAvailability(presentation, false);

        // The content is detached before it is disposed, and the view model is released last.
        var content = contentControl.Content as IDisposable;

        contentControl.Content = null;

        if (content is not null)
        {
            content.Dispose();
        }

        viewModel.Release();

        return Task.FromResult(true);
    }

    /// <summary>
    /// With one attribute or none, the first one (or null) is returned directly; ranking only
    /// happens when several attributes exist.
    /// </summary>
    private ContentPresentationAttribute? FindUserControlPresentation(Type viewType, IViewPresenterOptions? options = null)
    {
        var presentations = GetViewPresentations(viewType, options).OfType<ContentPresentationAttribute>().ToArray();

        if (presentations.Length > 1)
        {
            // When any attribute names a window, only window-bound attributes are ranked;
            // ContentId-only attributes are then considered only through the final first-attribute
            // fallback.
            var windowPresentations =
                presentations.Where(it => !String.IsNullOrEmpty(it.WindowId)).ToArray();

            if (windowPresentations.Length is not 0)
            {
                // Example: attributes for windows A and B with B active returns B's attribute; if
                // neither A nor B is active, the first whose window is open wins.
                var activeWindowId = AsWindowView(Application.Current.GetActiveWindow())?.Id;

                if (!String.IsNullOrEmpty(activeWindowId))
                {
                    var activeWindowPresentation =
                        windowPresentations.FirstOrDefault(it => it.WindowId == activeWindowId);

                    if (activeWindowPresentation is not null)
                    {
                        return activeWindowPresentation;
                    }
                }

                // Windows without an Id are filtered out, so w.Id below is never read on a null
                // entry.
                var windows = Application.Current.Windows.OfType<Window>().Select(AsWindowView).Where(it =>
                    !String.IsNullOrEmpty(it?.Id)).ToArray();

                var matchingWindowPresentation =
                    windowPresentations.FirstOrDefault(it => windows.Any(w => w.Id == it.WindowId));

                if (matchingWindowPresentation is not null)
                {
                    return matchingWindowPresentation;
                }
            }
            else
            {
                // Without window-bound attributes the choice is by ContentId: a container in the
                // active window first, then one in any live root.
                var contentPresentations =
                    presentations.Where(it => !String.IsNullOrEmpty(it.ContentId)).ToArray();

                if (contentPresentations.Length is not 0)
                {
                    var activeWindow = Application.Current.GetActiveWindow();

                    if (activeWindow is not null)
                    {
                        var activeContentPresentation = contentPresentations.FirstOrDefault(it =>
                            ViewDef.FindViewContainer<ContentControl>(activeWindow, it.ContentId) is not null);

                        if (activeContentPresentation is not null)
                        {
                            return activeContentPresentation;
                        }
                    }

                    var roots = PresentationSource.CurrentSources.OfType<HwndSource>()
                        .Where(it => !it.IsDisposed)
                        .Select(it => it.RootVisual)
                        .OfType<FrameworkElement>().ToArray();

                    var matchingPresentation = contentPresentations.FirstOrDefault(it => roots.Any(r =>
                        ViewDef.FindViewContainer<ContentControl>(r, it.ContentId) is not null));

                    if (matchingPresentation is not null)
                    {
                        return matchingPresentation;
                    }
                }
            }
        }

        // Falls back to the first declared attribute, or null when the view type has none.
        return presentations.FirstOrDefault();
    }

    private void UpdateSideBarAvailability(ContentPresentationAttribute? presentation, bool enabled)
    {
        // Keyed on ContentId only, so a presentation tagged RightFrame under another ContentId
        // does not toggle side-bar width.
        if (presentation?.ContentId != RightFrameContentId)
        {
            return;
        }

        // Does nothing when no MainViewModel is in the store.
        var mainViewModel = ViewModelStore.OfType<MainViewModel>().FirstOrDefault();

        if (mainViewModel is null)
        {
            return;
        }

        mainViewModel.CanChangeSideBarWidth = enabled;
    }

    private static bool IsRightFramePresentation(ContentPresentationAttribute? presentation)
    {
        // Either the tag or the right-frame ContentId is enough for a presentation to be tracked.
        return presentation?.Tag == RightFrameTag || presentation?.ContentId == RightFrameContentId;
    }

    private static IWindowView? AsWindowView(Window? window)
    {
        // A window is matched in three ways in order: the window itself, its direct Content, or
        // the first descendant Telerik WindowBase implementing IWindowView; a null window gives
        // null.
        return window as IWindowView
               ?? (window as ContentControl)?.Content as IWindowView
               ?? window?.ChildrenOfType<Telerik.Windows.Controls.WindowBase>(true).OfType<IWindowView>()
                   .FirstOrDefault();
    }

    private static FrameworkElement? ResolvePlacementReference(Window? owner)
    {
        // If the owner window is already a placement target, use it directly.
        if (AsWindowView(owner) is { } ownerView &&
            ownerView is FrameworkElement self &&
            self.IsVisible &&
            HeadlessToolWindowPlacement.IsTrackedOwner(ownerView.Id))
        {
            // The owner is used only when it is visible and its Id is a tracked placement owner.
            return self;
        }

        // Otherwise visible descendant windows with a tracked, non-empty Id are candidates; a null
        // owner yields null.
        var candidates = owner?.ChildrenOfType<Telerik.Windows.Controls.WindowBase>(true)
            .Select(it => new { Element = (FrameworkElement)it, WindowView = it as IWindowView })
            .Where(it => it.Element.IsVisible &&
                         !String.IsNullOrEmpty(it.WindowView?.Id) &&
                         HeadlessToolWindowPlacement.IsTrackedOwner(it.WindowView!.Id))
            .ToArray();

        // A candidate holding keyboard focus is preferred, else the last one in tree order.
        return candidates?.FirstOrDefault(it => it.Element.IsKeyboardFocusWithin || it.Element.IsFocused)?.Element ??
               candidates?.LastOrDefault()?.Element;
    }

    /// <summary>
    /// Both constants identify the right frame, and IsRightFramePresentation accepts either one.
    /// </summary>
    private const string RightFrameTag = "RightFrame";
    private const string RightFrameContentId = "NavigationView.NavRightView";

    /// <summary>
    /// Guards the request-id dictionary and counter, which can be reached from more than one
    /// thread.
    /// </summary>
    private readonly Lock taggedPresentationRequestLock = new();
    private readonly Dictionary<string, long> taggedPresentationRequestIds = [];
    /// <summary>
    /// Starts at 0, so the first issued id is 1 and 0 stays free for untracked requests.
    /// </summary>
    private long nextTaggedPresentationRequestId;
    private readonly IServiceFactory serviceFactory;
}
