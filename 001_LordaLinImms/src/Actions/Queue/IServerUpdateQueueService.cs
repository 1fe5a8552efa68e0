using System.Diagnostics.CodeAnalysis;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Services;

namespace LordaLin.Imms.Actions.Queue;

/// <summary>
/// A service with the ability to queue server unit of work instances that are committed
/// one by one and have their parent entity updated on any new job finishing. The services
/// have general support for helper IServerUpdateExceptionHandler instances that intercept
/// any exceptions. This allows a new set of errors to be deduced from HttpException instances,
/// e.g. 409 conflict.
/// </summary>
public interface IServerUpdateQueueService
    : IQueueService<ServerUpdateJob>,
        IBackgroundService,
        ISessionScopedService
{
    /// <summary>
    /// Error handling policy of the queue.
    /// </summary>
    ServerUpdateQueueErrorPolicy ErrorPolicy { get; set; }

    /// <summary>
    /// The latest error that occurred while processing the queue if any, wrapped into an AggregateException.
    /// </summary>
    Exception? LastError { get; }

    /// <summary>
    /// Whether discarded jobs should also be logged.
    /// </summary>
    bool LogDiscardedJobs { get; set; }

    /// <summary>
    /// Inserts a new request into the queued requests and returns an unit of work instance to be
    /// passed for execution.
    /// </summary>
    Task<ServerUpdateJob> Enqueue<TAction, TSnapshot>(
        TSnapshot snapshot,
        IEnumerable<IServerUpdateDependency>? dependencies = null,
        Action<ServerUpdateJob>? configure = null,
        CancellationToken ct = default
    )
        where TAction : IServerUpdateAction<TSnapshot>
        where TSnapshot : IServerUpdateSnapshot;

    /// <summary>
    /// Inserts a new request into the queued requests and returns an unit of work instance to be
    /// passed for execution.
    /// </summary>
    Task<ServerUpdateJob> SaveQueuedJob<TAction, TSnapshot>(
        DataContext dc,
        TSnapshot snapshot,
        IEnumerable<IServerUpdateDependency>? dependencies = null,
        Action<ServerUpdateJob>? configure = null,
        CancellationToken ct = default
    )
        where TAction : IServerUpdateAction<TSnapshot>
        where TSnapshot : IServerUpdateSnapshot;

    /// <summary>
    /// Executes snapshot-specific queue bindings for a saved job.
    /// </summary>
    void ActivateQueuedJob<TSnapshot>(ServerUpdateJob job, TSnapshot snapshot)
        where TSnapshot : IServerUpdateSnapshot;

    /// <summary>
    /// Marks crash-loop-blocked jobs as pending and wakes the queue after user-initiated sync.
    /// </summary>
    Task<bool> RetryCrashLoopBlockedJobsFromUserSyncAsync(CancellationToken ct = default);

    /// <summary>
    /// Inserts a new request into the queued requests.
    /// </summary>
    Task Retry(ServerUpdateJob job);

    /// <summary>
    /// Discards the given request queue job from the queue.
    /// </summary>
    Task Discard(ServerUpdateJob job, bool rollback = true);

    /// <summary>
    /// Flags every queued job that touches the given entity, so that discarding rolls it back.
    /// Returns the number of jobs marked.
    /// </summary>
    Task<int> MarkQueuedJobsForDiscardRollback(
        Type entityType,
        long entityId,
        CancellationToken ct = default
    );

    /// <summary>
    /// Returns file digests for upload-queue task templates that contain file values.
    /// </summary>
    [RequiresUnreferencedCode(
        "Uses reflection to access FormData property on action types"
    )]
    Task<IReadOnlyCollection<byte[]>> GetUploadQueueFileDigestsAsync(
        CancellationToken ct = default
    );
}
