/*
 * Stores server update jobs with their serialized snapshots in the local database and runs them
 * through a network queue. Each job's stored status decides what happens to it: it is committed to
 * the server, rolled back or discarded. Jobs are ordered by shared dependencies: FindDependencies
 * and FindDependent compare dependency sets and creation times, and CanProcessJob, CommitJob,
 * RollbackJob and DiscardJob use the results to postpone a job or cascade to other jobs. Failures
 * are saved as Error or Conflict with attempt counters, and CanRetry caps how often a job is
 * committed again. Before/after activities recorded around the network commit and the attempt save
 * let the next startup find a job that was in flight during an unclean exit. That job stays
 * blocked until a user-initiated sync retries it.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Text.Json;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Sentry;
using JobState = LordaLin.Imms.Services.JobState;

namespace LordaLin.Imms.Actions.Queue;

using EntityState = Microsoft.EntityFrameworkCore.EntityState;

/// <summary>
/// The base queue supplies QueuedJobs, PendingJobsCount, Enqueue, EnqueueAction and the hooks
/// overridden here. appRunDiagnostics is optional. When it is null, TryGetCrashLoopBlockedJobId
/// always returns false, so no job is ever crash-loop blocked.
/// </summary>
public sealed class ServerUpdateQueueService(
    IServiceFactory serviceFactory,
    IDataActionExecutor dataActionExecutor,
    IServerUpdateSnapshotSerializer snapshotSerializer,
    INetworkStatusMonitor networkStatusMonitor,
    INetworkActionExecutor networkActionExecutor,
    IEventBus eventBus,
    IBackgroundMonitor backgroundMonitor,
    IAppRunDiagnostics? appRunDiagnostics = null
) : NetworkServerQueueService<ServerUpdateJob>(networkStatusMonitor, networkActionExecutor, eventBus, backgroundMonitor), IServerUpdateQueueService {
    /// <summary>
    /// Built from the same factory and executors as this service. DoStart starts it and DoStop
    /// stops it. It runs the follow-up updates once the queue is drained, and it processes
    /// rolled-back jobs and some failed jobs.
    /// </summary>
    private readonly ServerUpdateJobErrorProcessor serverUpdateJobErrorProcessor = new(serviceFactory, networkActionExecutor, dataActionExecutor);
    /// <summary>
    /// Used after a successful commit to refresh entities, and after a failure that is saved with
    /// Conflict status.
    /// </summary>
    private readonly ServerConflictProcessor serverConflictProcessor = new(serviceFactory, networkActionExecutor, dataActionExecutor);
    /// <summary>
    /// CanRetry compares Attempts against this limit. ApplyJobAttempt raises Attempts for every
    /// saved outcome, not only for failures. For example, a Queued job with 20 attempts is rolled
    /// back by RunJob instead of being committed.
    /// </summary>
    public static readonly int MaxRetryAttempts = 20;
    /// <summary>
    /// Conflicts only grows when a failure is saved as Conflict, so the third conflict makes
    /// CanRetry false and the job is rolled back.
    /// </summary>
    public static readonly int MaxConflictRetryAttempts = 3;

    /// <summary>
    /// Written as the event type of every queue activity. TryGetQueueJobId only reads job ids from
    /// activities of this type.
    /// </summary>
    private const string QueueJobEventType = "QueueJob";
    /// <summary>
    /// The six Before/After names are persisted immediately instead of throttled, as
    /// IsImmediateQueueActivity shows. TryGetCrashLoopBlockedJobId matches them in pairs; a Before
    /// with no matching After in the previous run marks that job as in flight at exit.
    /// </summary>
    private const string BeforeNetworkCommitActivityName = "ServerUpdateQueueService.CommitJob.BeforeNetworkCommit";
    private const string AfterNetworkCommitActivityName = "ServerUpdateQueueService.CommitJob.AfterNetworkCommit";
    /// <summary>
    /// The enqueue pair is persisted immediately, but TryGetCrashLoopBlockedJobId does not use it
    /// to find crash-loop candidates.
    /// </summary>
    private const string BeforeEnqueueActivityName = "ServerUpdateQueueService.ActivateQueuedJob.BeforeEnqueue";
    private const string AfterEnqueueActivityName = "ServerUpdateQueueService.ActivateQueuedJob.AfterEnqueue";
    /// <summary>
    /// This pair brackets the save of the Committed status in OnJobFinished, so a crash after the
    /// network commit but before that save is also detected.
    /// </summary>
    private const string BeforeSaveAttemptActivityName = "ServerUpdateQueueService.OnJobFinished.BeforeSaveAttempt";
    private const string AfterSaveAttemptActivityName = "ServerUpdateQueueService.OnJobFinished.AfterSaveAttempt";
    /// <summary>
    /// This text doubles as a marker. IsCrashLoopBlockedJob and the database query in
    /// LoadPersistedCrashLoopBlockedJobsForUserSyncAsync compare ErrorMessage to it exactly, so
    /// jobs stored with any other wording are not treated as blocked.
    /// </summary>
    private const string CrashLoopBlockedErrorMessage =
        "The previous app run stopped while sending this update. Review the sync error and retry manually when ready.";
    /// <summary>
    /// Compared with ordinal equality against the trimmed body of an HTTP 409 response. On a match,
    /// a user-sync retry of a device transit creation counts as already applied and is completed
    /// instead of failed.
    /// </summary>
    private const string AlreadyAppliedDeviceTransitConflictMessage = "Could not perform action. Refresh the data and try again.";
    /// <summary>
    /// Upper bound on how long a user-sync recovery waits for a busy queue to empty or block before
    /// it gives up.
    /// </summary>
    private static readonly TimeSpan UserSyncRecoveryQueueSettleDelay = TimeSpan.FromMilliseconds(250);
    /// <summary>
    /// Shared by all instances and keyed by action type. It also caches a null property for types
    /// without FormData, so reflection runs once per type.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, CachedFormDataProperty> formDataPropertyCache = new();
    /// <summary>
    /// Holds jobs with a pending Retry call. OnJobFailed does not re-enqueue them automatically,
    /// and OnJobRetry removes them. Every access locks the set itself.
    /// </summary>
    private readonly HashSet<ServerUpdateJob> manualRetryJobs = [];
    private readonly Lock userSyncCrashLoopRetryJobIdsLock = new();
    /// <summary>
    /// Ids of jobs being retried by a user-initiated sync. While an id is present, CanProcessJob
    /// lets the crash-loop-blocked job run, and OnJobFailed restores the block instead of saving a
    /// normal failure. Keying by Id makes the mark hold for any instance with that Id, including
    /// one loaded from the database.
    /// </summary>
    private readonly HashSet<long> userSyncCrashLoopRetryJobIds = [];

    /// <summary>
    /// Read by CanProcessJob to decide, together with LastError, whether Error and Conflict jobs
    /// may run again.
    /// </summary>
    public ServerUpdateQueueErrorPolicy ErrorPolicy { get; set; }

    /// <summary>
    /// The cause of the latest failure. It is cleared after a save, an activation, a successful
    /// commit, a rollback request and a retry, and OnNetworkAvailable clears it when the error is
    /// recoverable.
    /// </summary>
    private Exception? lastError;

    /// <summary>
    /// Reads and writes go through Volatile, so event handlers and queue callbacks see the latest
    /// value without taking a lock.
    /// </summary>
    public Exception? LastError {
        get => Volatile.Read(ref lastError);
        private set => Volatile.Write(ref lastError, value);
    }

    /// <summary>
    /// When true, jobs that have used up their retries are reported through LogFailedJob.
    /// </summary>
    public bool LogDiscardedJobs { get; set; }

    /// <summary>
    /// Only the crash-loop marker prevents an automatic retry here. The attempt and conflict limits
    /// are checked separately by CanRetry.
    /// </summary>
    public static bool CanRetryAutomatically(ServerUpdateJob job) {
        ArgumentNullException.ThrowIfNull(job);

        return !IsCrashLoopBlockedJob(job);
    }

    /// <summary>
    /// A user-initiated sync also requires a status that CommitJob would act on. For example, a job
    /// in Rollback status returns false even without the marker.
    /// </summary>
    public static bool CanRetryFromUserInitiatedSync(ServerUpdateJob job) {
        ArgumentNullException.ThrowIfNull(job);

        return !IsCrashLoopBlockedJob(job) && job.Status is ServerUpdateStatus.Queued or ServerUpdateStatus.Error or ServerUpdateStatus.Conflict;
    }

    /// <summary>
    /// The in-memory retry state from any earlier run is cleared first. The error processor is
    /// started and its persisted rollback refreshes are enqueued before the base queue starts.
    /// </summary>
    protected override async Task DoStart(CancellationToken ct) {
        LastError = null;

        lock (manualRetryJobs)
            manualRetryJobs.Clear();

        using (userSyncCrashLoopRetryJobIdsLock.EnterScope())
            userSyncCrashLoopRetryJobIds.Clear();

        await serverUpdateJobErrorProcessor.StartAsync(ct);
        await serverUpdateJobErrorProcessor.EnqueuePersistedRollbackRefreshesAsync(ct);

        await base.DoStart(ct);

        // If the base start left jobs pending, this returns without doing anything, and
        // QueueFinishedRunning runs the follow-ups once the queue is drained.
        await RunQueuedUpdatesIfServerQueueDrained();
    }

    protected override async Task DoStop(CancellationToken ct) {
        await serverUpdateJobErrorProcessor.StopAsync(ct);

        await base.DoStop(ct);
    }

    /// <summary>
    /// Saves the job in its own data context and only then activates it. The job therefore enters
    /// the queue with a database Id, and its payload can be found when the job runs.
    /// </summary>
    public async Task<ServerUpdateJob> Enqueue<TAction, TSnapshot>(
        TSnapshot snapshot,
        IEnumerable<IServerUpdateDependency>? dependencies = null,
        Action<ServerUpdateJob>? configure = null,
        CancellationToken ct = default
    ) where TAction : IServerUpdateAction<TSnapshot> where TSnapshot : IServerUpdateSnapshot {
        ArgumentNullException.ThrowIfNull(snapshot);
        EnsureNotDisposed();

        var job = await dataActionExecutor.Run(async (dc, ct) => await SaveQueuedJob<TAction, TSnapshot>(dc, snapshot, dependencies, configure, ct), ct);
        ActivateQueuedJob(job, snapshot);

        return job;
    }

    /// <summary>
    /// Uses the caller's data context, so SaveChanges also writes whatever else that context is
    /// tracking. This method does not enqueue the job; the caller must call ActivateQueuedJob
    /// afterwards.
    /// </summary>
    public async Task<ServerUpdateJob> SaveQueuedJob<TAction, TSnapshot>(
        DataContext dc,
        TSnapshot snapshot,
        IEnumerable<IServerUpdateDependency>? dependencies = null,
        Action<ServerUpdateJob>? configure = null,
        CancellationToken ct = default
    ) where TAction : IServerUpdateAction<TSnapshot> where TSnapshot : IServerUpdateSnapshot {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(snapshot);
        EnsureNotDisposed();

        var stopwatch = Stopwatch.StartNew();
        var job = await BuildQueuedJob<TAction, TSnapshot>(snapshot, dependencies, configure, ct);

        Logger.LogInformation("Job[#{Id}]: {Type} built for queue save. Strategy={Strategy}, DependencyCount={DependencyCount}",
            job.Id,
            job.Type,
            job.Strategy,
            job.Dependencies?.Count ?? 0);
        DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, $"{nameof(ServerUpdateQueueService)}.{nameof(SaveQueuedJob)}", "BeforeSaveChanges");
        RecordQueueActivity($"{nameof(ServerUpdateQueueService)}.SaveQueuedJob.BeforeSaveChanges", job);
        // The Id that the next log line reports is assigned by this save. AddIfDetachedAsync adds
        // the job together with its payload and dependencies.
        await dc.AddIfDetachedAsync(job, ct);
        await dc.SaveChangesAsync(ct);
        Logger.LogInformation("Job[#{Id}]: {Type} saved to queue. Strategy={Strategy}, DependencyCount={DependencyCount}, Elapsed={ElapsedMs} ms",
            job.Id,
            job.Type,
            job.Strategy,
            job.Dependencies?.Count ?? 0,
            stopwatch.ElapsedMilliseconds);
        DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, $"{nameof(ServerUpdateQueueService)}.{nameof(SaveQueuedJob)}", "AfterSaveChanges");
        RecordQueueActivity($"{nameof(ServerUpdateQueueService)}.SaveQueuedJob.AfterSaveChanges", job);
        // Detaching lets the job object live on in the queue without being tied to this context.
        // Dropping the payload means the serialized snapshot is not kept in memory; LoadAction
        // reads it back from the database.
        ReleaseSavedQueuedJob(dc, job);
        LastError = null;

        return job;
    }

    /// <summary>
    /// The job must already be saved. The Commit callback set by BindSnapshot looks up the stored
    /// payload by job, and LoadAction needs that payload when the job runs.
    /// </summary>
    public void ActivateQueuedJob<TSnapshot>(ServerUpdateJob job, TSnapshot snapshot) where TSnapshot : IServerUpdateSnapshot {
        ArgumentNullException.ThrowIfNull(job);
        ArgumentNullException.ThrowIfNull(snapshot);
        EnsureNotDisposed();

        RaiseJobStateChanged(job, JobState.New);

        Logger.LogInformation("Job[#{Id}]: {Type} --> Created", job.Id, job.Type);
        DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, $"{nameof(ServerUpdateQueueService)}.{nameof(ActivateQueuedJob)}", "Created");
        RecordQueueActivity($"{nameof(ServerUpdateQueueService)}.ActivateQueuedJob.Created", job, JobState.New);

        LogSnapshot(job, snapshot);

        LastError = null;

        // Binding happens before Enqueue, so a snapshot that commits changes writes them back to
        // this job's stored payload.
        BindSnapshot(job, snapshot);

        DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, $"{nameof(ServerUpdateQueueService)}.{nameof(ActivateQueuedJob)}", "BeforeEnqueue");
        RecordQueueActivity(BeforeEnqueueActivityName, job);
        Enqueue(job);

        Logger.LogInformation("Job[#{Id}]: {Type} enqueued for processing. Status={Status}, Strategy={Strategy}", job.Id, job.Type, job.Status, job.Strategy);
        DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, $"{nameof(ServerUpdateQueueService)}.{nameof(ActivateQueuedJob)}", "AfterEnqueue");
        RecordQueueActivity(AfterEnqueueActivityName, job, JobState.Queued);

    }

    /// <summary>
    /// Returns true only if a crash-loop-blocked job was actually requeued for retry. A queue that
    /// is still busy after the settle wait, or one with no blocked job, returns false.
    /// </summary>
    public async Task<bool> RetryCrashLoopBlockedJobsFromUserSyncAsync(CancellationToken ct = default) {
        ct.ThrowIfCancellationRequested();
        EnsureNotDisposed();

        if (!IsQueueBlocked && PendingJobsCount > 0) {
            // The linked source is cancelled after the race, which stops whichever of the two
            // waits did not finish. Cancelling the caller's token still ends both waits.
            using var settleCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            await Task.WhenAny(
                this.WhenQueueIsEmptyOrBlocked(settleCts.Token),
                Task.Delay(UserSyncRecoveryQueueSettleDelay, settleCts.Token)
            );
            settleCts.Cancel();
            ct.ThrowIfCancellationRequested();
            // Still busy after the settle delay: no retry is attempted, so it cannot compete with
            // jobs already running.
            if (!IsQueueBlocked && PendingJobsCount > 0)
                return false;
        }

        // The ids of jobs already in memory are passed to the database query so their persisted
        // copies are left out. DistinctBy on Id removes any overlap that remains, and jobs already
        // under a user-sync retry are skipped in both sources.
        var queuedJobs = QueuedJobs.ToArray();
        var queuedJobIds = queuedJobs.Select(it => it.Id).ToHashSet();
        var queuedCrashLoopBlockedJobs = queuedJobs
            .Where(it => IsCrashLoopBlockedJob(it) && !IsUserSyncCrashLoopRetry(it))
            .ToArray();
        var persistedCrashLoopBlockedJobs = (await LoadPersistedCrashLoopBlockedJobsForUserSyncAsync(queuedJobIds, ct))
            .Where(it => !IsUserSyncCrashLoopRetry(it));

        var job = FindCrashLoopBlockedJobForUserSync(queuedCrashLoopBlockedJobs.Concat(persistedCrashLoopBlockedJobs).DistinctBy(it => it.Id).ToArray());
        if (job == null)
            return false;

        if (Logger.IsEnabled(LogLevel.Information)) {
            Logger.LogInformation("Job[#{Id}]: {Type} crash-loop retry requested by user-initiated sync", job.Id, job.Type);
        }

        return await RetryCrashLoopBlockedJobFromUserSyncAsync(job, ct);
    }

    /// <summary>
    /// The snapshot is serialized into a new payload. Type stores the action's full type name,
    /// which LoadAction later resolves with Type.GetType. Strategy comes from the action's
    /// attribute, or Default when the attribute is missing. Created and Updated share one local
    /// timestamp, and configure runs last so it can override any of these values.
    /// </summary>
    private async Task<ServerUpdateJob> BuildQueuedJob<TAction, TSnapshot>(
        TSnapshot snapshot,
        IEnumerable<IServerUpdateDependency>? dependencies,
        Action<ServerUpdateJob>? configure,
        CancellationToken ct
    ) where TAction : IServerUpdateAction<TSnapshot> where TSnapshot : IServerUpdateSnapshot {
        var payload = new ServerUpdatePayload();
        await payload.SaveSnapshot(snapshot, snapshotSerializer, ct);

        var actionType = typeof(TAction);
        var actionAttribute = actionType.GetCustomAttributes<ServerUpdateActionAttribute>(true)
            .FirstOrDefault();
        var now = DateTime.Now;

        var job = new ServerUpdateJob {
            Type = actionType.GetFullName(true),
            Description = snapshot.Description,
            Status = ServerUpdateStatus.Queued,
            Created = now,
            Updated = now,
            Payload = payload,
            Dependencies = dependencies?.Select(it => new ServerUpdateDependency {
                Type = it.Type,
                Name = it.Name,
                Reference = it.Reference
            }).ToObservableHashSet(),
            Strategy = actionAttribute?.UpdateStrategy ?? ServerUpdateStrategy.Default
        };
        configure?.Invoke(job);

        return job;
    }

    /// <summary>
    /// Dependencies are copied to an array before detaching, so the loop does not iterate the job's
    /// own collection while entities change state.
    /// </summary>
    private static void ReleaseSavedQueuedJob(DataContext dc, ServerUpdateJob job) {
        var payload = job.Payload;
        var dependencies = job.Dependencies?.ToArray();

        DetachIfTracked(dc, job);

        if (payload != null)
            DetachIfTracked(dc, payload);

        if (dependencies != null)
            foreach (var dependency in dependencies) {
                DetachIfTracked(dc, dependency);
            }

        job.Payload = null;
    }

    /// <summary>
    /// Only entries the context tracks are changed; entities that are already detached are left as
    /// they are.
    /// </summary>
    private static void DetachIfTracked<TEntity>(DataContext dc, TEntity entity) where TEntity : class {
        var entry = dc.Entry(entity);
        if (entry.State != EntityState.Detached)
            entry.State = EntityState.Detached;
    }

    /// <summary>
    /// Throws when the job cannot execute. The job is added to manualRetryJobs before the action is
    /// queued, so a failure of that job while the retry waits does not also re-enqueue it
    /// automatically.
    /// </summary>
    public Task Retry(ServerUpdateJob job) {
        ArgumentNullException.ThrowIfNull(job);
        if (!job.CanExecute)
            throw new ArgumentException($"Invalid job state: {job.Status}", nameof(job));
        EnsureNotDisposed();
        lock (manualRetryJobs) manualRetryJobs.Add(job);
        return this.EnqueueAction(() => OnJobRetry(job));
    }

    /// <summary>
    /// The work runs as a queue action, not inline. With rollback set, RollbackJob runs in
    /// discarding mode; otherwise DiscardJob skips the action's rollback and calls its Discard.
    /// </summary>
    public Task Discard(ServerUpdateJob job, bool rollback = true) {
        ArgumentNullException.ThrowIfNull(job);
        if (!job.CanExecute)
            throw new ArgumentException($"Invalid job state: {job.Status}", nameof(job));

        EnsureNotDisposed();
        return this.EnqueueAction(async () => {
            if (rollback)
                await RollbackJob(job, true);
            else
                await DiscardJob(job);
            RaiseQueueChanged();
        });
    }

    /// <summary>
    /// Rejects entity id 0. The reference is the invariant-culture decimal text, so 42 is matched
    /// as "42". The matched jobs stay queued with DiscardRollback status, which RunJob later sends
    /// to RollbackJob in discarding mode. Returns how many jobs were marked.
    /// </summary>
    public async Task<int> MarkQueuedJobsForDiscardRollback(Type entityType, long entityId, CancellationToken ct = default) {
        ArgumentNullException.ThrowIfNull(entityType);
        if (entityId == 0)
            throw new ArgumentOutOfRangeException(nameof(entityId));

        EnsureNotDisposed();

        var typeName = entityType.GetFullName(true);
        var reference = entityId.ToString(CultureInfo.InvariantCulture);
        // Matches Entity dependencies by type and id. Transitive dependencies match on any name
        // or reference, because && binds tighter than or in the pattern. Oldest jobs first.
        var jobs = QueuedJobs
            .Where(job => job.CanExecute && job.Dependencies.Any(dependency => dependency.Type is ServerUpdateDependencyType.Entity or ServerUpdateDependencyType.Transitive
                                                                             && dependency.Name == typeName
                                                                             && dependency.Reference == reference))
            .OrderBy(job => job.Created)
            .ToArray();

        // Marking sets the status on the in-memory queue instances and saves them in one data
        // context.
        await MarkJobs(jobs, ServerUpdateStatus.DiscardRollback, ct);
        return jobs.Length;
    }

    /// <summary>
    /// Reads the payloads of jobs in the same six unfinished statuses that LoadQueue uses, without
    /// tracking them. A snapshot that fails to load is logged and skipped, and the other snapshots
    /// are still collected.
    /// </summary>
    [RequiresUnreferencedCode("Uses reflection to access FormData property on action types")]
    public Task<IReadOnlyCollection<byte[]>> GetUploadQueueFileDigestsAsync(CancellationToken ct = default) {
        return dataActionExecutor.Run<IReadOnlyCollection<byte[]>>(async (dc, ct) => {
            await using var _ = dc.EnterStopTokenScope(ct);

            var payloads = await dc.Set<ServerUpdatePayload>()
                .Include(it => it.Job)
                .Where(it => it.Job != null && (it.Job.Status == ServerUpdateStatus.Queued ||
                                                it.Job.Status == ServerUpdateStatus.Error ||
                                                it.Job.Status == ServerUpdateStatus.Conflict ||
                                                it.Job.Status == ServerUpdateStatus.Rollback ||
                                                it.Job.Status == ServerUpdateStatus.Discard ||
                                                it.Job.Status == ServerUpdateStatus.DiscardRollback))
                .AsNoTracking()
                .ToListAsync(ct);

            if (payloads.Count == 0)
                return Array.Empty<byte[]>();

            // Byte arrays compare by reference by default. The structural comparer makes two
            // arrays with the same bytes count as one digest.
            var digests = new HashSet<byte[]>(StructuralEqualityComparer<byte[]>.Default);
            foreach (var payload in payloads) {
                try {
                    var snapshot = await payload.LoadSnapshot(snapshotSerializer, ct);
                    CollectUploadFileDigests(snapshot, digests);
                }
                catch (Exception e) {
                    Logger.LogWarning(e, "Failed to load snapshot for job {JobId}", payload.JobId);
                }
            }

            return digests.Count == 0
                ? Array.Empty<byte[]>()
                : digests.ToArray();
        }, ct);
    }

    /// <summary>
    /// Loads executable and pending-outcome jobs, with their dependencies, oldest update first.
    /// Before the queue gets them, one job may be re-marked as crash-loop blocked based on the
    /// previous app run's activities.
    /// </summary>
    protected override async Task<ServerUpdateJob[]> LoadQueue(CancellationToken ct) {
        var jobs = await dataActionExecutor.Run(async (dc, ct) => await dc.Set<ServerUpdateJob>()
            .Include(it => it.Dependencies)
            .Where(it => it.Status == ServerUpdateStatus.Queued ||
                         it.Status == ServerUpdateStatus.Error ||
                         it.Status == ServerUpdateStatus.Conflict ||
                         it.Status == ServerUpdateStatus.Rollback ||
                         it.Status == ServerUpdateStatus.Discard ||
                         it.Status == ServerUpdateStatus.DiscardRollback)
            .OrderBy(it => it.Updated)
            .AsNoTracking()
            .ToArrayAsync(ct), ct);

        // The blocked job is changed in this array as well as in the database, so the queue starts
        // with its Conflict status and marker.
        await MarkCrashLoopBlockedJob(jobs, ct);
        return jobs;
    }

    /// <summary>
    /// Jobs without a key are added and keyed jobs are updated. A concurrency failure is retried on
    /// a freshly read row that gets only the status, message and counters. If the row no longer
    /// exists, nothing is saved and no error is raised.
    /// </summary>
    private Task SaveJob(ServerUpdateJob job, CancellationToken ct = default) {
        return dataActionExecutor.Run(async (dc, ct2) => {
            if (!dc.Entry(job).IsKeySet)
                await dc.AddIfDetachedAsync(job, ct2);
            else
                dc.Update(job);

            try {
                await dc.SaveChangesAsync(ct2);
            }
            catch (DbUpdateConcurrencyException) {
                await dataActionExecutor.Run(async (dc2, ct3) => {
                    var savedJob = await dc2.Set<ServerUpdateJob>().FirstOrDefaultAsync(it => it.Id == job.Id, ct3);
                    if (savedJob == null)
                        return;

                    savedJob.Updated = DateTime.Now;
                    savedJob.Status = job.Status;
                    savedJob.ErrorMessage = job.ErrorMessage;
                    savedJob.Attempts = job.Attempts;
                    savedJob.Conflicts = job.Conflicts;

                    await dc2.SaveChangesAsync(ct3);
                }, ct2);
            }
        }, ct);
    }

    /// <summary>
    /// Applies the attempt to the in-memory job first, so the queue sees the new status even before
    /// the save finishes.
    /// </summary>
    private Task SaveJobAttempt(ServerUpdateJob job, ServerUpdateStatus status, string? errorMessage = null, CancellationToken ct = default) {
        ApplyJobAttempt(job, status, errorMessage);
        return SaveJob(job, ct);
    }

    /// <summary>
    /// Attempts grows for every outcome, Conflicts only for Conflict. For example, Attempts 2 and
    /// Conflicts 1 failing with Conflict become 3 and 2.
    /// </summary>
    private static void ApplyJobAttempt(ServerUpdateJob job, ServerUpdateStatus status, string? errorMessage = null) {
        job.Updated = DateTime.Now;
        job.Status = status;
        job.ErrorMessage = errorMessage;
        job.Attempts++;

        if (status == ServerUpdateStatus.Conflict) {
            job.Conflicts++;
        }
    }

    /// <summary>
    /// An empty collection returns without opening a data context. The status is set on the same
    /// instances that the queue holds.
    /// </summary>
    private Task MarkJobs(ICollection<ServerUpdateJob> jobs, ServerUpdateStatus status, CancellationToken ct = default) {
        if (jobs.Count == 0)
            return Task.CompletedTask;

        return dataActionExecutor.Run(async (dc, ct) => {
            foreach (var job in jobs) {
                job.Status = status;

                if (!dc.Entry(job).IsKeySet)
                    dc.AddIfDetached(job);
                else
                    dc.Update(job);
            }

            await dc.SaveChangesAsync(ct);
        }, ct);
    }

    /// <summary>
    /// Throws when no payload row exists for the job, so this only works after SaveQueuedJob has
    /// saved the job.
    /// </summary>
    private async Task SaveSnapshot(ServerUpdateJob job, IServerUpdateSnapshot snapshot, CancellationToken ct) {
        await dataActionExecutor.Run(async (dc, ct2) => {
            var payload = await dc.Set<ServerUpdatePayload>()
                .FirstOrDefaultAsync(it => it.Job == job, ct2);

            if (payload == null)
                throw new InvalidOperationException("payload not found");

            await payload.SaveSnapshot(snapshot, snapshotSerializer, ct2);
            await dc.SaveChangesAsync(ct2);
        }, ct);
    }

    /// <summary>
    /// Only snapshots that implement the bindings interface get a Commit callback. The closure
    /// captures this job and this snapshot.
    /// </summary>
    private void BindSnapshot(ServerUpdateJob job, IServerUpdateSnapshot snapshot) {
        if (snapshot is IServerUpdateSnapshotBindings bindings) {
            bindings.Commit = ct => SaveSnapshot(job, snapshot, ct);
        }
    }

    /// <summary>
    /// Type.GetType is called with throwOnError, so a stored type name that no longer resolves
    /// throws, and the commit, rollback or discard that called it fails. A missing payload also
    /// throws.
    /// </summary>
    [RequiresUnreferencedCode("Server update action types are dynamically loaded from stored type names")]
    private async Task<IServerUpdateAction> LoadAction(ServerUpdateJob job) {
        var stopwatch = Stopwatch.StartNew();

        Logger.LogInformation("Job[#{Id}]: {Type} loading server update action. Status={Status}, Attempts={Attempts}, Conflicts={Conflicts}",
            job.Id,
            job.Type,
            job.Status,
            job.Attempts,
            job.Conflicts);
        DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, $"{nameof(ServerUpdateQueueService)}.{nameof(LoadAction)}", "Start");

        var type = Type.GetType(job.Type, true)!;
        var action = (IServerUpdateAction)serviceFactory.GetRequiredService(type);

        var payload = await dataActionExecutor.Run(async (dc, ct) => await dc.Set<ServerUpdatePayload>()
            .AsNoTracking()
            .FirstOrDefaultAsync(it => it.Job == job, ct), StopToken)
            ?? throw new InvalidOperationException("payload not found");

        action.Snapshot = await payload.LoadSnapshot(snapshotSerializer, StopToken);
        Logger.LogInformation("Job[#{Id}]: {Type} loaded server update snapshot. SnapshotType={SnapshotType}, Elapsed={ElapsedMs} ms",
            job.Id,
            job.Type,
            action.Snapshot?.GetType().GetFullName(true),
            stopwatch.ElapsedMilliseconds);
        DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, $"{nameof(ServerUpdateQueueService)}.{nameof(LoadAction)}", "AfterSnapshotLoad");
        BindSnapshot(job, action.Snapshot);

        return action;
    }

    /// <summary>
    /// Loads all payloads in one query. Unlike LoadAction, a job without a payload is skipped
    /// silently instead of causing an error.
    /// </summary>
    private async Task<IList<IServerUpdateAction>> LoadActions(IEnumerable<ServerUpdateJob> jobs) {
        var payloads = await dataActionExecutor.Run(async (dc, ct) => await dc.Set<ServerUpdatePayload>()
            .AsNoTracking()
            .Where(it => jobs.GetIds().Contains(it.JobId))
            .ToDictionaryAsync(it => it.JobId, it => it, ct), StopToken);

        var actions = new List<IServerUpdateAction>();
        foreach (var job in jobs) {
            if (!payloads.TryGetValue(job.Id, out var payload))
                continue;

            var type = Type.GetType(job.Type, true)!;
            var action = (IServerUpdateAction)serviceFactory.GetRequiredService(type);

            action.Snapshot = await payload.LoadSnapshot(snapshotSerializer, StopToken);
            BindSnapshot(job, action.Snapshot);
            actions.Add(action);
        }

        return actions;
    }

    protected override Task QueueFinishedRunning() {
        return RunQueuedUpdatesIfServerQueueDrained();
    }

    /// <summary>
    /// Starts the follow-ups only when the service is running, the server is reachable, nothing is
    /// pending and the app is in the foreground. The task is fire-and-forget, so its exceptions go
    /// to the global handler.
    /// </summary>
    protected override void OnNetworkStatusChanged(object? sender, NetworkStatusEventArgs e) {
        base.OnNetworkStatusChanged(sender, e);

        if (IsRunning && e.IsServerConnectionReady() && PendingJobsCount == 0 && !IsNetworkQueueInBackground)
            RunQueuedUpdatesIfServerQueueDrained().RunAndForget(e => ExceptionHandler.OnUnhandledException(e));
    }

    private Task RunQueuedUpdatesIfServerQueueDrained(bool currentJobStillRunning = false) {
        return RunQueuedUpdatesIfServerQueueDrained(
            serverUpdateJobErrorProcessor.RunQueuedUpdatesAsync,
            currentJobStillRunning);
    }

    /// <summary>
    /// Returns at once when the error processor holds no rollback refresh work.
    /// </summary>
    private Task RunQueuedRollbackRefreshUpdatesIfServerQueueDrained(bool currentJobStillRunning = false) {
        if (!serverUpdateJobErrorProcessor.HasQueuedRollbackRefreshUpdates)
            return Task.CompletedTask;

        return RunQueuedUpdatesIfServerQueueDrained(
            serverUpdateJobErrorProcessor.RunQueuedRollbackRefreshUpdatesAsync,
            currentJobStillRunning);
    }

    /// <summary>
    /// RunJob passes true, which makes the check rest on QueuedJobs alone instead of
    /// PendingJobsCount. In every case, nothing runs while the queue is in the background or the
    /// server connection is not ready.
    /// </summary>
    private Task RunQueuedUpdatesIfServerQueueDrained(Func<CancellationToken, Task> runQueuedUpdatesAsync, bool currentJobStillRunning) {
        if ((currentJobStillRunning ? QueuedJobs.Any() : PendingJobsCount != 0)
            || IsNetworkQueueInBackground
            || !NetworkStatusMonitor.IsServerConnectionReady()) {
            return Task.CompletedTask;
        }

        return runQueuedUpdatesAsync(StopToken);
    }

    protected override void OnNetworkQueueEnteredForeground() {
        base.OnNetworkQueueEnteredForeground();

        // Coming back to the foreground with an empty queue runs follow-ups that were skipped
        // while the app was in the background.
        if (IsRunning && PendingJobsCount == 0)
            RunQueuedUpdatesIfServerQueueDrained().RunAndForget(e => ExceptionHandler.OnUnhandledException(e));
    }

    /// <summary>
    /// Checks run in order: base rules, background state, non-executable jobs, crash-loop block,
    /// pending completion, queued dependency order, user-sync retry, and finally the error policy
    /// for Error and Conflict jobs.
    /// </summary>
    protected override bool CanProcessJob(ServerUpdateJob job) {
        if (!base.CanProcessJob(job))
            return false;

        if (IsNetworkQueueInBackground) {
            Logger.LogInformation("Skipping job processing - app in background");
            return false;
        }

        // Non-executable jobs are let through so RunJob can end them and start any waiting
        // rollback refreshes.
        if (!job.CanExecute)
            return true;

        var userSyncCrashLoopRetry = IsUserSyncCrashLoopRetry(job);

        // A blocked job waits in the queue until a user-initiated sync marks it for retry.
        if (!CanRetryAutomatically(job) && !userSyncCrashLoopRetry) {
            if (Logger.IsEnabled(LogLevel.Information)) {
                Logger.LogInformation("Job[#{Id}]: {Type} blocked after previous unclean exit before network commit", job.Id, job.Type);
            }

            return false;
        }

        // A pending-completion job with dependents runs only if at least one dependent is a
        // non-DiscardFailedDependencies job that is not itself pending completion.
        if (job.IsPendingCompletion) {
            if(FindDependent(job).Any()) {
                return FindDependent(job)
                    .Any(it => it.Strategy != ServerUpdateStrategy.DiscardFailedDependencies && !it.IsPendingCompletion);
            }

            return true;
        }

        // Default waits for every older job that shares a dependency. For example, B created after
        // A with a shared Entity dependency waits until A can no longer execute.
        // DiscardFailedDependencies only waits until all its older dependencies are pending
        // completion.
        if (job.Status == ServerUpdateStatus.Queued && job.Strategy switch {
            ServerUpdateStrategy.Default => !FindDependencies(job).Any(),
            ServerUpdateStrategy.DiscardFailedDependencies => FindDependencies(job).All(it => it.IsPendingCompletion),
            _ => throw new ArgumentOutOfRangeException(job.Strategy.ToString())
        })
            return true;

        if (userSyncCrashLoopRetry)
            return true;

        // StopOnError holds Error and Conflict jobs back until LastError is cleared.
        // ContinueOnConflict holds them back only while the latest error is recoverable, and
        // ContinueOnError never holds them back.
        return job.Status is ServerUpdateStatus.Error or ServerUpdateStatus.Conflict && ErrorPolicy switch {
            ServerUpdateQueueErrorPolicy.StopOnError => LastError == null,
            ServerUpdateQueueErrorPolicy.ContinueOnError => true,
            ServerUpdateQueueErrorPolicy.ContinueOnConflict => LastError == null || !IsRecoverable(LastError),
            _ => throw new NotSupportedException(ErrorPolicy.ToString())
        };
    }

    /// <summary>
    /// The job's status decides the work: commit while under the retry limits, otherwise roll back,
    /// discard, or roll back in discarding mode. Waiting rollback refreshes get a chance to run
    /// after every job.
    /// </summary>
    [RequiresUnreferencedCode("Implementations may dynamically load types")]
    protected override async Task RunJob(ServerUpdateJob job) {
        if (!job.CanExecute) {
            await RunQueuedRollbackRefreshUpdatesIfServerQueueDrained(currentJobStillRunning: true);
            return;
        }

        Logger.LogInformation("Job[#{Id}]: {Type} dispatching queue job. Status={Status}, Strategy={Strategy}, Attempts={Attempts}, Conflicts={Conflicts}",
            job.Id,
            job.Type,
            job.Status,
            job.Strategy,
            job.Attempts,
            job.Conflicts);
        DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, $"{nameof(ServerUpdateQueueService)}.{nameof(RunJob)}", "Dispatch");
        RecordQueueActivity($"{nameof(ServerUpdateQueueService)}.RunJob.Dispatch", job);
        RaiseJobStateChanged(job, JobState.Running);
        RecordQueueActivity($"{nameof(ServerUpdateQueueService)}.RunJob.Running", job, JobState.Running);

        switch (job.Status) {
            case ServerUpdateStatus.Queued or ServerUpdateStatus.Error or ServerUpdateStatus.Conflict:
                await (CanRetry(job) ? CommitJob(job): RollbackJob(job));
                break;

            case ServerUpdateStatus.Rollback:
                await RollbackJob(job);
                break;

            case ServerUpdateStatus.Discard:
                await DiscardJob(job);
                break;

            case ServerUpdateStatus.DiscardRollback:
                await RollbackJob(job, true);
                break;

            default:
                throw new ArgumentOutOfRangeException(job.Status.ToString());
        }

        await RunQueuedRollbackRefreshUpdatesIfServerQueueDrained(currentJobStillRunning: true);
    }

    /// <summary>
    /// Returns true only when the network commit and the saving of the Committed status succeed. A
    /// rollback requested by the server update turns into RollbackJob and does not set LastError.
    /// Any other exception is first passed to the action's Error handler and then to OnJobFailed.
    /// </summary>
    [RequiresUnreferencedCode("Server update action types are dynamically loaded from stored type names")]
    private async Task<bool> CommitJob(ServerUpdateJob job) {
        if (IsStopping)
            return false;

        IServerUpdateAction? action = null;
        var stopwatch = Stopwatch.StartNew();

        try {
            Logger.LogInformation("Job[#{Id}]: {Type} --> Committing ...", job.Id, job.Type);
            DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, $"{nameof(ServerUpdateQueueService)}.{nameof(CommitJob)}", "Start");
            RecordQueueActivity($"{nameof(ServerUpdateQueueService)}.CommitJob.Start", job, JobState.Running);

            var dependencies = FindDependencies(job).ToList();

            // Checked again here, with the same rules as CanProcessJob. A postponed job goes back
            // into the queue without counting an attempt.
            var postpone = job.Strategy switch {
                ServerUpdateStrategy.Default => dependencies.Count > 0,
                ServerUpdateStrategy.DiscardFailedDependencies => dependencies.Any(it => !it.IsPendingCompletion),
                _ => throw new ArgumentOutOfRangeException(job.Strategy.ToString())
            };
            Logger.LogInformation("Job[#{Id}]: {Type} dependency check completed. Postpone={Postpone}, DependencyCount={DependencyCount}, Elapsed={ElapsedMs} ms",
                job.Id,
                job.Type,
                postpone,
                dependencies.Count,
                stopwatch.ElapsedMilliseconds);
            DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, $"{nameof(ServerUpdateQueueService)}.{nameof(CommitJob)}", "AfterDependencyCheck");
            RecordQueueActivity($"{nameof(ServerUpdateQueueService)}.CommitJob.AfterDependencyCheck", job, JobState.Running);

            if (postpone) {
                await OnJobPostponed(job);
                return false;
            }

            DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, $"{nameof(ServerUpdateQueueService)}.{nameof(CommitJob)}", "BeforeLoadAction");
            action = await LoadAction(job);

            DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, $"{nameof(ServerUpdateQueueService)}.{nameof(CommitJob)}", "AfterLoadAction");
            // Stopping is checked again after the action loads, so no network call starts once
            // shutdown has begun.
            if (IsStopping)
                return false;

            LogSnapshot(job, action.Snapshot);

            DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, $"{nameof(ServerUpdateQueueService)}.{nameof(CommitJob)}", "BeforeNetworkCommit");
            // The After activity is written in finally, so an exception still closes the pair.
            // Only a process exit during the network call leaves the Before open, which the next
            // startup reads as a crash-loop candidate.
            RecordQueueActivity(BeforeNetworkCommitActivityName, job, JobState.Running);
            try {
                await NetworkActionExecutor.Run(action.Commit, NetworkActionType.NonInteractive, StopToken);
            }
            finally {
                RecordQueueActivity(AfterNetworkCommitActivityName, job, JobState.Running);
            }
            Logger.LogInformation("Job[#{Id}]: {Type} network commit completed. Elapsed={ElapsedMs} ms", job.Id, job.Type, stopwatch.ElapsedMilliseconds);
            DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, $"{nameof(ServerUpdateQueueService)}.{nameof(CommitJob)}", "AfterNetworkCommit");

            // The Committed status is saved before the post-commit tail, so a failure in the tail
            // does not undo it.
            await OnJobFinished(job);
            DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, $"{nameof(ServerUpdateQueueService)}.{nameof(CommitJob)}", "AfterJobFinished");
            await RunPostCommitTailAsync(job, action);
            Logger.LogInformation("Job[#{Id}]: {Type} commit pipeline completed. Elapsed={ElapsedMs} ms",
                job.Id,
                job.Type,
                stopwatch.ElapsedMilliseconds);
            DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, $"{nameof(ServerUpdateQueueService)}.{nameof(CommitJob)}", "Completed");
            RecordQueueActivity($"{nameof(ServerUpdateQueueService)}.CommitJob.Completed", job, JobState.Completed);
            return true;
        }
        catch (Exception e) when (e.GetExceptionCause() is ServerUpdateRollbackRequiredException rollbackRequired) {
            LastError = null;
            Logger.LogInformation("Job[#{Id}]: {Type} --> Commit requested rollback: {Message}", job.Id, job.Type, rollbackRequired.Message);
            return await RollbackJob(job);
        }
        catch (Exception e) {
            // The action's Error handler runs only if the action loaded. Its own failures are
            // ignored so that OnJobFailed still records the original error.
            if (action != null) {
                try {
                    await dataActionExecutor.Run((dc, ct) => action.Error(dc, e, ct), StopToken);
                }
                catch (Exception ex) {
                    ex.OnIgnoredException();
                }
            }
            await OnJobFailed(job, action, e);

            return false;
        }
    }

    /// <summary>
    /// Refreshes the entity if needed. For DiscardFailedDependencies it discards every older
    /// chained job that can still execute, newest first. It then hands the actions of all newer
    /// chained jobs to UpdateDependent so they can adjust to the commit.
    /// </summary>
    private async Task RunPostCommitTailAsync(ServerUpdateJob job, IServerUpdateAction action) {
        await serverConflictProcessor.RefreshEntityIfNeededAsync(action, StopToken);
        DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, $"{nameof(ServerUpdateQueueService)}.{nameof(CommitJob)}", "AfterConflictRefresh");

        if (job.Strategy == ServerUpdateStrategy.DiscardFailedDependencies) {
            var jobs = Recursively(job, FindDependencies)
                .Where(it => it.CanExecute)
                .OrderByDescending(it => it.Created)
                .ToArray();

            await MarkJobs(jobs, ServerUpdateStatus.Discard);
        }

        // LoadActions skips chained jobs that have no payload, so UpdateDependent may get fewer
        // actions than there are chained jobs.
        var actions = await LoadActions(Recursively(job, FindDependent));
        if (actions.Any())
            await action.UpdateDependent(actions);
    }

    [RequiresUnreferencedCode("Server update action types are dynamically loaded from stored type names")]
    private async Task<bool> RollbackJob(ServerUpdateJob job, bool discarding = false) {
        if (IsStopping)
            return false;

        try {
            Logger.LogInformation("Job[#{Id}]: {Type} --> Rolling Back ...", job.Id, job.Type);

            var status = discarding ? ServerUpdateStatus.DiscardRollback : ServerUpdateStatus.Rollback;
            // A job already pending completion keeps its status; only others are moved to Rollback
            // or DiscardRollback and saved before the cascade.
            if (!job.IsPendingCompletion) {
                job.Status = status;
                await SaveJob(job);
            }

            var dependents = FindDependent(job)
                .Where(it => it.Strategy != ServerUpdateStrategy.DiscardFailedDependencies)
                .ToArray();
            await MarkJobs(dependents, status);

            // DiscardFailedDependencies dependents are not marked, but the job still waits for
            // them anywhere in the chain, because a commit of theirs discards this job.
            if (dependents.Any() || Recursively(job, FindDependent).Any(it => it.Strategy == ServerUpdateStrategy.DiscardFailedDependencies)) {
                await OnJobPostponed(job);
                return false;
            }

            var action = await LoadAction(job);
            if (IsStopping)
                return false;

            LogSnapshot(job, action.Snapshot);
            // The plan is built from the job and its loaded action before the rollback runs.
            var rollbackRefreshPlan = ResetDeviceTaskRollbackRefreshPlanner.Create(job, action, discarding);

            // After the action's rollback, the job is saved as RolledBack, with a refresh marker
            // when the plan calls for one. The refresh is enqueued with CancellationToken.None so
            // stopping does not drop it. Without a marker, the rolled-back action is processed
            // directly. Failures in this refresh step are logged, and the rollback still returns
            // true.
            await dataActionExecutor.Run((dc, ct) => action.Rollback(dc, discarding, ct), StopToken);
            var rollbackRefresh = await OnJobRolledBack(job, action, rollbackRefreshPlan);
            try {
                if (rollbackRefresh != null)
                    await serverUpdateJobErrorProcessor.EnqueueRollbackRefreshAsync(rollbackRefresh, CancellationToken.None);
                else
                    await serverUpdateJobErrorProcessor.ProcessRolledBackAsync(action, rollbackRefreshPlan, StopToken);
            }
            catch (Exception e) {
                e.OnIgnoredException();
                Logger.LogWarning(e, "Job[#{Id}]: {Type} --> Post-rollback refresh failed after rollback: {Message}", job.Id, job.Type, e.Message);
            }

            return true;
        }
        catch (Exception e) {
            await OnJobRollBackFailed(job, e);
            return false;
        }
    }

    [RequiresUnreferencedCode("Server update action types are dynamically loaded from stored type names")]
    private async Task<bool> DiscardJob(ServerUpdateJob job) {
        if (IsStopping)
            return false;

        try {
            Logger.LogInformation("Job[#{Id}]: {Type} --> Discarding ...", job.Id, job.Type);

            if (!job.IsPendingCompletion) {
                job.Status = ServerUpdateStatus.Discard;
                await SaveJob(job);
            }

            var dependents = FindDependent(job)
                .Where(it => it.Strategy != ServerUpdateStrategy.DiscardFailedDependencies)
                .ToArray();
            await MarkJobs(dependents, ServerUpdateStatus.Discard);

            if (dependents.Any() || Recursively(job, FindDependent).Any(it => it.Strategy == ServerUpdateStrategy.DiscardFailedDependencies)) {
                await OnJobPostponed(job);
                return false;
            }

            var action = await LoadAction(job);
            if (IsStopping)
                return false;

            LogSnapshot(job, action.Snapshot);
            await dataActionExecutor.Run(action.Discard, StopToken);
            await OnJobDiscarded(job);
            return true;
        }
        catch (Exception e) {
            await OnJobDiscardFailed(job, e);
            return false;
        }
    }

    /// <summary>
    /// Clears LastError, so StopOnError and ContinueOnConflict release Error and Conflict jobs
    /// again. The Before/After save activities bracket the write of the Committed status.
    /// </summary>
    private async Task OnJobFinished(ServerUpdateJob job) {
        LastError = null;
        DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, $"{nameof(ServerUpdateQueueService)}.{nameof(OnJobFinished)}", "BeforeSaveAttempt");
        RecordQueueActivity(BeforeSaveAttemptActivityName, job, JobState.Running);
        try {
            await SaveJobAttempt(job, ServerUpdateStatus.Committed);
        }
        finally {
            RecordQueueActivity(AfterSaveAttemptActivityName, job, JobState.Running);
        }

        // The user-sync mark is cleared only after the Committed status is saved.
        ClearUserSyncCrashLoopRetry(job);

        DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, $"{nameof(ServerUpdateQueueService)}.{nameof(OnJobFinished)}", "AfterSaveAttempt");

        RaiseJobStateChanged(job, JobState.Completed);
        RecordQueueActivity($"{nameof(ServerUpdateQueueService)}.OnJobFinished.Completed", job, JobState.Completed);
        Logger.LogInformation("Job[#{Id}]: {Type} --> Completed", job.Id, job.Type);
    }

    /// <summary>
    /// A job that can no longer execute is left untouched. A user-sync crash-loop retry is either
    /// completed as already applied or blocked again. A lost server connection postpones the job
    /// without counting an attempt. Otherwise the failure is saved as Error if recoverable or
    /// Conflict if not, and the job is re-enqueued unless a manual retry is pending.
    /// </summary>
    private async Task OnJobFailed(ServerUpdateJob job, IServerUpdateAction? action, Exception e) {
        e.OnIgnoredException();

        if (!job.CanExecute)
            return;

        if (IsUserSyncCrashLoopRetry(job)) {
            e = e.GetExceptionCause();
            LastError = e;

            try {
                // A failure while completing the already-applied case replaces the error that gets
                // reported, and the crash-loop block is still restored.
                if (await TryCompleteAlreadyAppliedUserSyncCrashLoopDeviceTransitAsync(job, action, e, StopToken))
                    return;
            }
            catch (Exception ex) {
                ex.OnIgnoredException();
                e = ex.GetExceptionCause();
                LastError = e;
            }

            await RestoreCrashLoopBlockAfterUserSyncFailure(job, e);
            return;
        }

        // For example, if the connection drops during the commit, the job is re-enqueued with
        // Attempts unchanged and no error message.
        if (!NetworkStatusMonitor.IsServerConnectionReady()) {
            await OnJobPostponed(job);
            return;
        }

        e = e.GetExceptionCause();
        LastError = e;

        // GetErrorMessage is evaluated before SaveJobAttempt changes the status, so it still sees
        // the previous status and message.
        await SaveJobAttempt(job, IsRecoverable(e) ? ServerUpdateStatus.Error : ServerUpdateStatus.Conflict, GetErrorMessage(job, e));
        DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, $"{nameof(ServerUpdateQueueService)}.{nameof(OnJobFailed)}", "AfterSaveAttempt");

        RaiseJobStateChanged(job, JobState.Failed, e);
        RecordQueueActivity($"{nameof(ServerUpdateQueueService)}.OnJobFailed.Failed", job, JobState.Failed);
        Logger.LogError(e, "Job[#{Id}]: {Type} --> Failed: {Message}", job.Id, job.Type, e.Message);

        // Checked after the counters have grown, so this branch runs for the failure that uses up
        // the retries. Non-recoverable causes are also reported to crash tracking.
        if (!CanRetry(job)) {
            await LogFailedJob(job, action);

            if (!IsRecoverable(e))
                CrashHelper.TrackError(e, WithJobDetails(job));
        }

        if (job.Status == ServerUpdateStatus.Conflict)
            await serverConflictProcessor.ProcessAsync(job, action, StopToken);

        // Reading the flag under the lock keeps this check consistent with Retry and OnJobRetry
        // changing the set on other threads.
        bool isManual;
        lock (manualRetryJobs) isManual = manualRetryJobs.Contains(job);
        if (!isManual) {
            Enqueue(job);
        } else {
            Logger.LogInformation("Job[#{Id}]: {Type} --> Manual retry pending, skipping automatic enqueue", job.Id, job.Type);
        }
    }

    /// <summary>
    /// Clears the user-sync mark and saves the RolledBack attempt with CancellationToken.None, so
    /// the outcome is saved even while the service stops. It then reports the job as Canceled.
    /// </summary>
    private async Task<RollbackRefreshQueueData?> OnJobRolledBack(ServerUpdateJob job, IServerUpdateAction action, RollbackRefreshPlan rollbackRefreshPlan) {
        ClearUserSyncCrashLoopRetry(job);
        ApplyJobAttempt(job, ServerUpdateStatus.RolledBack);
        var rollbackRefresh = await SaveJobAttemptAndRollbackRefreshMarker(job, action, rollbackRefreshPlan, CancellationToken.None);
        RaiseJobStateChanged(job, JobState.Canceled);
        Logger.LogInformation("Job[#{Id}]: {Type} --> Rolled Back", job.Id, job.Type);
        return rollbackRefresh;
    }

    /// <summary>
    /// Re-reads the job row in a fresh context and copies the attempt onto it. If the row is gone,
    /// nothing is saved and null is returned. If saving together with the marker fails for any
    /// reason other than cancellation, the job is saved again without the marker. A failure without
    /// a marker propagates.
    /// </summary>
    private Task<RollbackRefreshQueueData?> SaveJobAttemptAndRollbackRefreshMarker(
        ServerUpdateJob job,
        IServerUpdateAction action,
        RollbackRefreshPlan rollbackRefreshPlan,
        CancellationToken ct
    ) {
        return dataActionExecutor.Run(async (dc, ct2) => {
            var savedJob = await dc.Set<ServerUpdateJob>()
                .FirstOrDefaultAsync(it => it.Id == job.Id, ct2);
            if (savedJob == null)
                return null;

            CopyJobAttempt(savedJob, job);

            var marker = await TryCreateRollbackRefreshMarkerAsync(
                dc,
                job,
                action,
                rollbackRefreshPlan,
                ct2
            );

            if (marker != null)
                await dc.AddAsync(marker, ct2);

            try {
                await dc.SaveChangesAsync(ct2);
            }
            catch (Exception e) when (marker != null && e is not OperationCanceledException) {
                LogRollbackRefreshMarkerFailure(job, e);
                await SaveRolledBackJobWithoutRollbackRefreshMarkerAsync(job, ct2);
                return null;
            }

            return ToQueueData(marker, rollbackRefreshPlan.Kind);
        }, ct);
    }

    private Task<RollbackRefreshQueueData?> SaveJobAttemptAndRollbackRefreshMarkerAfterConcurrencyAsync(
        ServerUpdateJob job,
        IServerUpdateAction action,
        RollbackRefreshPlan rollbackRefreshPlan,
        CancellationToken ct
    ) {
        return dataActionExecutor.Run(async (dc, ct2) => {
            var savedJob = await dc.Set<ServerUpdateJob>()
                .FirstOrDefaultAsync(it => it.Id == job.Id, ct2);
            if (savedJob == null)
                return null;

            CopyJobAttempt(savedJob, job);

            var marker = await TryCreateRollbackRefreshMarkerAsync(dc, job, action, rollbackRefreshPlan, ct2);
            if (marker != null)
                await dc.AddAsync(marker, ct2);

            try {
                await dc.SaveChangesAsync(ct2);
            }
            catch (Exception e) when (marker != null && e is not OperationCanceledException) {
                LogRollbackRefreshMarkerFailure(job, e);
                await SaveRolledBackJobWithoutRollbackRefreshMarkerAsync(job, ct2);
                return null;
            }

            return ToQueueData(marker, rollbackRefreshPlan.Kind);
        }, ct);
    }

    /// <summary>
    /// Runs in its own data context, so the marker that failed in the earlier context is not saved
    /// again.
    /// </summary>
    private Task SaveRolledBackJobWithoutRollbackRefreshMarkerAsync(ServerUpdateJob job, CancellationToken ct) {
        return dataActionExecutor.Run(async (dc, ct2) => {
            var savedJob = await dc.Set<ServerUpdateJob>()
                .FirstOrDefaultAsync(it => it.Id == job.Id, ct2);
            if (savedJob == null)
                return;

            CopyJobAttempt(savedJob, job);
            await dc.SaveChangesAsync(ct2);
        }, ct);
    }

    /// <summary>
    /// Updated is set to the current time instead of being copied from the job; only status,
    /// message and both counters come from the job.
    /// </summary>
    private static void CopyJobAttempt(ServerUpdateJob savedJob, ServerUpdateJob job) {
        savedJob.Updated = DateTime.Now;
        savedJob.Status = job.Status;
        savedJob.ErrorMessage = job.ErrorMessage;
        savedJob.Attempts = job.Attempts;
        savedJob.Conflicts = job.Conflicts;
    }

    /// <summary>
    /// Cancellation still propagates. Any other failure is logged and yields no marker, so the
    /// rollback save goes ahead without one.
    /// </summary>
    private async Task<ServerUpdateRollbackRefresh?> TryCreateRollbackRefreshMarkerAsync(
        DataContext dc,
        ServerUpdateJob job,
        IServerUpdateAction action,
        RollbackRefreshPlan rollbackRefreshPlan,
        CancellationToken ct
    ) {
        try {
            return await CreateRollbackRefreshMarkerAsync(dc, job, action, rollbackRefreshPlan, ct);
        }
        catch (Exception e) when (e is not OperationCanceledException) {
            LogRollbackRefreshMarkerFailure(job, e);
            return null;
        }
    }

    private void LogRollbackRefreshMarkerFailure(ServerUpdateJob job, Exception e) {
        e.OnIgnoredException();
        Logger.LogWarning(e, "Job[#{Id}]: {Type} --> Rollback refresh marker failed after rollback: {Message}",
            job.Id,
            job.Type,
            e.Message);
    }

    /// <summary>
    /// The entity type string is turned back into a type. An unrecognized string becomes a null
    /// type, and blank or malformed protected ids become an empty set.
    /// </summary>
    private static RollbackRefreshQueueData? ToQueueData(ServerUpdateRollbackRefresh? marker, ResetDeviceTaskRollbackRefreshKind kind) {
        return marker == null
            ? null
            : new RollbackRefreshQueueData(
                marker.Id,
                GetRollbackRefreshEntityType(marker.EntityType),
                marker.EntitySyncId,
                DeserializeProtectedTaskSyncIds(marker.ProtectedTaskSyncIds),
                kind);
    }

    /// <summary>
    /// Returns null when the plan needs no refresh, when the action is not one of the three reset
    /// task actions, or when no sync id is found. The entity type strings written here are the ones
    /// that GetRollbackRefreshEntityType recognizes.
    /// </summary>
    private static async Task<ServerUpdateRollbackRefresh?> CreateRollbackRefreshMarkerAsync(
        DataContext dc,
        ServerUpdateJob job,
        IServerUpdateAction action,
        RollbackRefreshPlan rollbackRefreshPlan,
        CancellationToken ct
    ) {
        if (rollbackRefreshPlan.Kind == ResetDeviceTaskRollbackRefreshKind.None)
            return null;

        var (entityType, entitySyncId) = action switch {
            ResetDeviceTaskServerAction resetDeviceTaskServerAction => ("Device", await GetDeviceSyncIdAsync(dc, resetDeviceTaskServerAction, ct)),
            ResetPmTaskServerAction resetPmTaskServerAction => ("SR", await GetCaseSyncIdAsync(dc, resetPmTaskServerAction, ct)),
            ResetCaseFormTaskServerAction resetCaseFormTaskServerAction => ("SR", await GetCaseSyncIdAsync(dc, resetCaseFormTaskServerAction, ct)),
            _ => (null, 0L)
        };

        if (entitySyncId == 0)
            return null;

        return new ServerUpdateRollbackRefresh {
            JobId = job.Id,
            EntityType = entityType!,
            EntitySyncId = entitySyncId,
            ProtectedTaskSyncIds = SerializeProtectedTaskSyncIds(rollbackRefreshPlan.ProtectedTaskSyncIds),
            Kind = rollbackRefreshPlan.Kind.ToString()
        };
    }

    /// <summary>
    /// Tries three sources in order, and the first non-zero value wins: the device id on the
    /// snapshot entity, then a DeviceTask whose SyncId equals the snapshot entity id, then the
    /// local DeviceTask named in the snapshot updates. Returns 0 when none of them gives a device
    /// with a SyncId.
    /// </summary>
    private static async Task<long> GetDeviceSyncIdAsync(DataContext dc, ResetDeviceTaskServerAction resetDeviceTaskServerAction, CancellationToken ct) {
        var deviceId = resetDeviceTaskServerAction.Snapshot.Action.Entity?.Device?.Id ?? 0;
        var deviceTaskSyncId = resetDeviceTaskServerAction.Snapshot.Action.Entity?.Id ?? 0;
        if (deviceId == 0) {
            deviceId = await dc.Set<DeviceTask>()
                .Where(it => it.SyncId == deviceTaskSyncId && it.Device.SyncId != null)
                .Select(it => it.Device.SyncId!.Value)
                .FirstOrDefaultAsync(ct);
        }
        if (deviceId != 0)
            return deviceId;

        // SingleOrDefault throws when the updates hold more than one DeviceTask entry.
        // TryCreateRollbackRefreshMarkerAsync turns that into a missing marker.
        var deviceTaskId = resetDeviceTaskServerAction.Snapshot.Updates?
            .Where(it => it.EntityType == typeof(DeviceTask))
            .Select(it => it.EntityId)
            .SingleOrDefault() ?? 0;

        return await dc.Set<DeviceTask>()
            .Where(it => it.Id == deviceTaskId && it.Device.SyncId != null)
            .Select(it => it.Device.SyncId!.Value)
            .FirstOrDefaultAsync(ct);
    }

    /// <summary>
    /// Same three-step lookup as the device case. The first step returns the case id on the
    /// snapshot entity, the second looks up a PMTask whose SyncId equals the snapshot entity id,
    /// and the third uses the local PMTask named in the snapshot updates.
    /// </summary>
    private static async Task<long> GetCaseSyncIdAsync(DataContext dc, ResetPmTaskServerAction resetPmTaskServerAction, CancellationToken ct) {
        var caseId = resetPmTaskServerAction.Snapshot.Action.Entity?.Sr?.Id ?? 0;
        if (caseId != 0)
            return caseId;

        var pmTaskSyncId = resetPmTaskServerAction.Snapshot.Action.Entity?.Id ?? 0;
        if (pmTaskSyncId != 0) {
            caseId = await dc.Set<PMTask>()
                .Where(it => it.SyncId == pmTaskSyncId && it.Sr.SyncId != null)
                .Select(it => it.Sr.SyncId!.Value)
                .FirstOrDefaultAsync(ct);
        }
        if (caseId != 0)
            return caseId;

        var pmTaskId = resetPmTaskServerAction.Snapshot.Updates?
            .Where(it => it.EntityType == typeof(PMTask))
            .Select(it => it.EntityId)
            .SingleOrDefault() ?? 0;

        return await dc.Set<PMTask>()
            .Where(it => it.Id == pmTaskId && it.Sr.SyncId != null)
            .Select(it => it.Sr.SyncId!.Value)
            .FirstOrDefaultAsync(ct);
    }

    /// <summary>
    /// The same three-step lookup as for PM tasks, using SRFormTask rows instead.
    /// </summary>
    private static async Task<long> GetCaseSyncIdAsync(DataContext dc, ResetCaseFormTaskServerAction resetCaseFormTaskServerAction, CancellationToken ct) {
        var caseId = resetCaseFormTaskServerAction.Snapshot.Action.Entity?.Sr?.Id ?? 0;
        if (caseId != 0)
            return caseId;

        var caseFormTaskSyncId = resetCaseFormTaskServerAction.Snapshot.Action.Entity?.Id ?? 0;
        if (caseFormTaskSyncId != 0) {
            caseId = await dc.Set<SRFormTask>()
                .Where(it => it.SyncId == caseFormTaskSyncId && it.Sr.SyncId != null)
                .Select(it => it.Sr.SyncId!.Value)
                .FirstOrDefaultAsync(ct);
        }
        if (caseId != 0)
            return caseId;

        var caseFormTaskId = resetCaseFormTaskServerAction.Snapshot.Updates?
            .Where(it => it.EntityType == typeof(SRFormTask))
            .Select(it => it.EntityId)
            .SingleOrDefault() ?? 0;

        return await dc.Set<SRFormTask>()
            .Where(it => it.Id == caseFormTaskId && it.Sr.SyncId != null)
            .Select(it => it.Sr.SyncId!.Value)
            .FirstOrDefaultAsync(ct);
    }

    /// <summary>
    /// Sorting gives stable text for the same set of ids. For example, 7 and 3 are stored as
    /// "[3,7]", and a null sequence is stored as "[]".
    /// </summary>
    private static string SerializeProtectedTaskSyncIds(IEnumerable<long> protectedTaskSyncIds) {
        return JsonSerializer.Serialize(protectedTaskSyncIds?
            .OrderBy(it => it)
            .ToArray() ?? []);
    }

    /// <summary>
    /// Blank or malformed JSON gives an empty set instead of throwing, so an unreadable marker
    /// still produces queue data.
    /// </summary>
    private static HashSet<long> DeserializeProtectedTaskSyncIds(string? protectedTaskSyncIds) {
        if (string.IsNullOrWhiteSpace(protectedTaskSyncIds))
            return [];

        try {
            return JsonSerializer.Deserialize<HashSet<long>>(protectedTaskSyncIds) ?? [];
        }
        catch (JsonException) {
            return [];
        }
    }

    private static Type? GetRollbackRefreshEntityType(string entityType) {
        return entityType switch {
            "Device" => typeof(Device),
            "SR" => typeof(SR),
            _ => null
        };
    }

    /// <summary>
    /// A failed rollback cannot be retried. The job is closed as Discarded with its error message
    /// and reported to crash tracking.
    /// </summary>
    private async Task OnJobRollBackFailed(ServerUpdateJob job, Exception e) {
        e.OnIgnoredException();
        await SaveJobAttempt(job, ServerUpdateStatus.Discarded, GetErrorMessage(job, e));

        RaiseJobStateChanged(job, JobState.Failed, e);
        Logger.LogError(e, "Job[#{Id}]: {Type} --> Rollback Failed: {Message}", job.Id, job.Type, e.Message);
        CrashHelper.TrackError(e, WithJobDetails(job));
    }

    /// <summary>
    /// Clears the user-sync mark before saving the Discarded status.
    /// </summary>
    private async Task OnJobDiscarded(ServerUpdateJob job) {
        ClearUserSyncCrashLoopRetry(job);
        await SaveJobAttempt(job, ServerUpdateStatus.Discarded);

        RaiseJobStateChanged(job, JobState.Canceled);
        Logger.LogInformation("Job[#{Id}]: {Type} --> Discarded", job.Id, job.Type);
    }

    /// <summary>
    /// As with a failed rollback, a failed discard still ends the job as Discarded and reports it.
    /// </summary>
    private async Task OnJobDiscardFailed(ServerUpdateJob job, Exception e) {
        e.OnIgnoredException();
        await SaveJobAttempt(job, ServerUpdateStatus.Discarded, GetErrorMessage(job, e));

        RaiseJobStateChanged(job, JobState.Failed, e);
        Logger.LogError(e, "Job[#{Id}]: {Type} --> Discard Failed: {Message}", job.Id, job.Type, e.Message);
        CrashHelper.TrackError(e, WithJobDetails(job));
    }

    /// <summary>
    /// Postponing only re-enqueues the job: nothing is saved and no attempt is counted.
    /// </summary>
    private Task OnJobPostponed(ServerUpdateJob job) {
        Enqueue(job);
        Logger.LogInformation("Job[#{Id}]: {Type} --> Postponed", job.Id, job.Type);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Pending-completion jobs keep their status and are only re-enqueued. For a user-sync
    /// crash-loop retry, the error message stays, so the job still counts as crash-loop blocked
    /// while the user-sync mark lets CanProcessJob run it.
    /// </summary>
    private async Task OnJobRetry(ServerUpdateJob job, CancellationToken ct = default) {
        if (!job.IsPendingCompletion) {
            var userSyncCrashLoopRetry = IsUserSyncCrashLoopRetry(job) && IsCrashLoopBlockedJob(job);
            job.Status = ServerUpdateStatus.Queued;
            if (!userSyncCrashLoopRetry)
                job.ErrorMessage = null;
            await SaveJob(job, ct);
        }

        LastError = null;

        lock (manualRetryJobs) manualRetryJobs.Remove(job);

        Enqueue(job);
        Logger.LogInformation("Job[#{Id}]: {Type} --> Queued for Retry", job.Id, job.Type);
    }

    /// <summary>
    /// Selects Conflict or Queued jobs carrying the exact crash-loop message, oldest update first,
    /// and leaves out ids that are already queued in memory.
    /// </summary>
    private Task<ServerUpdateJob[]> LoadPersistedCrashLoopBlockedJobsForUserSyncAsync(HashSet<long> excludedJobIds, CancellationToken ct) {
        return dataActionExecutor.Run(async (dc, ct2) => {
            var crashLoopBlockedJobs = await dc.Set<ServerUpdateJob>()
                .Include(it => it.Dependencies)
                .Where(it => (it.Status == ServerUpdateStatus.Conflict || it.Status == ServerUpdateStatus.Queued) && it.ErrorMessage == CrashLoopBlockedErrorMessage)
                .OrderBy(it => it.Updated)
                .AsNoTracking()
                .ToArrayAsync(ct2);

            return crashLoopBlockedJobs
                .Where(it => !excludedJobIds.Contains(it.Id))
                .ToArray();
        }, ct);
    }

    /// <summary>
    /// Puts the Conflict status and crash-loop message back. The finally block clears the user-sync
    /// mark and re-enqueues the job even if the save throws, so the job is not lost from the queue.
    /// </summary>
    private async Task RestoreCrashLoopBlockAfterUserSyncFailure(ServerUpdateJob job, Exception e) {
        job.Status = ServerUpdateStatus.Conflict;
        job.ErrorMessage = CrashLoopBlockedErrorMessage;

        try {
            await SaveJob(job);
        }
        finally {
            ClearUserSyncCrashLoopRetry(job);
            Enqueue(job);
        }

        RaiseJobStateChanged(job, JobState.Failed, e);
        RecordQueueActivity($"{nameof(ServerUpdateQueueService)}.OnJobFailed.CrashLoopBlockRestored", job, JobState.Failed);
        Logger.LogError(
            "Job[#{Id}]: {Type} user-sync retry failed; crash-loop block restored. FailureType={FailureType}",
            job.Id,
            job.Type,
            e.GetType().Name
        );
    }

    /// <summary>
    /// Runs inside a queue action and re-reads the job from the queue or the database, so a job
    /// that stopped being blocked meanwhile is skipped. If OnJobRetry throws, the in-memory block
    /// is restored and the exception propagates.
    /// </summary>
    private async Task<bool> RetryCrashLoopBlockedJobFromUserSyncAsync(ServerUpdateJob job, CancellationToken ct) {
        var retried = false;

        await EnqueueAction(async () => {
            var currentJob = QueuedJobs.FirstOrDefault(it => it.Id == job.Id)
                ?? await LoadPersistedCrashLoopBlockedJobForUserSyncAsync(job.Id, ct);
            // The in-memory instance is preferred, so the retry changes the same object the queue
            // already holds.
            if (currentJob == null || !IsCrashLoopBlockedJob(currentJob) || !currentJob.CanExecute)
                return;

            retried = true;
            TrackUserSyncCrashLoopRetry(currentJob);
            try {
                await OnJobRetry(currentJob, ct);
            }
            catch {
                currentJob.Status = ServerUpdateStatus.Conflict;
                currentJob.ErrorMessage = CrashLoopBlockedErrorMessage;
                ClearUserSyncCrashLoopRetry(currentJob);
                throw;
            }
        }, ct);

        return retried;
    }

    private Task<ServerUpdateJob?> LoadPersistedCrashLoopBlockedJobForUserSyncAsync(long jobId, CancellationToken ct) {
        return dataActionExecutor.Run(async (dc, ct2) => await dc.Set<ServerUpdateJob>()
            .Include(it => it.Dependencies)
            .AsNoTracking()
            .FirstOrDefaultAsync(it => it.Id == jobId, ct2), ct);
    }

    /// <summary>
    /// A recoverable failure of a job that already has a Conflict message keeps that message. An
    /// HTTP body is used only if it contains none of the characters &lt;, &gt;, { or }. For
    /// example, "Serial number in use" is shown, while a JSON body falls back to the exception
    /// message.
    /// </summary>
    private string GetErrorMessage(ServerUpdateJob job, Exception e) {
        var cause = e.GetExceptionCause();
        if (IsRecoverable(cause) && job.Status == ServerUpdateStatus.Conflict && job.ErrorMessage != null)
            return job.ErrorMessage;

        var http = cause as HttpStatusCodeException;
        if (http?.Content != null && !http.Content.Any(it => "<>{}".Contains(it)))
            return http.Content;

        return http?.Message ?? cause.Message;
    }

    /// <summary>
    /// Applies only to a user-sync retry of a device transit creation that failed with HTTP 409 and
    /// the expected conflict text. In that case, the server already holds the change, so the job is
    /// completed instead of failed.
    /// </summary>
    private async Task<bool> TryCompleteAlreadyAppliedUserSyncCrashLoopDeviceTransitAsync(
        ServerUpdateJob job,
        IServerUpdateAction? action,
        Exception e,
        CancellationToken ct
    ) {
        if (!IsUserSyncCrashLoopRetry(job)
            || action is not CreateDeviceTransitServerAction
            || e is not HttpStatusCodeException http
            || http.StatusCode != HttpStatusCode.Conflict
            || !IsAlreadyAppliedDeviceTransitConflict(http)) {
            return false;
        }

        // The message is set before the error processor runs, and OnJobFinished then saves it with
        // the Committed status.
        job.ErrorMessage = AlreadyAppliedDeviceTransitConflictMessage;
        await serverUpdateJobErrorProcessor.ProcessAsync(job, action!, ct);
        if (Logger.IsEnabled(LogLevel.Information)) {
            Logger.LogInformation(
                "Job[#{Id}]: {Type} already-applied device transit conflict completed after user-initiated crash-loop retry",
                job.Id,
                job.Type
            );
        }

        await OnJobFinished(job);
        // The post-commit tail runs here as it would after a normal commit, so dependent jobs are
        // still updated.
        await RunPostCommitTailAsync(job, action!);
        return true;
    }

    private static bool IsAlreadyAppliedDeviceTransitConflict(HttpStatusCodeException http) {
        return string.Equals(http.Content?.Trim(), AlreadyAppliedDeviceTransitConflictMessage, StringComparison.Ordinal);
    }

    /// <summary>
    /// Every access to the id set goes through the lock, because the queue, user sync and failure
    /// handling can reach it on different threads.
    /// </summary>
    private void TrackUserSyncCrashLoopRetry(ServerUpdateJob job) {
        using (userSyncCrashLoopRetryJobIdsLock.EnterScope())
            userSyncCrashLoopRetryJobIds.Add(job.Id);
    }

    private bool IsUserSyncCrashLoopRetry(ServerUpdateJob job) {
        using (userSyncCrashLoopRetryJobIdsLock.EnterScope())
            return userSyncCrashLoopRetryJobIds.Contains(job.Id);
    }

    private void ClearUserSyncCrashLoopRetry(ServerUpdateJob job) {
        using (userSyncCrashLoopRetryJobIdsLock.EnterScope())
            userSyncCrashLoopRetryJobIds.Remove(job.Id);
    }

    /// <summary>
    /// Skipped unless LogDiscardedJobs is set, and never runs for a request-log job itself. If the
    /// error processor handles the job, nothing more happens. Otherwise the action's Log runs over
    /// the network and a new request-log job is queued through the normal Enqueue path. Any failure
    /// here is logged and tracked but not rethrown.
    /// </summary>
    private async Task LogFailedJob(ServerUpdateJob job, IServerUpdateAction? action) {
        if (!LogDiscardedJobs || job.Type == typeof(CreateRequestLogAction).GetFullName(true))
            return;

        try {
            if (await serverUpdateJobErrorProcessor.ProcessAsync(job, action))
                return;

            var log = new RequestLog {
                Date = job.Updated,
                FailureReason = job.ErrorMessage,
                Source = AppResources.ZenviVan,
                Method = HttpMethod.Post.ToString()
            };

            if (action == null)
                action = await LoadAction(job);

            await NetworkActionExecutor.Run((dc, client, ct) => action.Log(dc, client, log, ct), NetworkActionType.NonInteractive, StopToken);

            var snapshot = new CreateRequestLogSnapshot {
                ActionDescription = job.Description,
                Action = new RequestLogCreate {
                    Model = new DataMapper().Map<RequestLog_DTO>(log)
                }
            };
            await this.Enqueue<CreateRequestLogAction, CreateRequestLogSnapshot>(snapshot);
        }
        catch (Exception e) {
            Logger.LogError(e, "Job[#{Id}]: {Type} --> Log Job Failed: {Message}", job.Id, job.Type, e.Message);
            CrashHelper.TrackError(e, WithJobDetails(job));
        }
    }

    private void LogSnapshot(ServerUpdateJob job, IServerUpdateSnapshot snapshot) {
        // Only entity snapshots with at least one update are logged.
        if (snapshot is not IEntityUpdateSnapshot entitySnapshot || entitySnapshot.Updates == null || !entitySnapshot.Updates.Any())
            return;

        // Updates are sorted by entity type name, update type and entity id, so the same snapshot
        // always logs the same text.
        var updates = string.Concat(entitySnapshot.Updates.OrderBy(it => it.EntityType.Name)
            .ThenBy(it => it.UpdateType)
            .ThenBy(it => it.EntityId)
            .Select(it => $"{Environment.NewLine} - {it}"));

        Logger.LogInformation("Job[#{Id}]: {Type} has {Count} update(s): {Updates}", job.Id, snapshot.GetType().FullName, entitySnapshot.Updates.Count, updates);
    }

    /// <summary>
    /// A null job records nothing. Pair names that TryGetCrashLoopBlockedJobId relies on are
    /// persisted immediately; all others are throttled.
    /// </summary>
    private static void RecordQueueActivity(string name, ServerUpdateJob job, JobState? state = null) {
        if (job == null)
            return;

        AppRunDiagnosticsRecorder.RecordActivity(
            QueueJobEventType,
            name,
            new Dictionary<string, string?> {
                ["JobId"] = job.Id.ToString(),
                ["JobType"] = job.Type,
                ["JobStatus"] = job.Status.ToString(),
                ["JobState"] = state?.ToString(),
                ["Strategy"] = job.Strategy.ToString(),
                ["Attempts"] = job.Attempts.ToString(),
                ["Conflicts"] = job.Conflicts.ToString()
            },
            IsImmediateQueueActivity(name) ? AppRunActivityPersistence.Immediate : AppRunActivityPersistence.Throttled
        );
    }

    private static bool IsImmediateQueueActivity(string name) {
        return name is BeforeEnqueueActivityName
            or AfterEnqueueActivityName
            or BeforeNetworkCommitActivityName
            or AfterNetworkCommitActivityName
            or BeforeSaveAttemptActivityName
            or AfterSaveAttemptActivityName;
    }

    /// <summary>
    /// Runs while the queue loads. At most one job is blocked, and the change is made on the loaded
    /// instance so the queue starts with the block in place.
    /// </summary>
    private async Task MarkCrashLoopBlockedJob(IReadOnlyCollection<ServerUpdateJob> jobs, CancellationToken ct) {
        var job = FindCrashLoopBlockedJob(jobs);
        if (job == null)
            return;

        Logger.LogWarning("Job[#{Id}]: {Type} blocked because the previous app run stopped before network commit", job.Id, job.Type);
        job.Status = ServerUpdateStatus.Conflict;
        job.ErrorMessage = CrashLoopBlockedErrorMessage;
        await SaveJob(job, ct);
    }

    /// <summary>
    /// Returns null when no previous-run candidate exists, or when the candidate cannot execute or
    /// already holds a Conflict from an ordinary failure.
    /// </summary>
    private ServerUpdateJob? FindCrashLoopBlockedJob(IEnumerable<ServerUpdateJob> jobs) {
        if (!TryGetCrashLoopBlockedJobId(out var jobId))
            return null;

        return jobs.SingleOrDefault(it => it.Id == jobId && it.CanExecute && ShouldApplyCrashLoopBlock(it));
    }

    /// <summary>
    /// Prefers the job that the previous run's activities point to. Otherwise it takes the oldest
    /// by Created, with Id as the tie-breaker.
    /// </summary>
    private ServerUpdateJob? FindCrashLoopBlockedJobForUserSync(ServerUpdateJob[] jobs) {
        if (TryGetCrashLoopBlockedJobId(out var jobId)) {
            var crashLoopBlockedJob = jobs.FirstOrDefault(it => it.Id == jobId);
            if (crashLoopBlockedJob != null)
                return crashLoopBlockedJob;
        }

        return jobs
            .OrderBy(it => it.Created)
            .ThenBy(it => it.Id)
            .FirstOrDefault();
    }

    /// <summary>
    /// Only an unclean exit without a managed crash marker counts. The recent activities are used,
    /// or the last activity alone when there are none. Each Before opens a pending entry and the
    /// matching After closes it. For example, with BeforeNetworkCommit #5, AfterNetworkCommit #5
    /// and BeforeSaveAttempt #5, job 5 is still pending. With BeforeNetworkCommit #5 followed by
    /// BeforeNetworkCommit #9, job 9 is chosen because it appears later.
    /// </summary>
    private bool TryGetCrashLoopBlockedJobId(out long jobId) {
        jobId = 0;
        var startupDiagnostic = appRunDiagnostics?.StartupDiagnostic;
        if (startupDiagnostic?.Classification != AppRunExitClassification.UncleanExitNoManagedCrashMarker)
            return false;

        var previousRun = startupDiagnostic.PreviousRun;
        var activities = previousRun?.RecentActivities is { Count: > 0 } recentActivities
            ? recentActivities
            : previousRun?.LastActivity is { } lastActivity
                ? [lastActivity]
                : [];
        var pendingJobActivityIds = new Dictionary<long, (string ActivityName, int Order)>();

        for (var i = 0; i < activities.Count; i++) {
            var activity = activities[i];
            if (!TryGetQueueJobId(activity, out var activityJobId))
                continue;

            switch (activity.Name) {
                case BeforeNetworkCommitActivityName:
                case BeforeSaveAttemptActivityName:
                    pendingJobActivityIds[activityJobId] = (activity.Name, i);
                    break;

                // The when guards let an After close only its own kind of Before. For example,
                // AfterSaveAttempt does not clear a job whose pending entry is
                // BeforeNetworkCommit.
                case AfterNetworkCommitActivityName when pendingJobActivityIds.GetValueOrDefault(activityJobId).ActivityName == BeforeNetworkCommitActivityName:
                case AfterSaveAttemptActivityName when pendingJobActivityIds.GetValueOrDefault(activityJobId).ActivityName == BeforeSaveAttemptActivityName:
                    pendingJobActivityIds.Remove(activityJobId);
                    break;
            }
        }

        if (pendingJobActivityIds.Count == 0)
            return false;

        jobId = pendingJobActivityIds.MaxBy(it => it.Value.Order).Key;
        return true;
    }

    /// <summary>
    /// Needs the queue event type, a JobId property and a value that parses as a long; any other
    /// activity is ignored.
    /// </summary>
    private static bool TryGetQueueJobId(AppRunActivity activity, out long jobId) {
        jobId = 0;
        return activity?.EventType == QueueJobEventType
               && activity.Properties != null
               && activity.Properties.TryGetValue("JobId", out var actualJobId)
               && long.TryParse(actualJobId, out jobId);
    }

    /// <summary>
    /// A job whose Conflict came from a real failure keeps that outcome instead of being re-marked
    /// as crash-loop blocked.
    /// </summary>
    private static bool ShouldApplyCrashLoopBlock(ServerUpdateJob job) {
        return !HasRecordedNonCrashConflictOutcome(job);
    }

    private static bool HasRecordedNonCrashConflictOutcome(ServerUpdateJob job) {
        return job.Status == ServerUpdateStatus.Conflict && !IsCrashLoopBlockedJob(job);
    }

    private static bool IsCrashLoopBlockedJob(ServerUpdateJob job) {
        return job.ErrorMessage == CrashLoopBlockedErrorMessage;
    }

    /// <summary>
    /// Finds older executable queued jobs that share at least one non-Transitive dependency with
    /// this job, using the dependency equality comparer.
    /// </summary>
    private IEnumerable<ServerUpdateJob> FindDependencies(ServerUpdateJob job) {
        return QueuedJobs.Where(it => it != job && it.CanExecute && it.Created < job.Created
                                      && it.Dependencies.Intersect(job.Dependencies, ServerUpdateDependency.EqualityComparer).Any(d => d.Type != ServerUpdateDependencyType.Transitive));
    }

    /// <summary>
    /// The mirror image of FindDependencies: newer executable queued jobs that share a
    /// non-Transitive dependency.
    /// </summary>
    private IEnumerable<ServerUpdateJob> FindDependent(ServerUpdateJob job) {
        return QueuedJobs.Where(it => it != job && it.CanExecute && it.Created > job.Created
                                      && it.Dependencies.Intersect(job.Dependencies, ServerUpdateDependency.EqualityComparer).Any(d => d.Type != ServerUpdateDependencyType.Transitive));
    }

    /// <summary>
    /// Walks the selector transitively. The shared processedJobs set stops cycles and repeat
    /// visits, and the starting job is never part of the result.
    /// </summary>
    private static IEnumerable<ServerUpdateJob> Recursively(ServerUpdateJob job, Func<ServerUpdateJob, IEnumerable<ServerUpdateJob>> selector, HashSet<ServerUpdateJob>? processedJobs = null) {
        processedJobs ??= [];
        processedJobs.Add(job);

        return selector(job)
            .Where(it => !processedJobs.Contains(it))
            .SelectMany(it => Enumerable.Repeat(it, 1).Concat(Recursively(it, selector, processedJobs)))
            .ToHashSet();
    }

    /// <summary>
    /// Both limits must hold. For example, 5 attempts with 3 conflicts already fails, because the
    /// conflict limit is reached.
    /// </summary>
    private static bool CanRetry(ServerUpdateJob job) {
        return job.Attempts < MaxRetryAttempts && job.Conflicts < MaxConflictRetryAttempts;
    }

    private sealed record CachedFormDataProperty(PropertyInfo? Property);

    /// <summary>
    /// The four sources are not exclusive; a snapshot implementing several of them adds digests
    /// from each.
    /// </summary>
    [RequiresUnreferencedCode("Uses reflection to access FormData property on action types")]
    private static void CollectUploadFileDigests(IServerUpdateSnapshot? snapshot, ISet<byte[]> digests) {
        if (snapshot is null)
            return;

        if (snapshot is IHasActionWithUpdateFiles { UpdateFiles: { } files }) {
            foreach (var file in files)
                AddDigest(file?.MetaData?.Digest, digests);
        }

        if (snapshot is IHasActionWithEavValues { FileValues: not null } fileValues) {
            foreach (var file in fileValues.FileValues)
                AddDigest(file?.Value?.Digest, digests);
        }

        if (snapshot is IHasActionWithWorkFormDataFile { WorkFormDataFile: not null } workFormFile)
            AddDigest(workFormFile.WorkFormDataFile.Digest, digests);

        if (snapshot is IEntityUpdateSnapshot entitySnapshot)
            CollectUploadFileDigestsFromFormData(entitySnapshot.Action, digests);
    }

    /// <summary>
    /// The FormData value is read by reflection. Only the two known form data types add digests;
    /// any other value is ignored.
    /// </summary>
    [RequiresUnreferencedCode("Uses reflection to access FormData property on action types")]
    private static void CollectUploadFileDigestsFromFormData(object? action, ISet<byte[]> digests) {
        if (action is null)
            return;

        var property = formDataPropertyCache.GetOrAdd(action.GetType(), GetFormDataProperty).Property;
        if (property is null)
            return;

        var formData = property.GetValue(action);
        if (formData is WorkFormNativeData_DTO native)
            AddEavFileDigests(native.DataFileValues?.Select(it => it.Value), digests);

        if (formData is WorkFormNativeData_MDTO mdata)
            AddEavFileDigests(mdata.FileValues, digests);
    }

    [RequiresUnreferencedCode("Uses reflection to access FormData property on action types")]
    private static CachedFormDataProperty GetFormDataProperty(Type actionType) {
        return new CachedFormDataProperty(actionType.GetProperty("FormData"));
    }

    private static void AddEavFileDigests(IEnumerable<EavFile_DTO?>? files, ISet<byte[]> digests) {
        if (files is null)
            return;

        foreach (var file in files)
            AddDigest(file?.Value?.Digest, digests);
    }

    /// <summary>
    /// Null or empty digests are never added.
    /// </summary>
    private static void AddDigest(byte[]? digest, ISet<byte[]> digests) {
        if (digest is not { Length: > 0 })
            return;

        digests.Add(digest);
    }

    /// <summary>
    /// Writes the job id and type into the given dictionary, or into a new one when none is passed,
    /// and returns it.
    /// </summary>
    private static IDictionary<string, string> WithJobDetails(ServerUpdateJob job, IDictionary<string, string>? properties = null) {
        properties ??= new Dictionary<string, string>();
        properties["JobId"] = job.Id.ToString();
        properties["JobType"] = job.Type;
        return properties;
    }

    /// <summary>
    /// Clearing a recoverable LastError releases Error and Conflict jobs held back by StopOnError
    /// or ContinueOnConflict. Then either the pending queue runs, or, when it is empty, the
    /// follow-up updates run.
    /// </summary>
    [Subscribe]
    private void OnNetworkAvailable(NetworkAvailableEvent @event) {
        var lastError = LastError;
        if (lastError != null && IsRecoverable(lastError)) {
            LastError = null;
            Logger.LogInformation("Cleared LastError on network available: {Message}", lastError.Message);
        }

        if (!IsRunning || IsNetworkQueueInBackground || !NetworkStatusMonitor.IsServerConnectionReady())
            return;

        if (PendingJobsCount > 0)
            RunQueue();
        else
            RunQueuedUpdatesIfServerQueueDrained().RunAndForget(e => ExceptionHandler.OnUnhandledException(e));
    }

    /// <summary>
    /// HTTP 404 is treated as not recoverable, in addition to every code the base implementation
    /// rejects.
    /// </summary>
    protected override bool IsRecoverable(HttpStatusCode code) {
        return code != HttpStatusCode.NotFound && base.IsRecoverable(code);
    }
}
