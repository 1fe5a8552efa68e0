/*
 * Runs queued jobs in the background, with at most a fixed number at once, and mixes them with
 * one-off actions that must run alone. Enqueue adds jobs and EnqueueAction adds actions. Both call
 * RunQueue, which starts ProcessQueue without awaiting it, and each finished job or action calls
 * RunQueue again, so the queue keeps itself moving. ProcessQueue first tries to start a waiting
 * action and hands out job slots only when no action is waiting or running; an action in turn
 * starts only once no job is running. Two semaphores count the free job slots and the single
 * action slot, and actionLock keeps the action queue consistent with the slot checks.
 */
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Services;

public abstract class QueueService<TJob> : BackgroundService, IQueueService<TJob>
{
    /// <summary>
    /// Size of the job semaphore; RunningTasksCount uses it to turn free slots back into a count of
    /// running jobs.
    /// </summary>
    private readonly int maxConcurrentJobs;
    /// <summary>
    /// Guards every read and change of actions together with the slot checks, so a job slot cannot
    /// be handed out at the same moment an action is queued.
    /// </summary>
    private readonly Lock actionLock = new();
    private readonly ConcurrentQueue<TJob> queue = [];
    /// <summary>
    /// Used as a set of admitted jobs; the stored values are always null.
    /// </summary>
    private readonly ConcurrentDictionary<TJob, object?> running = [];
    private readonly ConcurrentQueue<PendingAction> actions = [];
    /// <summary>
    /// Counts free job slots, from maxConcurrentJobs down to zero. A slot is taken with a
    /// zero-timeout Wait and given back when the job ends or is put back in the queue.
    /// </summary>
    private readonly SemaphoreSlim jobSemaphore;
    /// <summary>
    /// Allows one action at a time; a count of 0 means an action is running, which also stops new
    /// jobs from starting.
    /// </summary>
    private readonly SemaphoreSlim actionSemaphore;

    protected QueueService(int maxConcurrentJobs = 1)
	{
        if (maxConcurrentJobs <= 0)
            throw new ArgumentOutOfRangeException(nameof(maxConcurrentJobs));

        this.maxConcurrentJobs = maxConcurrentJobs;
        jobSemaphore = new SemaphoreSlim(maxConcurrentJobs, maxConcurrentJobs);
        actionSemaphore = new SemaphoreSlim(1, 1);
	}

    public override void Dispose()
    {
        jobSemaphore?.Dispose();
        actionSemaphore?.Dispose();
        base.Dispose();
    }

    protected override void OnServiceStateChanged(ServiceState newState)
    {
        base.OnServiceStateChanged(newState);

        // Jobs loaded in DoStart, and actions queued while starting, only begin once the state is
        // Running, because RunQueue ignores calls before that.
        if (newState == ServiceState.Running && (PendingJobsCount > 0 || HasPendingActions))
            RunQueue();
    }

    protected override async Task DoStart(CancellationToken ct)
    {
        // Clearing first means the queue holds only what LoadQueue returns.
        queue.Clear();
        var loadedQueue = await LoadQueue(ct);
        Logger.LogInformation("Loaded {Length} pending job(s)", loadedQueue.Length);

        // Each loaded job gets its own Queued event, but listeners see one QueueChanged for the
        // whole batch.
        if (loadedQueue.Length > 0)
        {
            foreach (var job in loadedQueue)
            {
                queue.Enqueue(job);
                RaiseJobStateChanged(job, JobState.Queued);
            }
            RaiseQueueChanged();
        }
    }

    protected override Task DoStop(CancellationToken ct)
    {
        // Waits in 10 ms slices until no job or action is running; a cancelled token ends the wait
        // early and leaves the queue and actions untouched.
        while (!SpinWait.SpinUntil(() => RunningTasksCount == 0, 10))
            if (ct.IsCancellationRequested)
                return Task.FromCanceled(ct);

        // Jobs that never started are reported as Canceled before the queue is dropped.
        foreach (var job in queue)
            RaiseJobStateChanged(job, JobState.Canceled);

        queue.Clear();

        // Draining under actionLock keeps this from interleaving with EnqueueAction adding an
        // action.
        using (actionLock.EnterScope())
        {
            while (actions.TryDequeue(out var action))
            {
                // Callers awaiting these actions see a cancelled task; disposing drops each token
                // registration.
                action.SetCanceled(ct);
                action.Dispose();
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns a task that completes when the action has run, carrying its exception or
    /// cancellation. The action waits until no job is running and then runs with nothing else
    /// alongside it.
    /// </summary>
    protected virtual Task EnqueueAction(Func<Task> action, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(action);

        if (ct.IsCancellationRequested)
            return Task.FromCanceled(ct);

        // ScheduleRunQueue is called by the token callback once it cancels the action, so the
        // queue checks again whether jobs may now start.
        var pendingAction = new PendingAction(action, ct, ScheduleRunQueue);

        using (actionLock.EnterScope())
        {
            // The stop check and the enqueue share the lock, so DoStop cannot drain the actions
            // between them.
            if (IsStopping)
            {
                pendingAction.SetCanceled(ct);
                pendingAction.Dispose();
                return pendingAction.Task;
            }

            actions.Enqueue(pendingAction);
        }

        RunQueue();
        return pendingAction.Task;
    }

    /// <summary>
    /// Adds a job unless the service is stopping or an equal job is already queued, by TJob's
    /// default equality; a job that is only running can be queued again.
    /// </summary>
    protected virtual void Enqueue(TJob job)
    {
        if (IsStopping)
            return;

        if (queue.Contains(job))
            return;

        queue.Enqueue(job);

        // RunQueue sits in finally, so a throwing event handler still leaves the new job able to
        // start.
        try
        {
            RaiseQueueChanged();
            RaiseJobStateChanged(job, JobState.Queued);
        }
        finally
        {
            RunQueue();
        }
    }

    protected virtual Task<TJob[]> LoadQueue(CancellationToken ct)
    {
        return Task.FromResult(Array.Empty<TJob>());
    }

    protected virtual Task QueueFinishedRunning()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// ProcessQueue keeps taking slots only while this holds: the service is running and either an
    /// action is waiting or some queued job is accepted by CanProcessJob.
    /// </summary>
    protected virtual bool CanProcessQueue()
    {
        return IsRunning && (HasPendingActions || queue.Any(CanProcessJob));
    }

    /// <summary>
    /// Returning false leaves the job queued; ProcessQueue moves it to the back.
    /// </summary>
    protected virtual bool CanProcessJob(TJob job)
    {
        return true;
    }

    /// <summary>
    /// Does nothing unless the service is Running; otherwise it starts one ProcessQueue pass
    /// without waiting for it. Several passes may overlap, and the semaphores keep them within the
    /// limits.
    /// </summary>
    protected void RunQueue()
    {
        if (!IsRunning)
            return;

        _ = ProcessQueue().RunAndForget(OnUnhandledException);
    }

    /// <summary>
    /// Runs RunQueue on the thread pool, so a token's cancellation callback does not run a queue
    /// pass on the thread that cancelled.
    /// </summary>
    private void ScheduleRunQueue()
    {
        _ = Task.Run(RunQueue).RunAndForget(OnUnhandledException);
    }

    private async Task ProcessQueue()
    {
        // Jobs are considered only when ExecutePendingActions reports that no action is waiting or
        // running.
        if (await ExecutePendingActions())
        {
            // A zero-timeout wait claims a free slot without blocking. The loop ends once every
            // slot is taken, an action is waiting or running, or nothing can be processed.
            while (CanProcessQueue() && TryAcquireJobSlot())
            {
                // Another pass may have emptied the queue after the slot was taken, so the slot
                // goes back.
                if (!queue.TryDequeue(out TJob? job))
                    jobSemaphore.Release();
                else if (!CanProcessJob(job))
                {
                    // A refused job goes to the back of the queue so the next one gets a turn;
                    // CanProcessQueue ends the loop once no queued job is accepted.
                    queue.Enqueue(job);
                    jobSemaphore.Release();
                    RaiseQueueChanged();
                }
                else
                {
                    // A subclass can turn the job away at admission, and it is then handled like a
                    // refused job.
                    if (!TryAdmitJob(job))
                    {
                        queue.Enqueue(job);
                        jobSemaphore.Release();
                        RaiseQueueChanged();
                        continue;
                    }

                    RaiseQueueChanged();

                    // The slot stays held until RunQueuedJobAsync finishes with the job.
                    _ = RunQueuedJobAsync(job).RunAndForget(OnUnhandledException);
                }
            }

            // An action queued while the loop ran gets another chance to start.
            if (HasPendingActions)
                RunQueue();

            // QueueFinishedRunning is the hook for when nothing is pending or the remaining jobs
            // cannot run.
            if (this.IsEmptyOrBlocked())
                await QueueFinishedRunning();
        }
    }

    /// <summary>
    /// The base version always admits and adds the job to running, which RunningJobs and
    /// PendingJobsCount read.
    /// </summary>
    protected virtual bool TryAdmitJob(TJob job)
    {
        running.TryAdd(job, null);
        return true;
    }

    [RequiresUnreferencedCode("Implementations may dynamically load types")]
    private async Task RunQueuedJobAsync(TJob job)
    {
        try
        {
            await Task.Run(() => RunJob(job));
        }
        catch (OperationCanceledException) when (StopToken.IsCancellationRequested)
        {
        }
        finally
        {
            running.TryRemove(job, out _);
            jobSemaphore.Release();
            RaiseQueueChanged();
            RunQueue();
        }
    }

    [RequiresUnreferencedCode("Implementations may dynamically load types")]
    protected abstract Task RunJob(TJob job);

    /// <summary>
    /// Returns true when jobs may start, meaning no action is waiting and none is running. It
    /// starts at most one action per call and then returns false; that action's continuation gives
    /// back the slot and calls RunQueue, so the next action or the jobs follow.
    /// </summary>
    private async Task<bool> ExecutePendingActions()
    {
        // Cancelled actions at the head of the queue are removed first so they do not count as
        // pending and hold back jobs.
        RemoveCompletedPendingActions();

        if (TryAcquireActionSlot())
        {
            bool releaseSemaphore = true;

            try
            {
                while (true)
                {
                    if (!TryDequeuePendingAction(out var action))
                        break;

                    // An action already completed, for example cancelled by its token or by
                    // DoStop, is dropped and the next one is tried.
                    if (!action.TryStart())
                    {
                        action.Dispose();
                        continue;
                    }

                    // The action runs on the thread pool, and its outcome is copied to the
                    // caller's task.
                    _ = Task.Run(action.Action)
                            .ContinueWith(t =>
                            {
                                if (t.IsCompletedSuccessfully)
                                    action.SetResult();
                                else if (t.IsCanceled)
                                    action.SetCanceled();
                                else
                                    action.SetException(GetActionException(t));

                                action.Dispose();
                                actionSemaphore.Release();
                                RunQueue();
                            })
                            .RunAndForget(OnUnhandledException);

                    // The slot now belongs to the running action and is released by its
                    // continuation, not by finally.
                    releaseSemaphore = false;
                    return false;
                }
            }
            finally
            {
                // Reached when every dequeued action was already completed, so the slot is given
                // back.
                if (releaseSemaphore)
                    actionSemaphore.Release();
            }
        }

        // Example: with jobs still running and an action waiting, no slot was taken, so this gives
        // false and no new jobs start.
        return !HasPendingActions && actionSemaphore.CurrentCount == 1;
    }
    
    private void RemoveCompletedPendingActions()
    {
        using (actionLock.EnterScope())
        {
            // Stops at the first action not yet completed; completed ones further back are dropped
            // later through TryStart.
            while (actions.TryPeek(out PendingAction? action) && action.IsCompleted && actions.TryDequeue(out _))
                action.Dispose();
        }
    }

    private bool TryDequeuePendingAction([MaybeNullWhen(false)] out PendingAction action)
    {
        using (actionLock.EnterScope())
            return actions.TryDequeue(out action);
    }

    private bool TryAcquireJobSlot()
    {
        // A job slot is taken only when no action is queued and none holds the action slot, which
        // gives waiting actions priority over new jobs.
        using (actionLock.EnterScope())
            return actions.IsEmpty && actionSemaphore.CurrentCount == 1 && jobSemaphore.Wait(0);
    }

    private bool TryAcquireActionSlot()
    {
        // An action starts only when no job and no other action is running.
        using (actionLock.EnterScope())
            return IsRunning && !actions.IsEmpty && RunningTasksCount == 0 && actionSemaphore.Wait(0);
    }
    
    private bool HasPendingActions
    {
        get
        {
            using (actionLock.EnterScope())
                return !actions.IsEmpty;
        }
    }

    /// <summary>
    /// Links a queued action to the task handed back by EnqueueAction, and cancels that task early
    /// if the token fires before the action starts.
    /// </summary>
    private sealed class PendingAction : IDisposable
    {
        private readonly CancellationToken ct;

        private readonly CancellationTokenRegistration cancellationRegistration;

        private readonly Action? onCanceled;

        public PendingAction(Func<Task> action, CancellationToken ct, Action onCanceled)
        {
            Action = action;
            this.ct = ct;
            this.onCanceled = onCanceled;

            // A token that can never be cancelled needs no registration; disposing the default
            // registration does nothing.
            if (ct.CanBeCanceled)
                cancellationRegistration = ct.Register(static state => ((PendingAction)state!).CancelFromToken(), this);
        }

        /// <summary>
        /// Continuations run asynchronously, so completing this task does not run awaiting code
        /// inline under actionLock or in the queue's continuation.
        /// </summary>
        private TaskCompletionSource<bool> Completion { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public Func<Task> Action { get; }
        public Task Task => Completion.Task;
        public bool IsCompleted => Completion.Task.IsCompleted;
        
        /// <summary>
        /// Dropping the registration first means a cancel that arrives after this point no longer
        /// affects an action about to run.
        /// </summary>
        public bool TryStart()
        {
            cancellationRegistration.Dispose();

            if (ct.IsCancellationRequested)
            {
                SetCanceled(ct);
                return false;
            }

            return !Completion.Task.IsCompleted;
        }

        public void SetResult()
        {
            Completion.TrySetResult(true);
        }

        public bool SetCanceled(CancellationToken cancellationToken = default)
        {
            return Completion.TrySetCanceled(cancellationToken);
        }

        public void SetException(Exception exception)
        {
            Completion.TrySetException(exception);
        }
        
        public void Dispose()
        {
            cancellationRegistration.Dispose();
        }

        /// <summary>
        /// Only the call that actually completes the task triggers onCanceled.
        /// </summary>
        private void CancelFromToken()
        {
            if (SetCanceled(ct))
                onCanceled?.Invoke();
        }
    }

    /// <summary>
    /// A single inner exception is unwrapped so the caller sees the action's own exception, and
    /// several are kept in the AggregateException. Without an exception, the task status is
    /// reported instead.
    /// </summary>
    private static Exception GetActionException(Task task)
    {
        if (task.Exception == null)
            return new InvalidOperationException(task.Status.ToString());

        return task.Exception.InnerExceptions.Count == 1
            ? task.Exception.InnerExceptions[0]
            : task.Exception;
    }

    protected void RaiseJobStateChanged(TJob job, JobState state, Exception? e = null)
    {
        RaiseJobStateChanged(new JobEventArgs<TJob>(job, state, e));
    }

    protected void RaiseJobStateChanged(JobEventArgs<TJob> args)
    {
        JobStateChanged?.Invoke(this, args);
    }

    protected void RaiseQueueChanged()
    {
        QueueChanged?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler<EventArgs>? QueueChanged;
    public event EventHandler<JobEventArgs<TJob>>? JobStateChanged;

    public IEnumerable<TJob> QueuedJobs => queue;
    public IEnumerable<TJob> RunningJobs => running.Keys;
    /// <summary>
    /// Running jobs plus one while an action holds its slot. Example: a limit of 3 with 1 free slot
    /// and an action running gives 3 - 1 + 1 = 3.
    /// </summary>
    private int RunningTasksCount => maxConcurrentJobs - jobSemaphore.CurrentCount + (1 - actionSemaphore.CurrentCount);

    /// <summary>
    /// Takes the larger of the slot-based count and the number of distinct queued or running jobs,
    /// so an action in progress also keeps the queue from reading as empty.
    /// </summary>
    public int PendingJobsCount => Math.Max(RunningTasksCount, QueuedJobs.Concat(RunningJobs).Distinct().Count());

    /// <summary>
    /// True when jobs are queued but nothing runs and none can start, for example when
    /// CanProcessJob refuses every queued job.
    /// </summary>
    public bool IsQueueBlocked => RunningTasksCount == 0 && running.IsEmpty && !queue.IsEmpty && !CanProcessQueue();
}

public static class QueueServiceExtensions
{
    public static bool IsEmptyOrBlocked<TJob>(this IQueueService<TJob> queueService)
    {
        ArgumentNullException.ThrowIfNull(queueService);
        return queueService.PendingJobsCount == 0 || queueService.IsQueueBlocked;
    }

    /// <summary>
    /// Completes once the predicate holds, checked now and again on each QueueChanged.
    /// </summary>
    public static Task WhenQueue<TJob>(this IQueueService<TJob> queueService, Predicate<IQueueService<TJob>> predicate, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(queueService);
        ArgumentNullException.ThrowIfNull(predicate);

        if (predicate(queueService))
            return Task.CompletedTask;

        if (ct.IsCancellationRequested)
            return Task.FromCanceled(ct);

        EventTaskSubscription<EventHandler<EventArgs>, EventArgs> subscription = new(
            handler => queueService.QueueChanged += handler,
            handler => queueService.QueueChanged -= handler,
            action => (sender, args) =>
            {
                if (predicate(queueService))
                    action(args);
            });

        // Checked again after subscribing, so a change between the first check and the
        // subscription is not missed.
        if (predicate(queueService))
        {
            subscription.Dispose();
            return Task.CompletedTask;
        }

        ct.Register(subscription.Dispose);
        return subscription.Task;
    }

    public static Task WhenQueueIsEmpty<TJob>(this IQueueService<TJob> queueService, CancellationToken ct = default)
    {
        return WhenQueue(queueService, it => it.PendingJobsCount == 0, ct);
    }

    public static Task WhenQueueIsBlocked<TJob>(this IQueueService<TJob> queueService, CancellationToken ct = default)
    {
        return WhenQueue(queueService, it => it.IsQueueBlocked, ct);
    }

    public static Task WhenQueueIsEmptyOrBlocked<TJob>(this IQueueService<TJob> queueService, CancellationToken ct = default)
    {
        return WhenQueue(queueService, it => IsEmptyOrBlocked(it), ct);
    }

    /// <summary>
    /// Waits only for future events; a job already in the wanted state does not complete the task.
    /// </summary>
    public static Task<JobEventArgs<TJob>> WhenJobState<TJob>(this IQueueService<TJob> queueService, Predicate<JobEventArgs<TJob>> predicate, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(queueService);
        ArgumentNullException.ThrowIfNull(predicate);

        EventTaskSubscription<EventHandler<JobEventArgs<TJob>>, JobEventArgs<TJob>> subscription = new(
            handler => queueService.JobStateChanged += handler,
            handler => queueService.JobStateChanged -= handler,
            action => (sender, args) =>
            {
                if (predicate(args))
                    action(args);
            });

        ct.Register(subscription.Dispose);
        return subscription.Task;
    }
}
