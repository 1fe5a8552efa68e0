/*
 * Coordinates startup navigation for a view: it restores the last screen, waits until the view has
 * appeared, posts a view-appeared event on the event bus once, then waits for initial URI routing,
 * shows any pending session message and runs the static data sync check. Home screen requests made
 * before the view appears are queued and later flushed, and concurrent callers share one
 * completion task for that flush. Every flag is read and written under one lock. An owned
 * cancellation source stops in-flight work on Dispose. OnViewCreated starts the sequence, and it
 * stays parked until OnViewAppeared opens the gate.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.AppRouter;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels
{
    internal sealed class NavigationStartupCoordinator : IDisposable
    {
        /// <summary>
        /// Every dependency is required. The delegates are invoked on each use, so the navigation
        /// point and view state are sampled live rather than captured once.
        /// </summary>
        public NavigationStartupCoordinator(
            IEventBus eventBus,
            IAppUriRouterService appUriRouterService,
            IHasUserSession hasUserSession,
            IStaticDataLastSyncChecker staticDataLastSyncChecker,
            IViewModelNavigator navigator,
            IRecentScreenManager recentScreenManager,
            Func<NavigationPoint> getCurrentNavigationPoint,
            Func<bool> isViewAppeared,
            Func<BaseScreenParameter, CancellationToken, Task> displayRestoredScreen,
            DisplayHomeScreenHandler displayHomeScreen)
        {
            this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
            this.appUriRouterService = appUriRouterService ?? throw new ArgumentNullException(nameof(appUriRouterService));
            this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
            this.staticDataLastSyncChecker = staticDataLastSyncChecker ?? throw new ArgumentNullException(nameof(staticDataLastSyncChecker));
            this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
            this.recentScreenManager = recentScreenManager ?? throw new ArgumentNullException(nameof(recentScreenManager));
            this.getCurrentNavigationPoint = getCurrentNavigationPoint ?? throw new ArgumentNullException(nameof(getCurrentNavigationPoint));
            this.isViewAppeared = isViewAppeared ?? throw new ArgumentNullException(nameof(isViewAppeared));
            this.displayRestoredScreen = displayRestoredScreen ?? throw new ArgumentNullException(nameof(displayRestoredScreen));
            this.displayHomeScreen = displayHomeScreen ?? throw new ArgumentNullException(nameof(displayHomeScreen));
        }

        /// <summary>
        /// Starts the launch sequence at most once. Repeat calls, and calls after Dispose, return
        /// without doing anything. The token is read under the lock so it cannot come from a source
        /// that Dispose has already disposed.
        /// </summary>
        public void OnViewCreated()
        {
            CancellationToken ct;
            lock (stateLock)
            {
                if (hasStarted || isDisposed)
                {
                    return;
                }
                hasStarted = true;
                ct = ownCancellation.Token;
            }

            RunLaunchStartupSequenceAsync(ct).RunAndForget();
        }

        /// <summary>
        /// TrySetResult opens the gate awaited by the launch sequence, and repeat calls leave it
        /// unchanged. Only one follow-up runs. A queued home screen is flushed first, and that
        /// flush posts the event itself. Otherwise the event is posted if a restored screen asked
        /// for it, or if the navigation point is still Beginning.
        /// </summary>
        public void OnViewAppeared()
        {
            navigationViewAppeared.TrySetResult();

            bool shouldFlushPending;
            bool shouldPostNavigationView;
            lock (stateLock)
            {
                shouldFlushPending = hasPendingHomeScreenDisplayRequest;
                shouldPostNavigationView = hasPendingNavigationViewAppearedEvent;
            }

            if (shouldFlushPending)
            {
                EnsurePendingHomeScreenDisplayAsync().RunAndForget();
            }
            else if (shouldPostNavigationView)
            {
                PostNavigationViewAppearedEventAsync().RunAndForget();
            }
            else if (getCurrentNavigationPoint() == NavigationPoint.Beginning)
            {
                PostNavigationViewAppearedEventAsync().RunAndForget();
            }
        }

        /// <summary>
        /// The view state is sampled before taking the lock. The screen is shown at once only if
        /// the view has appeared and no flush is pending or running. For example, a call before the
        /// view appears only sets the pending flag, and OnViewAppeared or the launch sequence shows
        /// it later.
        /// </summary>
        public void RequestHomeScreenDisplay()
        {
            bool viewAppeared = isViewAppeared();
            bool queued;

            lock (stateLock)
            {
                if (isDisposed)
                {
                    return;
                }

                queued = !viewAppeared || hasPendingHomeScreenDisplayRequest || isFlushingPendingHomeScreenDisplayRequest;
                if (queued)
                {
                    hasPendingHomeScreenDisplayRequest = true;
                    // A finished completion from an earlier flush is dropped, so
                    // EnsurePendingHomeScreenDisplayAsync starts a new flush instead of handing
                    // back the finished task.
                    if (pendingHomeScreenDisplayCompletion?.Task.IsCompleted ?? false)
                    {
                        pendingHomeScreenDisplayCompletion = null;
                    }
                }
            }

            if (!queued)
            {
                // Passes false, where the queued flush path passes true.
                displayHomeScreen(false, GetCancellationToken()).RunAndForget();
            }
            else if (viewAppeared)
            {
                EnsurePendingHomeScreenDisplayAsync().RunAndForget();
            }
        }

        /// <summary>
        /// Marks the event as owed. If the view has not appeared yet, the completion flow returns
        /// early and the flag waits for OnViewAppeared or the launch sequence.
        /// </summary>
        public async Task OnRestoredScreenDisplayedAsync()
        {
            lock (stateLock)
            {
                hasPendingNavigationViewAppearedEvent = true;
            }

            await CompleteNavigationViewAppearedFlowAsync();
        }

        /// <summary>
        /// Safe to call more than once. The pending completion is snapshotted under the lock and
        /// then canceled, so anyone awaiting a flush does not hang. The source is disposed only
        /// after Cancel.
        /// </summary>
        public void Dispose()
        {
            TaskCompletionSource? completion;
            lock (stateLock)
            {
                if (isDisposed)
                {
                    return;
                }
                isDisposed = true;
                completion = pendingHomeScreenDisplayCompletion;
            }

            ownCancellation.Cancel();
            completion?.TrySetCanceled(new CancellationToken(true));
            ownCancellation.Dispose();
        }

        /// <summary>
        /// The restore runs only away from Beginning and only when a last screen parameter exists.
        /// After the gate opens, posting the event again returns the same task, because posting is
        /// done once. A cancellation is swallowed only when it comes from this token. Any other
        /// exception reaches RunAndForget.
        /// </summary>
        private async Task RunLaunchStartupSequenceAsync(CancellationToken ct)
        {
            try
            {
                if (getCurrentNavigationPoint() != NavigationPoint.Beginning)
                {
                    BaseScreenParameter? restoredParameter = recentScreenManager.GetLast();
                    if (restoredParameter != null)
                    {
                        await displayRestoredScreen(restoredParameter, ct);
                    }
                }

                await navigationViewAppeared.Task.WaitAsync(ct);

                await CompleteNavigationViewAppearedFlowAsync();
                await PostNavigationViewAppearedEventAsync();
                await appUriRouterService.WaitForInitialRoutingAsync(ct);
                await DisplayPendingSessionMessageAsync(ct);
                await staticDataLastSyncChecker.Check(ct);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
            }
        }

        private async Task DisplayPendingSessionMessageAsync(CancellationToken ct)
        {
            // Whitespace-only messages count as no message.
            string? pendingSessionMessage = hasUserSession.UserSession?.Message;
            if (string.IsNullOrWhiteSpace(pendingSessionMessage))
            {
                return;
            }

            // The message is removed from the session store before navigating, so it is shown once
            // even if the later await is canceled.
            hasUserSession.UserSession!.Store.Remove("Message");
            var session = await navigator.NavigateMessage(
                new MessageViewModel.Parameter
                {
                    MessageText = pendingSessionMessage,
                },
                ct: ct);
            if (session != null)
            {
                // Waiting for the message result delays the static data sync check until the
                // message is finished with.
                await session.Result.WaitAsync(ct);
            }
        }

        /// <summary>
        /// Shows the queued home screen with true. The cancellation check after the await stops a
        /// disposed coordinator from clearing state or posting the event.
        /// </summary>
        private async Task FlushPendingHomeScreenDisplayRequestAsync()
        {
            CancellationToken ct = GetCancellationToken();
            try
            {
                await displayHomeScreen(true, ct);
                ct.ThrowIfCancellationRequested();

                lock (stateLock)
                {
                    hasPendingHomeScreenDisplayRequest = false;
                    if (isDisposed)
                    {
                        // The pending flag is cleared even when disposed, but the event is skipped
                        // in that case.
                        return;
                    }
                }

                await PostNavigationViewAppearedEventAsync();
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
            }
            finally
            {
                // Runs on every path, exceptions included, so a failed flush does not leave later
                // requests treated as in-flight forever.
                lock (stateLock)
                {
                    isFlushingPendingHomeScreenDisplayRequest = false;
                }
            }
        }

        /// <summary>
        /// Does nothing until the view reports that it has appeared.
        /// </summary>
        private async Task CompleteNavigationViewAppearedFlowAsync()
        {
            if (!isViewAppeared())
            {
                return;
            }

            bool shouldDisplayPending;
            bool shouldPostNavigationView;
            lock (stateLock)
            {
                shouldDisplayPending = hasPendingHomeScreenDisplayRequest || isFlushingPendingHomeScreenDisplayRequest;
                shouldPostNavigationView = hasPendingNavigationViewAppearedEvent;
            }

            if (shouldDisplayPending)
            {
                // A queued or running flush takes precedence, and it posts the event on
                // completion, so posting here as well is skipped.
                await EnsurePendingHomeScreenDisplayAsync();
                return;
            }

            if (shouldPostNavigationView || getCurrentNavigationPoint() == NavigationPoint.Beginning)
            {
                await PostNavigationViewAppearedEventAsync();
            }
        }

        /// <summary>
        /// Deduplicates flushes. While a completion exists, every caller gets its task. The
        /// in-flight flag is set under the lock before the flush starts, so concurrent requests see
        /// it and queue instead of showing the screen directly.
        /// </summary>
        private Task EnsurePendingHomeScreenDisplayAsync()
        {
            TaskCompletionSource? completion;
            lock (stateLock)
            {
                if (isDisposed)
                {
                    return Task.CompletedTask;
                }

                if (!hasPendingHomeScreenDisplayRequest && !isFlushingPendingHomeScreenDisplayRequest)
                {
                    return Task.CompletedTask;
                }

                if (pendingHomeScreenDisplayCompletion != null)
                {
                    return pendingHomeScreenDisplayCompletion.Task;
                }

                // RunContinuationsAsynchronously keeps awaiters from running inline inside
                // TrySetResult.
                completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                pendingHomeScreenDisplayCompletion = completion;
                isFlushingPendingHomeScreenDisplayRequest = true;
            }

            CompletePendingHomeScreenDisplayAsync(completion).RunAndForget();
            return completion.Task;
        }

        /// <summary>
        /// Forwards the flush outcome to the shared completion. The flush swallows its own
        /// cancellation, so after Dispose this usually completes with a result unless Dispose has
        /// already canceled it.
        /// </summary>
        private async Task CompletePendingHomeScreenDisplayAsync(TaskCompletionSource completion)
        {
            try
            {
                await FlushPendingHomeScreenDisplayRequestAsync();
                completion.TrySetResult();
            }
            catch (Exception ex)
            {
                completion.TrySetException(ex);
            }
        }

        /// <summary>
        /// Posts the event at most once, and later calls return the original post task. The owed
        /// flag is cleared first, even when disposed, so it is not retried.
        /// </summary>
        private Task PostNavigationViewAppearedEventAsync()
        {
            lock (stateLock)
            {
                hasPendingNavigationViewAppearedEvent = false;
                if (isDisposed)
                {
                    return Task.CompletedTask;
                }

                if (hasPostedNavigationViewAppearedEvent)
                {
                    // Non-null because it is assigned under the same lock that sets the posted
                    // flag.
                    return navigationViewAppearedEventCompletion!;
                }

                hasPostedNavigationViewAppearedEvent = true;
                navigationViewAppearedEventCompletion = eventBus.Post(new NavigationViewAppearedEvent());
                return navigationViewAppearedEventCompletion;
            }
        }

        /// <summary>
        /// After Dispose this returns an already-canceled token instead of touching the disposed
        /// source.
        /// </summary>
        private CancellationToken GetCancellationToken()
        {
            lock (stateLock)
            {
                return isDisposed
                    ? new CancellationToken(true)
                    : ownCancellation.Token;
            }
        }

        private readonly IEventBus eventBus;
        private readonly IAppUriRouterService appUriRouterService;
        private readonly IHasUserSession hasUserSession;
        private readonly IStaticDataLastSyncChecker staticDataLastSyncChecker;
        private readonly IViewModelNavigator navigator;
        private readonly IRecentScreenManager recentScreenManager;
        private readonly Func<NavigationPoint> getCurrentNavigationPoint;
        private readonly Func<bool> isViewAppeared;
        private readonly Func<BaseScreenParameter, CancellationToken, Task> displayRestoredScreen;
        private readonly DisplayHomeScreenHandler displayHomeScreen;
        private readonly Lock stateLock = new();
        /// <summary>
        /// Gate opened by OnViewAppeared. The launch sequence waits on it before doing anything
        /// visible after the restore.
        /// </summary>
        private readonly TaskCompletionSource navigationViewAppeared = new(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly CancellationTokenSource ownCancellation = new();
        private Task? navigationViewAppearedEventCompletion;
        /// <summary>
        /// Shared by every caller awaiting the current flush. It stays set after completion until a
        /// new request replaces it.
        /// </summary>
        private TaskCompletionSource? pendingHomeScreenDisplayCompletion;
        private bool hasStarted;
        private bool isDisposed;
        /// <summary>
        /// True from the moment a flush is scheduled until that flush's finally block runs.
        /// </summary>
        private bool isFlushingPendingHomeScreenDisplayRequest;
        private bool hasPendingHomeScreenDisplayRequest;
        private bool hasPendingNavigationViewAppearedEvent;
        private bool hasPostedNavigationViewAppearedEvent;
    }
}
