/*
 * Runs a local entity edit and queues the resulting server-update snapshot, or checks an already
 * built snapshot before queuing it. Every ExecuteAndEnqueue overload ends in the one taking a
 * delegate. That overload opens a transaction it owns and runs the edit to get a snapshot. It then
 * asks the first matching per-entity snapshot processor whether the snapshot may be queued, saves
 * the job, commits, and only then activates the job. A rejected snapshot rolls the edit back,
 * reports feedback, shows a message and throws. Enqueue makes the same check without a DataContext
 * and returns null on rejection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Actions.Queue.SnapshotProcessors;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Actions.Queue
{
    /// <summary>
    /// Processes a server update snapshot.
    /// </summary>
    public class ServerUpdateSnapshotProcessor(
        IServerUpdateQueueService queueService,
        IViewModelNavigator navigator,
        IFeedbackModelProcessor feedbackModelProcessor,
        IDataActionExecutor dataActionExecutor) : IServerUpdateSnapshotProcessor
    {
        /// <summary>
        /// The constructor parameters are captured into these null-checked fields; the processors
        /// in the list below receive the raw parameters directly.
        /// </summary>
        private readonly IServerUpdateQueueService queueService =
            queueService ?? throw new ArgumentNullException(nameof(queueService));

        private readonly IViewModelNavigator navigator =
            navigator ?? throw new ArgumentNullException(nameof(navigator));

        private readonly IFeedbackModelProcessor feedbackModelProcessor =
            feedbackModelProcessor ?? throw new ArgumentNullException(nameof(feedbackModelProcessor));

        /// <summary>
        /// Order matters: ProcessSnapshot takes the first processor whose CanProcessSnapshot
        /// returns true, so an earlier processor wins if two accept the same snapshot. All four
        /// share the queue service and data action executor given to this class.
        /// </summary>
        private readonly List<ISnapshotProcessor> snapshotProcessors =
        [
            new AssetSnapshotProcessor(queueService, dataActionExecutor),
            new CaseSnapshotProcessor(queueService, dataActionExecutor),
            new DeviceSnapshotProcessor(queueService, dataActionExecutor),
            new WorkTicketSnapshotProcessor(queueService, dataActionExecutor)
        ];

        /// <summary>
        /// TLocalAction only constrains the argument type; the call forwards unchanged to the
        /// overload without it.
        /// </summary>
        public async Task<EntityUpdateEnqueueResult<TSnapshot>> ExecuteAndEnqueue<TLocalAction, TAction, TSnapshot>(
            DataContext dc,
            TLocalAction localAction,
            Action<ServerUpdateJob>? configure = null,
            CancellationToken ct = default)
            where TLocalAction : EntityUpdateLocalAction<TSnapshot>
            where TAction : IServerUpdateAction<TSnapshot>
            where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot =>
            await ExecuteAndEnqueue<TAction, TSnapshot>(dc, localAction, configure, ct);

        /// <summary>
        /// Passes null dependencies, so the next overload falls back to the snapshot's own
        /// GetDependencies().
        /// </summary>
        public async Task<EntityUpdateEnqueueResult<TSnapshot>> ExecuteAndEnqueue<TAction, TSnapshot>(
            DataContext dc,
            EntityUpdateLocalAction<TSnapshot> localAction,
            Action<ServerUpdateJob>? configure,
            CancellationToken ct = default)
            where TAction : IServerUpdateAction<TSnapshot>
            where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot =>
            await ExecuteAndEnqueue<TAction, TSnapshot>(dc, localAction, dependencies: null, configure, ct);

        /// <summary>
        /// Wraps fixed dependencies in a factory. The null fallback is evaluated inside the lambda,
        /// so GetDependencies() reads the snapshot produced by the local edit rather than anything
        /// known before it ran.
        /// </summary>
        public async Task<EntityUpdateEnqueueResult<TSnapshot>> ExecuteAndEnqueue<TAction, TSnapshot>(
            DataContext dc,
            EntityUpdateLocalAction<TSnapshot> localAction,
            IEnumerable<IServerUpdateDependency>? dependencies = null,
            Action<ServerUpdateJob>? configure = null,
            CancellationToken ct = default)
            where TAction : IServerUpdateAction<TSnapshot>
            where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot =>
            await ExecuteAndEnqueue<TAction, TSnapshot>(
                dc,
                localAction,
                dependenciesFactory: (snapshot, _, _) => Task.FromResult(dependencies ?? snapshot.GetDependencies()),
                configure,
                ct);

        /// <summary>
        /// Checks arguments before binding localAction.Execute as the delegate, so a null action
        /// fails with ArgumentNullException.
        /// </summary>
        public async Task<EntityUpdateEnqueueResult<TSnapshot>> ExecuteAndEnqueue<TAction, TSnapshot>(
            DataContext dc,
            EntityUpdateLocalAction<TSnapshot> localAction,
            EntityUpdateDependenciesFactory<TSnapshot> dependenciesFactory,
            Action<ServerUpdateJob>? configure = null,
            CancellationToken ct = default)
            where TAction : IServerUpdateAction<TSnapshot>
            where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot
        {
            ArgumentNullException.ThrowIfNull(dc);
            ArgumentNullException.ThrowIfNull(localAction);
            return await ExecuteAndEnqueue<TAction, TSnapshot>(
                dc,
                localAction.Execute,
                dependenciesFactory,
                configure,
                ct);
        }

        public async Task<EntityUpdateEnqueueResult<TSnapshot>> ExecuteAndEnqueue<TAction, TSnapshot>(
            DataContext dc,
            Func<DataContext, CancellationToken, Task<TSnapshot>> executeLocalAction,
            EntityUpdateDependenciesFactory<TSnapshot> dependenciesFactory,
            Action<ServerUpdateJob>? configure = null,
            CancellationToken ct = default)
            where TAction : IServerUpdateAction<TSnapshot>
            where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot
        {
            ArgumentNullException.ThrowIfNull(dc);
            ArgumentNullException.ThrowIfNull(executeLocalAction);
            // A caller-owned transaction is refused, including a nested call on a DataContext
            // already inside another ExecuteAndEnqueue. Without this check, the commit below would
            // not be the final one, and activation could run before the outer commit.
            if (dc.Database.CurrentTransaction != null)
            {
                throw new InvalidOperationException(
                    $"{nameof(ExecuteAndEnqueue)} requires ownership of the database transaction so the queued job is activated only after commit.");
            }

            // The transaction is disposed at the end of the method, after ActivateQueuedJob has
            // run.
            await using var tx = await dc.BeginTransactionAsync(ct);
            ServerUpdateJob job;
            TSnapshot snapshot;
            try
            {
                // Local edit
                snapshot = await executeLocalAction(dc, ct);

                // Inspect the etc server object to determine if we should enqueue it.
                var result = await ProcessSnapshot(dc, snapshot, ct);
                // Rollback undoes the local edit, and clearing the change tracker drops the edited
                // entities so a later SaveChanges on dc cannot write them again. Feedback and
                // navigation run before the throw, so the user sees the message even though the
                // caller gets an exception.
                if (!result.CanAddToQueue)
                {
                    await tx.RollbackAsync(ct);
                    dc.ChangeTracker.Clear();
                    await ProcessRejectedSnapshot(result, ct);
                    throw new ServerUpdateSnapshotRejectedException(result);
                }

                // Persist the job
                var dependencies = dependenciesFactory == null
                    ? snapshot.GetDependencies()
                    : await dependenciesFactory(snapshot, dc, ct);
                // Dependencies come from the factory, or from GetDependencies() when the factory
                // is null; the same DataContext is handed to the queue service.
                job = await queueService.SaveQueuedJob<TAction, TSnapshot>(
                    dc,
                    snapshot,
                    dependencies, 
                    configure, 
                    ct);

                // Commits the local edit and the saved job together; nothing is activated unless
                // this succeeds.
                await tx.CommitAsync(ct);
            }
            catch
            {
                // Runs on any failure, including cancellation and the rejection exception thrown
                // above, then rethrows the original exception. The uncommitted transaction is left
                // to the await-using disposal.
                dc.ChangeTracker.Clear();
                throw;
            }

            // Activation is outside the try: if it throws, the edit and job are already committed
            // and the change tracker is not cleared.
            queueService.ActivateQueuedJob(job, snapshot);

            return new EntityUpdateEnqueueResult<TSnapshot>(snapshot, job);
        }

        /// <summary>
        /// Uses the snapshot's own dependencies; the next overload then treats them as given rather
        /// than null.
        /// </summary>
        public async Task<ServerUpdateJob?> Enqueue<TAction, TSnapshot>(
            TSnapshot snapshot,
            Action<ServerUpdateJob>? configure,
            CancellationToken ct)
            where TAction : IServerUpdateAction<TSnapshot>
            where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot =>
            await Enqueue<TAction, TSnapshot>(snapshot, snapshot.GetDependencies(), configure, ct);

        public async Task<ServerUpdateJob?> Enqueue<TAction, TSnapshot>(
            TSnapshot snapshot,
            IEnumerable<IServerUpdateDependency>? dependencies = null,
            Action<ServerUpdateJob>? configure = null,
            CancellationToken ct = default)
            where TAction : IServerUpdateAction<TSnapshot>
            where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot
        {
            // A null snapshot skips the processor check and is passed straight to the queue
            // service.
            IEntityUpdateSnapshot? entitySnapshot = snapshot;
            if (entitySnapshot == null)
            {
                return await queueService.Enqueue<TAction, TSnapshot>(snapshot, dependencies, configure, ct);
            }

            // Inspect the etc server object to determine if we should enqueue it.
            var result = await ProcessSnapshot(entitySnapshot, ct);
            // Unlike ExecuteAndEnqueue, there is no local edit to undo here: a rejection reports
            // and returns null instead of throwing.
            if (result.CanAddToQueue)
            {
                return await queueService.Enqueue<TAction, TSnapshot>(snapshot, dependencies, configure, ct);
            }

            await ProcessRejectedSnapshot(result, ct);
            return null;
        }

        /// <summary>
        /// Given a snapshot, determines if the snapshot should be put into the queue
        /// </summary>
        /// <returns>A result whose CanAddToQueue is true to add, false to not add</returns>
        private async Task<ServerUpdateSnapshotProcessorResult> ProcessSnapshot<TSnapshot>(
            TSnapshot snapshot,
            CancellationToken ct = default)
            where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot
        {
            ArgumentNullException.ThrowIfNull(snapshot);
            // A snapshot with no matching processor is always allowed. Its result carries the
            // snapshot's runtime type and no error message.
            var processor = snapshotProcessors.FirstOrDefault(processor => processor.CanProcessSnapshot(snapshot));
            if (processor == null)
            {
                return new ServerUpdateSnapshotProcessorResult(snapshot.GetType(), CanAddToQueue: true);
            }

            return await processor.ProcessSnapshot(snapshot, ct);
        }

        /// <summary>
        /// Same selection as the overload above, but the chosen processor gets the DataContext, so
        /// its checks see uncommitted changes made inside the caller's transaction.
        /// </summary>
        private async Task<ServerUpdateSnapshotProcessorResult> ProcessSnapshot<TSnapshot>(
            DataContext dc,
            TSnapshot snapshot,
            CancellationToken ct = default)
            where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot
        {
            ArgumentNullException.ThrowIfNull(dc);
            ArgumentNullException.ThrowIfNull(snapshot);
            var processor = snapshotProcessors.FirstOrDefault(processor => processor.CanProcessSnapshot(snapshot));
            if (processor == null)
            {
                return new ServerUpdateSnapshotProcessorResult(snapshot.GetType(), CanAddToQueue: true);
            }

            return await processor.ProcessSnapshot(dc, snapshot, ct);
        }

        private async Task ProcessRejectedSnapshot(
            ServerUpdateSnapshotProcessorResult result,
            CancellationToken ct)
        {
            // Feedback is recorded only when there is a message. Navigation below always runs,
            // even when ErrorMessage is null or empty.
            if (!string.IsNullOrEmpty(result.ErrorMessage))
            {
                await feedbackModelProcessor.Process(
                    new FeedbackModel
                    {
                        Labels = [AppConstants.FeedbackNotAddedToQueue],
                        Comments = result.ErrorMessage,
                        UserInitiatedFeedback = false
                    },
                    progressContext: null,
                    ct: ct);
            }

            await navigator.NavigateMessage(result.ErrorMessage, ct: ct);
        }
    }

    /// <summary>
    /// Exception thrown when a snapshot is rejected and not added to the queue.
    /// </summary>
    public sealed class ServerUpdateSnapshotRejectedException(
        ServerUpdateSnapshotProcessorResult result)
        : Exception(result?.ErrorMessage ?? "Server update snapshot was rejected.")
    {
        /// <summary>
        /// A null result still throws ArgumentNullException. The fallback text only keeps the
        /// message expression from dereferencing null.
        /// </summary>
        public ServerUpdateSnapshotProcessorResult Result { get; } = result ?? throw new ArgumentNullException(nameof(result));
    }

    /// <summary>
    /// The result of processing a snapshot.
    /// </summary>
    public record ServerUpdateSnapshotProcessorResult(Type? Type = null, bool CanAddToQueue = true, string? ErrorMessage = null);
}
