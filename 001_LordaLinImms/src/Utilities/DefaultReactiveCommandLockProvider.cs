/*
 * Publishes a shared busy flag while newly created view models settle. Each creation takes a
 * pending lock that is held until that view model reaches Appeared or later, is removed from the
 * store, or ten seconds pass. Pending locks are kept per view model behind one lock object, and a
 * running count drives the observable: it emits true on the first lock and false when the last one
 * is released. Removal from the store completes every pending lock for that view model, which ends
 * its wait early. On timeout a warning is logged, and the view model is released when there is no
 * user session.
 */
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

public sealed class DefaultReactiveCommandLockProvider : IReactiveCommandLockProvider
{
    /// <summary>
    /// Upper bound on how long one creation can hold the flag.
    /// </summary>
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

    private readonly Microsoft.Extensions.Logging.ILogger logger = Logging.GetLogger<DefaultReactiveCommandLockProvider>();
    private readonly Lock stateLock = new();
    /// <summary>
    /// Keyed by reference, so view models that override equality still get separate entries; a list
    /// allows more than one pending lock per instance.
    /// </summary>
    private readonly Dictionary<IViewModel, List<PendingViewModelLock>> pendingLocks = new(ReferenceEqualityComparer<IViewModel>.Instance);
    /// <summary>
    /// Starts false, so subscribers see unlocked until the first creation.
    /// </summary>
    private readonly BehaviorSubject<bool> subject = new(false);
    private int activeLocks;

    public DefaultReactiveCommandLockProvider(IViewModelFactory viewModelFactory, IViewModelStore viewModelStore, IHasUserSession hasUserSession)
    {
        ArgumentNullException.ThrowIfNull(viewModelFactory);
        ArgumentNullException.ThrowIfNull(viewModelStore);
        ArgumentNullException.ThrowIfNull(hasUserSession);

        viewModelStore.ViewModelRemoved += (_, args) => CompletePendingLocks(args.ViewModel);
        // The finally pairs every acquire with one release, so the count cannot stay raised after
        // a wait, log or release call throws.
        viewModelFactory.ViewModelCreated += async (_, args) =>
        {
            PendingViewModelLock pendingLock = AcquireLock(args.ViewModel);
            try
            {
                if (await WaitUntilViewModelAppearedOrRemoved(args.ViewModel, pendingLock, Timeout))
                    return;

                logger.LogWarning("Timeout reached waiting for: {ViewModel}:{Id} [{ViewState}]", args.ViewModel.GetType().Name, args.ViewModel.Metadata.Id, args.ViewModel.Metadata.ViewState);
                if (hasUserSession.UserSession == null)
                    args.ViewModel.Release();
            }
            finally
            {
                ReleaseLock(args.ViewModel, pendingLock);
            }
        };
    }

    public IObservable<bool> Locked => subject;

    private PendingViewModelLock AcquireLock(IViewModel viewModel)
    {
        PendingViewModelLock pendingLock = new();
        using (stateLock.EnterScope())
        {
            if (!pendingLocks.TryGetValue(viewModel, out List<PendingViewModelLock>? locks))
            {
                locks = [];
                pendingLocks.Add(viewModel, locks);
            }

            locks.Add(pendingLock);
            activeLocks++;
            // Only the change from zero to one emits, so overlapping creations do not repeat true.
            if (activeLocks == 1)
                subject.OnNext(true);
        }

        return pendingLock;
    }

    private void ReleaseLock(IViewModel viewModel, PendingViewModelLock pendingLock)
    {
        using (stateLock.EnterScope())
        {
            if (pendingLocks.TryGetValue(viewModel, out List<PendingViewModelLock>? locks))
            {
                locks.Remove(pendingLock);
                if (locks.Count == 0)
                    pendingLocks.Remove(viewModel);
            }

            activeLocks--;
            // Only the change from one to zero emits false; two overlapping creations emit true
            // once, then false once after both finish.
            if (activeLocks == 0)
                subject.OnNext(false);
        }
    }

    private void CompletePendingLocks(IViewModel viewModel)
    {
        List<PendingViewModelLock> locksToComplete;
        using (stateLock.EnterScope())
        {
            if (!pendingLocks.TryGetValue(viewModel, out List<PendingViewModelLock>? locks))
                return;

            // Copied under the lock and completed outside it, so a ReleaseLock that runs meanwhile
            // cannot change the list being enumerated.
            locksToComplete = locks.ToList();
        }

        foreach (PendingViewModelLock pendingLock in locksToComplete)
        {
            pendingLock.MarkRemoved();
        }
    }

    private static async Task<bool> WaitUntilViewModelAppearedOrRemoved(
        IViewModel viewModel,
        PendingViewModelLock pendingLock,
        TimeSpan timeout)
    {
        // Asynchronous continuations keep the awaiting code off the thread that raises
        // ViewStateChanged or completes a removal.
        TaskCompletionSource<bool> tcs = new(TaskCreationOptions.RunContinuationsAsynchronously);

        void ViewStateChanged(object? sender, ViewStateChangedEventArgs args)
        {
            // Any state at or beyond Appeared ends the wait.
            if (args.ViewState >= ViewState.Appeared)
                tcs.TrySetResult(true);
        }

        try
        {
            viewModel.ViewStateChanged += ViewStateChanged;
            Task timeoutTask = Task.Delay(timeout);
            Task completedTask = await Task.WhenAny(tcs.Task, pendingLock.Removed, timeoutTask);
            // True when appearance or removal finished first; the delay task keeps running after
            // that.
            return completedTask != timeoutTask;
        }
        finally
        {
            viewModel.ViewStateChanged -= ViewStateChanged;
        }
    }

    private sealed class ReferenceEqualityComparer<T> : IEqualityComparer<T>
        where T : class
    {
        public static ReferenceEqualityComparer<T> Instance { get; } = new();

        public bool Equals(T? x, T? y)
            => ReferenceEquals(x, y);

        public int GetHashCode(T obj)
            => RuntimeHelpers.GetHashCode(obj);
    }

    private sealed class PendingViewModelLock
    {
        private readonly TaskCompletionSource<bool> removed = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public Task Removed => removed.Task;

        public void MarkRemoved()
            => removed.TrySetResult(true);
    }
}
