/*
 * Serializes form state to a persistence facade and reads it back, running writes and deletions
 * one at a time in the order they were queued. Store and ClearAsync enqueue operations. A
 * coordinator takes the single-slot semaphore as a lease, grants each queue head its turn, and
 * releases the lease once the queue drains. Repeated Store calls for one key from the same
 * synchronization context and scheduler merge into one pending write that saves only the newest
 * form. Restore runs only if it can take the same semaphore without waiting, so it is skipped
 * while a lease is held. Queue and operation bookkeeping happens under stateLock, while task
 * completions, cancellation and semaphore releases run after that lock is released.
 */
using System.Text.Json;
using LordaLin.Imms.Diagnostics;
using CaseCreateAutoSave = LordaLin.Imms.Models.CaseCreateAutoSave;
using FeedbackAutoSave = LordaLin.Imms.Models.FeedbackAutoSave;
using IAutoSave = LordaLin.Imms.Models.IAutoSave;
using IRestorable = LordaLin.Imms.Models.IRestorable;
using System.Collections.Immutable;
using LordaLin.Imms.Utilities;
using NativeFormAutoSave = LordaLin.Imms.Models.NativeFormAutoSave;
using PdfFormAutoSave = LordaLin.Imms.Models.PdfFormAutoSave;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Manages automatic saving and restoration of form states to persistent storage.
/// Ensures forms can be recovered across application restarts.
/// </summary>
public class FormAutoSaveManager : IFormAutoSaveManager
{
    /// <summary>
    /// Exact CLR types permitted to deserialize. This is a set of concrete known auto-save
    /// payloads (not an abstract base/union type), so the lookup is keyed by Type identity.
    /// </summary>
    private static readonly ImmutableHashSet<Type> AllowedDeserializationTypes =
    [
        typeof(NativeFormAutoSave),
        typeof(PdfFormAutoSave),
        typeof(FeedbackAutoSave),
        typeof(CaseCreateAutoSave)
    ];

    private readonly IAutoSavePersistenceFacade persistence;
    /// <summary>
    /// Current coordinator, or null when none is active. It is set back to null when the queue
    /// empties under a held lease or when the coordinator aborts.
    /// </summary>
    private Coordinator? coordinator;
    /// <summary>
    /// Single slot shared by the coordinator lease and Restore, so a restore never overlaps a
    /// queued write or deletion.
    /// </summary>
    private readonly SemaphoreSlim semaphore = new(1, 1);
    /// <summary>
    /// Guards the queue, acceptingStores and every mutable flag and counter on Operation and
    /// Caller.
    /// </summary>
    private readonly Lock stateLock = new();
    /// <summary>
    /// Operations in run order. The head leaves only when it finishes, is dropped as canceled, or
    /// the coordinator aborts.
    /// </summary>
    private readonly Queue<Operation> operations = new();
    /// <summary>
    /// Per key, the store that later Store calls may still join. The entry is removed as soon as
    /// that store is sealed.
    /// </summary>
    private readonly Dictionary<string, StoreOperation> acceptingStores = new(StringComparer.Ordinal);

    public FormAutoSaveManager(IAutoSavePersistenceFacade persistence)
    {
        this.persistence = persistence ?? throw new ArgumentNullException(nameof(persistence));
    }

    /// <summary>
    /// Saves the current form state to persistent storage.
    /// </summary>
    /// <param name="restorable">Form instance to save</param>
    /// <param name="ct">Cancellation token for async operation</param>
    /// <returns>Task that completes when save is finished</returns>
    /// <exception cref="ArgumentNullException">Thrown when restorable is null</exception>
    /// <exception cref="InvalidOperationException">Thrown when AutoSaveKey is null or empty</exception>
    public async Task Store(IRestorable restorable, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(restorable);
        if (restorable.AutoSaveType is null) throw new InvalidOperationException("AutoSaveType");
        var autoSaveKey = restorable.AutoSaveKey;
        if (string.IsNullOrEmpty(autoSaveKey)) throw new InvalidOperationException("AutoSaveKey");

        // A token that is already canceled throws here, before anything is queued. Later
        // cancellation only ends this caller's wait, because callers never cancel store
        // operations.
        ct.ThrowIfCancellationRequested();

        // Captured so that only calls from the same context and scheduler merge into one pending
        // store.
        var captureContext = SynchronizationContext.Current;
        var captureScheduler = TaskScheduler.Current;
        StoreOperation? operation;
        var startNew = false;

        lock (this.stateLock)
        {
            // A new store is needed when none is accepting for this key, the registered one is
            // sealed, or it was started from a different context or scheduler.
            if (!this.acceptingStores.TryGetValue(autoSaveKey, out operation) ||
                operation.IsSealed || operation.Context != captureContext ||
                operation.Scheduler != captureScheduler)
            {
                // Sealing the old store leaves it queued, so its own write still happens before
                // the new one.
                if (operation is { IsSealed: false })
                {
                    operation.IsSealed = true;
                }

                operation = new StoreOperation(this, autoSaveKey, captureContext, captureScheduler);
                this.acceptingStores[autoSaveKey] = operation;
                this.operations.Enqueue(operation);
                startNew = true;
            }
            // The newest form replaces any earlier one. For example, three quick Store calls for
            // one key before its turn produce one write, of the third form.
            operation.Latest = restorable;
            ++operation.LiveCallers;
        }

        // Only the call that created the operation starts it; joining callers just wait on the
        // same outcome.
        if (startNew) StartOperation(operation);
        await WaitForOperation(operation, ct);
    }

    /// <summary>
    /// Restores a form's state from persistent storage if a saved state exists.
    /// </summary>
    /// <param name="restorable">Form instance to restore</param>
    /// <param name="ct">Cancellation token for async operation</param>
    /// <returns>Task that completes when restoration is finished</returns>
    public async Task Restore(IRestorable restorable, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(restorable);
        if (restorable.AutoSaveType is null) throw new InvalidOperationException("AutoSaveType");
        var autoSaveKey = restorable.AutoSaveKey;
        if (string.IsNullOrEmpty(autoSaveKey)) throw new InvalidOperationException("AutoSaveKey");

        // Zero timeout: if the slot is held by a coordinator or another restore, this returns
        // without restoring. The early return sits before the try, so the finally releases only a
        // slot that was actually taken.
        if (!await this.semaphore.WaitAsync(0, ct)) return;
        try
        {
            // Missing, blank, unreadable or disallowed content yields null, and the form is left
            // untouched.
            IAutoSave? iAutoSave = TryDeserialize(await LoadAutoSaveJson(autoSaveKey, restorable.AutoSaveType, ct), restorable.AutoSaveType);
            if (iAutoSave is null) return;
            restorable.Restore(iAutoSave);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception e)
        {
            // Cancellation propagates, while any other failure, including one thrown by the form's
            // own Restore, is reported and swallowed.
            ExceptionHandler.OnIgnoredException(e);
        }
        finally
        {
            this.semaphore.Release();
        }
    }

    /// <summary>
    /// Checks if a saved state exists for the given form without restoring it.
    /// </summary>
    /// <param name="restorable">Form instance to check</param>
    /// <param name="ct">Cancellation token for async operation</param>
    /// <returns>True if saved state exists, false otherwise</returns>
    public async Task<bool> HasAutoSaveAsync(IRestorable restorable, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(restorable);
        var autoSaveKey = restorable.AutoSaveKey;
        if (string.IsNullOrEmpty(autoSaveKey)) throw new InvalidOperationException("AutoSaveKey");

        // Checks existence first so a missing save costs no load. Unlike Restore, this does not
        // take the semaphore, so it can run while writes are queued.
        if (!HasTypedAutoSave(autoSaveKey, restorable.AutoSaveType)) return false;

        try
        {
            // True only when the content loads and deserializes to an allowed type, so a corrupt
            // save counts as none.
            return TryDeserialize(await LoadAutoSaveJson(autoSaveKey, restorable.AutoSaveType, ct), restorable.AutoSaveType) is not null;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception e)
        {
            ExceptionHandler.OnIgnoredException(e);
            return false;
        }
    }

    /// <summary>
    /// Synchronously seals any pending store for the key and removes the persisted state.
    /// </summary>
    public void Clear(IRestorable restorable)
    {
        ValidateClear(restorable);
        var autoSaveKey = restorable.AutoSaveKey!;
        lock (this.stateLock)
        {
            // Sealing makes any later Store for this key start a new operation instead of joining
            // an older one.
            SealAcceptingStore(autoSaveKey);
            // Stores already queued for this key drop their payload so they complete without writing.
            foreach (var queued in this.operations)
            {
                if (queued is StoreOperation pending && pending.Key == autoSaveKey) pending.Latest = null;
            }
        }

        // The removal runs at once on the calling thread, outside the queue and without the
        // semaphore.
        ClearAutoSave(restorable);
    }

    /// <summary>
    /// Queues removal inside the shared state transition. Cancelling the returned task detaches
    /// this caller; once no caller remains, the pending removal is canceled.
    /// </summary>
    public async Task ClearAsync(IRestorable restorable, CancellationToken ct = default)
    {
        ValidateClear(restorable);
        var autoSaveKey = restorable.AutoSaveKey!;
        ct.ThrowIfCancellationRequested();

        // Every call gets its own operation; clears are never merged.
        var operation = new ClearOperation(this, restorable, SynchronizationContext.Current, TaskScheduler.Current);
        lock (this.stateLock)
        {
            // Sealed first, so a Store made after this call is queued behind the clear and its
            // write is not deleted.
            SealAcceptingStore(autoSaveKey);
            // This is the clear's only caller. When its token cancels and it is released, the
            // count drops to zero and the clear is canceled if it has not completed.
            ++operation.LiveCallers;
            this.operations.Enqueue(operation);
        }

        StartOperation(operation);
        await WaitForOperation(operation, ct);
    }

    /// <summary>
    /// Gets the last save date for a restorable.
    /// </summary>
    /// <param name="restorable">Form instance to query</param>
    /// <returns>Last save date or null if no save exists</returns>
    public DateTime? GetSaveDate(IRestorable restorable)
    {
        ArgumentNullException.ThrowIfNull(restorable);
        var autoSaveKey = restorable.AutoSaveKey;
        if (string.IsNullOrEmpty(autoSaveKey)) throw new InvalidOperationException("AutoSaveKey");

        return this.persistence.GetSaveDate(autoSaveKey);
    }

    /// <summary>
    /// Gets the physical autosave directory for <paramref name="restorableId"/>.
    /// </summary>
    public string GetAutoSavePath(string restorableId)
    {
        if (string.IsNullOrEmpty(restorableId)) throw new InvalidOperationException("restorableId");
        return this.persistence.GetAutoSavePath(restorableId);
    }

    /// <summary>
    /// Awaits an operation for one caller and then releases that caller exactly once, whether
    /// completion, failure or token cancellation comes first.
    /// </summary>
    private async Task WaitForOperation(Operation operation, CancellationToken ct)
    {
        var caller = new Caller(this, operation);
        // Only clears register a release on cancellation. Canceling a clear's last caller
        // therefore cancels the clear, while a store keeps running for its other callers and its
        // pending write.
        var registration = ct.CanBeCanceled && operation is not StoreOperation
            ? ct.Register(static state => 
            {
                var c = (Caller)state!;
                c.Manager.ReleaseCaller(c);
            }, caller)
            : default;
        try
        {
            try
            {
                var observedAtWaitCancellation = false;
                try
                {
                    // WaitAsync ends this caller's wait on cancellation without completing the
                    // operation itself.
                    await operation.Outcome.Task.WaitAsync(ct);
                }
                catch (OperationCanceledException) when (operation is StoreOperation && ct.IsCancellationRequested)
                {
                    // For a store, a canceled wait is not an error. The method returns normally
                    // unless the store has already finished, in which case its real result or
                    // failure is surfaced below.
                    observedAtWaitCancellation = true;
                }
                if (observedAtWaitCancellation && operation.Outcome.Task.IsCompleted)
                {
                    await operation.Outcome.Task;
                }
            }
            catch (Exception e)
            {
                lock (this.stateLock)
                {
                    // A failure this caller rethrows counts as observed, so it is not reported
                    // again as ignored.
                    if (ReferenceEquals(e, operation.Failure)) operation.IsFailureHandled = true;
                }
                throw;
            }
            finally
            {
                lock (this.stateLock)
                {
                    // Set under the lock so ReleaseCaller knows the wait is over and may report a
                    // leftover failure.
                    caller.WaitFinished = true;
                }
                ReleaseCaller(caller);
                // After this caller leaves, a failure that no remaining caller will see is
                // reported once.
                ReportUnobservedFailure(operation);
            }
        }
        finally
        {
            // Disposing the registration waits for a callback that is already running, so a
            // release triggered by the token cannot outlive this method.
            await registration.DisposeAsync();
        }
    }

    private void ReportUnobservedFailure(Operation operation)
    {
        Exception? exception;
        lock (this.stateLock)
        {
            exception = TakeUnobservedFailureLocked(operation);
        }
        if (exception is not null) ExceptionHandler.OnIgnoredException(exception);
    }

    private void StartOperation(Operation operation)
    {
        // Execution starts immediately but first awaits Turn, so no work happens until the
        // coordinator grants it.
        ExecuteOperationAsync(operation).RunAndForget(true);
        Coordinator? coordinatorToStart = null;
        CoordinatorActions? coordinatorActions = null;
        lock (this.stateLock)
        {
            // IsReady is what lets AdvanceLocked grant the turn; an operation enqueued but not yet
            // ready stays at the head ungranted.
            operation.IsReady = true;
            // With no coordinator, one is created and acquires the lease after the lock. A
            // coordinator that already holds the lease advances now, since the head may be this
            // operation. One still waiting for the lease advances when it gets it.
            if (this.coordinator is null)
            {
                this.coordinator = coordinatorToStart = new Coordinator();
            }
            else if (this.coordinator.LeaseHeld)
            {
                coordinatorActions = new CoordinatorActions();
                AdvanceLocked(this.coordinator, coordinatorActions);
            }
        }
        DispatchCoordinatorActions(coordinatorActions);
        // No lock is held while acquiring the async lease even when an operation completed earlier.
        if (coordinatorToStart is not null) StartCoordinator(coordinatorToStart);
    }

    /// <summary>
    /// Runs one operation after its turn and converts the result into the failure value that
    /// FinishOperation records.
    /// </summary>
    private async Task ExecuteOperationAsync(Operation operation)
    {
        Exception? failure = null;
        try
        {
            // Throws when the operation is dropped as canceled or its coordinator aborts before
            // the turn; whoever did that has already set Outcome.
            await operation.Turn.Task;
            // Catches a clear canceled after its turn was granted but before it started work.
            operation.CancellationToken.ThrowIfCancellationRequested();
            if (operation is StoreOperation store)
            {
                IRestorable? latest;
                lock (this.stateLock)
                {
                    // Sealed before the payload is taken, so no later Store can add a form that
                    // this write would miss. The key is freed only if this store is still the
                    // registered one.
                    store.IsSealed = true;
                    SealAcceptingStore(store.Key, store);
                    latest = store.Latest;
                    store.Latest = null;
                }
                // A synchronous Clear may have dropped the payload while this store was queued.
                if (latest is null) return;

                var autoSave = latest.Save();
                // The operation's own token is passed, so an abort can cancel a write in flight.
                await this.persistence.Store(store.Key, Serialize(autoSave), operation.CancellationToken);
            }
            else
            {
                ClearAutoSave(((ClearOperation)operation).Restorable!);
            }
        }
        catch (OperationCanceledException exception)
        {
            failure = exception;
        }
        catch (Exception exception) when (operation is ClearOperation)
        {
            // Clear failures become the operation's failure, so ClearAsync callers see them.
            failure = exception;
        }
        catch (Exception exception)
        {
            // A store failure other than cancellation is only reported, and the store still
            // completes successfully for its callers.
            ExceptionHandler.OnIgnoredException(exception);
        }
        finally
        {
            // Only an operation that held the turn moves the queue on; one that never got it was
            // already taken out.
            if (operation.HasTurn) FinishOperation(operation, failure);
            // Always runs, so the form reference is dropped and the token source can be disposed
            // once no callers remain.
            CompleteExecution(operation);
        }
    }

    private void ReleaseCaller(Caller caller)
    {
        // Reached from both the token callback and WaitForOperation; the exchange makes only the
        // first call count.
        if (Interlocked.Exchange(ref caller.IsReleased, 1) != 0) return;
        CancellationTokenSource? cancellation = null;
        CoordinatorActions? coordinatorActions = null;
        CancellationTokenSource? disposal;
        Exception? reportedFailure;
        lock (this.stateLock)
        {
            // The last caller leaving an unfinished clear cancels it; stores are never canceled
            // this way.
            if (--caller.Operation.LiveCallers == 0 && !caller.Operation.IsComplete && caller.Operation is not StoreOperation)
            {
                caller.Operation.IsCanceled = true;
                // Counted as an open dispatch so the token source is not disposed while Cancel
                // runs after the lock.
                cancellation = BeginCancellationLocked(caller.Operation);
                // With the lease held, advancing lets a canceled head that never got its turn be
                // dropped right away.
                if (this.coordinator?.LeaseHeld == true)
                {
                    coordinatorActions = new CoordinatorActions();
                    AdvanceLocked(this.coordinator, coordinatorActions);
                }
            }
            disposal = TryDisposeLocked(caller.Operation);
            // Reporting waits until the caller's wait has ended, because the catch in
            // WaitForOperation may still mark the failure as seen.
            reportedFailure = caller.WaitFinished ? TakeUnobservedFailureLocked(caller.Operation) : null;
        }
        disposal?.Dispose();
        if (reportedFailure is not null) ExceptionHandler.OnIgnoredException(reportedFailure);
        DispatchCoordinatorActions(coordinatorActions);
        // Cancel runs last and outside the lock, since token callbacks can run synchronously.
        Cancel(caller.Operation, cancellation);
    }

    private void StartCoordinator(Coordinator coordinatorToStart)
    {
        AcquireLeaseAsync(coordinatorToStart).RunAndForget(true);
    }

    private async Task AcquireLeaseAsync(Coordinator coordinatorToAcquire)
    {
        var leaseAcquired = false;
        try
        {
            // Waits until the slot is free, possibly behind a Restore.
            await this.semaphore.WaitAsync();
            leaseAcquired = true;
            CoordinatorActions coordinatorActions;
            lock (this.stateLock)
            {
                // A coordinator that was replaced or aborted while waiting hands the slot straight
                // back.
                if (!ReferenceEquals(this.coordinator, coordinatorToAcquire))
                {
                    coordinatorActions = new CoordinatorActions { ReleaseLease = true };
                }
                else
                {
                    coordinatorToAcquire.LeaseHeld = true;
                    coordinatorActions = new CoordinatorActions();
                    AdvanceLocked(coordinatorToAcquire, coordinatorActions);
                }
            }
            DispatchCoordinatorActions(coordinatorActions);
        }
        catch (Exception exception)
        {
            // Any failure here aborts everything queued under this coordinator. leaseAcquired
            // tells the abort whether this method took the slot.
            AbortCoordinator(coordinatorToAcquire, exception, leaseAcquired);
        }
    }

    private void FinishOperation(Operation operation, Exception? failure)
    {
        CoordinatorActions? coordinatorActions = null;
        Exception? reportedFailure;
        lock (this.stateLock)
        {
            operation.IsComplete = true;
            operation.Failure = failure;
            reportedFailure = TakeUnobservedFailureLocked(operation);
            // The head is dequeued only if it still belongs to the live lease-holding coordinator.
            // After an abort the queue was already cleared, so nothing is removed twice.
            if (ReferenceEquals(operation.Coordinator, this.coordinator) &&
                this.coordinator?.LeaseHeld == true &&
                this.operations.Count > 0 &&
                ReferenceEquals(this.operations.Peek(), operation))
            {
                this.operations.Dequeue();
                coordinatorActions = new CoordinatorActions();
                AdvanceLocked(this.coordinator, coordinatorActions);
            }
        }
        if (reportedFailure is not null) ExceptionHandler.OnIgnoredException(reportedFailure);
        DispatchCoordinatorActions(coordinatorActions);
        if (failure is null)
        {
            operation.Outcome.TrySetResult();
        }
        else
        {
            // A canceled operation ends as a faulted task carrying OperationCanceledException
            // rather than as a canceled task.
            operation.Outcome.TrySetException(failure);
            // This method is not an async continuation: observe once through the non-throwing getter.
            _ = operation.Outcome.Task.Exception;
        }
    }

    /// <summary>
    /// Returns a failure to report only when no caller remains to observe it and it has not been
    /// seen, and marks it seen so it is reported at most once. A canceled clear is never reported.
    /// </summary>
    private static Exception? TakeUnobservedFailureLocked(Operation operation)
    {
        if (operation.LiveCallers != 0 || operation.Failure is null || operation.IsFailureHandled)
            return null;
        if (operation is ClearOperation && operation.Failure is OperationCanceledException)
            return null;
        operation.IsFailureHandled = true;
        return operation.Failure;
    }

    private void AdvanceLocked(Coordinator activeCoordinator, CoordinatorActions actions)
    {
        // Drops canceled operations from the head until a live one is reached. One that already
        // has its turn stays, because it is running and will finish itself.
        while (this.operations.Count > 0 && this.operations.Peek().IsCanceled && !this.operations.Peek().HasTurn)
        {
            var canceled = this.operations.Dequeue();
            canceled.IsComplete = true;
            // A dropped store frees its key, so a later Store does not join an operation that will
            // never run.
            if (canceled is StoreOperation store) SealAcceptingStore(store.Key, store);
            ReleaseModelReferences(canceled);
            actions.CanceledOperations.Add(canceled);
        }

        // With the queue empty, the coordinator retires and the lease is released after the lock,
        // so the next operation starts a fresh coordinator.
        if (this.operations.Count == 0)
        {
            if (!ReferenceEquals(this.coordinator, activeCoordinator)) return;
            this.coordinator = null;
            activeCoordinator.LeaseHeld = false;
            actions.ReleaseLease = true;
            return;
        }

        var next = this.operations.Peek();
        // The head is granted only once it is ready. For example, with a queue of a canceled clear
        // followed by a ready store, the clear is dropped and the store gets its turn in the same
        // pass.
        if (next is { IsReady: true, HasTurn: false })
        {
            next.HasTurn = true;
            next.Coordinator = activeCoordinator;
            actions.OperationToGrant = next;
        }
    }

    /// <summary>
    /// Completes tasks and releases the semaphore outside stateLock. RunContinuationsAsynchronously
    /// keeps awaiting code from running inline on this thread.
    /// </summary>
    private void DispatchCoordinatorActions(CoordinatorActions? actions)
    {
        if (actions is null) return;
        foreach (var canceled in actions.CanceledOperations)
        {
            canceled.Turn.TrySetCanceled(canceled.CancellationToken);
            canceled.Outcome.TrySetCanceled(canceled.CancellationToken);
        }
        actions.OperationToGrant?.Turn.TrySetResult();
        if (actions.ReleaseLease) this.semaphore.Release();
    }

    private void AbortCoordinator(Coordinator failedCoordinator, Exception exception, bool leaseAcquired)
    {
        Operation[]? affected = null;
        var releaseLease = leaseAcquired;
        lock (this.stateLock)
        {
            // Only an abort of the current coordinator empties the queue; a stale coordinator just
            // returns the slot if it took one.
            if (ReferenceEquals(this.coordinator, failedCoordinator))
            {
                affected = this.operations.ToArray();
                this.operations.Clear();
                // A deferred store may have never been queued; retire any path that could reopen it.
                this.acceptingStores.Clear();
                // When this coordinator is current, its LeaseHeld flag replaces leaseAcquired in
                // deciding whether to release the slot.
                releaseLease = failedCoordinator.LeaseHeld;
                failedCoordinator.LeaseHeld = false;
                this.coordinator = null;
            }
        }
        if (releaseLease) this.semaphore.Release();
        if (affected is null) return;

        foreach (var operation in affected)
        {
            // Every affected operation is faulted with the same exception, and its outcome is
            // marked observed so the single report below is the only one.
            operation.Turn.TrySetException(exception);
            operation.Outcome.TrySetException(exception);
            _ = operation.Outcome.Task.Exception;
            CancellationTokenSource? cancellation;
            lock (this.stateLock)
            {
                operation.IsComplete = true;
                // Operations that already hold the turn are still running; they drop their payload
                // in CompleteExecution instead.
                if (!operation.HasTurn) ReleaseModelReferences(operation);
                // Their tokens are canceled too, so a running write can stop.
                cancellation = BeginCancellationLocked(operation);
            }
            Cancel(operation, cancellation);
        }
        ExceptionHandler.OnIgnoredException(exception);
    }

    private static void Cancel(Operation operation, CancellationTokenSource? cancellation)
    {
        if (cancellation is null) return;
        try
        {
            cancellation.Cancel();
        }
        finally
        {
            // The finally closes the dispatch count even if a callback throws, so disposal is
            // never blocked by it.
            operation.Manager.CompleteCancellationDispatch(operation);
        }
    }

    private static CancellationTokenSource BeginCancellationLocked(Operation operation)
    {
        ++operation.CancellationDispatches;
        return operation.Cancellation;
    }

    private void CompleteCancellationDispatch(Operation operation)
    {
        CancellationTokenSource? disposal;
        lock (this.stateLock)
        {
            --operation.CancellationDispatches;
            disposal = TryDisposeLocked(operation);
        }
        disposal?.Dispose();
    }

    private void CompleteExecution(Operation operation)
    {
        CancellationTokenSource? disposal;
        lock (this.stateLock)
        {
            operation.ExecutionComplete = true;
            ReleaseModelReferences(operation);
            disposal = TryDisposeLocked(operation);
        }
        disposal?.Dispose();
    }

    /// <summary>
    /// Returns the token source only once, and only after execution has finished, no callers remain
    /// and no Cancel is in flight. The tuple sets IsDisposed and yields the source in one
    /// expression, so the caller can dispose it after the lock.
    /// </summary>
    private static CancellationTokenSource? TryDisposeLocked(Operation operation)
        => operation.IsDisposed || !operation.ExecutionComplete || operation.LiveCallers != 0 || operation.CancellationDispatches != 0
            ? null
            : (operation.IsDisposed = true, operation.Cancellation).Item2;

    /// <summary>
    /// Drops the form reference so a finished, canceled or aborted operation does not keep the form
    /// alive.
    /// </summary>
    private static void ReleaseModelReferences(Operation operation)
    {
        switch (operation)
        {
            case StoreOperation store: store.Latest = null; break;
            case ClearOperation clear: clear.Restorable = null; break;
        }
    }

    /// <summary>
    /// When expected is given, only that exact store is sealed, so an older store finishing does
    /// not seal a newer one registered under the same key.
    /// </summary>
    private void SealAcceptingStore(string key, StoreOperation? expected = null)
    {
        if (!this.acceptingStores.TryGetValue(key, out var operation) ||
            expected is not null && !ReferenceEquals(expected, operation))
        {
            return;
        }
        operation.IsSealed = true;
        this.acceptingStores.Remove(key);
    }

    /// <summary>
    /// Its identity marks one lease period; LeaseHeld is set once the semaphore has been taken.
    /// </summary>
    private sealed class Coordinator
    {
        public bool LeaseHeld { get; set; }
    }

    /// <summary>
    /// Work decided under stateLock and carried out by DispatchCoordinatorActions after the lock is
    /// released.
    /// </summary>
    private sealed class CoordinatorActions
    {
        public Operation? OperationToGrant { get; set; }
        public bool ReleaseLease { get; set; }
        public List<Operation> CanceledOperations { get; } = [];
    }

    /// <summary>
    /// State of one queued write or deletion. Apart from the task sources, its mutable members
    /// change only under the manager's stateLock.
    /// </summary>
    private abstract class Operation
    {
        protected Operation(
            FormAutoSaveManager manager,
            SynchronizationContext? context,
            TaskScheduler scheduler)
        {
            this.Manager = manager;
            this.Context = context;
            this.Scheduler = scheduler;
            this.CancellationToken = this.Cancellation.Token;
        }

        public FormAutoSaveManager Manager { get; }
        public SynchronizationContext? Context { get; }
        public TaskScheduler Scheduler { get; }
        public CancellationTokenSource Cancellation { get; } = new();
        public CancellationToken CancellationToken { get; }
        /// <summary>
        /// Completed when the coordinator grants this operation its run.
        /// </summary>
        public TaskCompletionSource Turn { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
        /// <summary>
        /// What callers await. It is set by FinishOperation, by being dropped as canceled, or by an
        /// abort.
        /// </summary>
        public TaskCompletionSource Outcome { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
        /// <summary>
        /// Callers still waiting; the token source is disposed only after this reaches zero.
        /// </summary>
        public int LiveCallers { get; set; }
        public int CancellationDispatches { get; set; }
        public bool IsReady { get; set; }
        public bool IsCanceled { get; set; }
        public bool IsComplete { get; set; }
        public bool HasTurn { get; set; }
        public bool ExecutionComplete { get; set; }
        public bool IsDisposed { get; set; }
        public Exception? Failure { get; set; }
        public bool IsFailureHandled { get; set; }
        public Coordinator? Coordinator { get; set; }
    }

    /// <summary>
    /// One pending write for Key: Latest holds the newest form to save, and IsSealed stops further
    /// calls from joining.
    /// </summary>
    private sealed class StoreOperation(
        FormAutoSaveManager manager,
        string key,
        SynchronizationContext? context,
        TaskScheduler scheduler) : Operation(manager, context, scheduler)
    {
        public string Key { get; } = key;
        // Reference assignment is atomic; mutate and dequeue under manager.stateLock.
        public IRestorable? Latest { get; set; }
        public bool IsSealed { get; set; }
    }

    private sealed class ClearOperation(
        FormAutoSaveManager manager,
        IRestorable restorable,
        SynchronizationContext? context,
        TaskScheduler scheduler) : Operation(manager, context, scheduler)
    {
        public IRestorable? Restorable { get; set; } = restorable;
    }

    /// <summary>
    /// One waiting call; IsReleased is an int so Interlocked.Exchange can claim the release.
    /// </summary>
    private sealed class Caller(FormAutoSaveManager manager, Operation operation)
    {
        public FormAutoSaveManager Manager { get; } = manager;
        public Operation Operation { get; } = operation;
        public int IsReleased;
        public bool WaitFinished;
    }

    private static string Serialize(IAutoSave autoSave) => FormAutoSaveJsonSerializer.Serialize(autoSave);

    /// <summary>
    /// Dispatches deserialization on the concrete type metadata. Only types present in
    /// <see cref="AllowedDeserializationTypes"/> are deserialized; anything else is rejected
    /// (returns <c>null</c>) without attempting deserialization.
    /// </summary>
    private static IAutoSave? Deserialize(string contents, Type type)
    {
        return !AllowedDeserializationTypes.Contains(type) ? null : DeserializeJson(contents, type);
    }

    /// <summary>
    /// JSON deserialization path for trusted-public auto-save payloads.
    /// </summary>
    private static IAutoSave? DeserializeJson(string json, Type type)
        => FormAutoSaveJsonSerializer.Deserialize(json, type, AllowedDeserializationTypes);

    /// <summary>
    /// Uses the type-aware load when the facade supports it, otherwise loads by key alone.
    /// </summary>
    private Task<string> LoadAutoSaveJson(string restorableId, Type autoSaveType, CancellationToken ct)
        => this.persistence is ITypedAutoSavePersistenceFacade typedPersistence
            ? typedPersistence.Load(restorableId, autoSaveType, ct)
            : this.persistence.Load(restorableId, ct);

    private bool HasTypedAutoSave(string restorableId, Type autoSaveType)
        => this.persistence is ITypedAutoSavePersistenceFacade typedPersistence
            ? typedPersistence.Exists(restorableId, autoSaveType)
            : this.persistence.Exists(restorableId);

    private static IAutoSave? TryDeserialize(string json, Type type)
    {
        // Blank content counts as no save, and deserialization errors are reported and also turn
        // into null.
        if (string.IsNullOrWhiteSpace(json)) return null;
        try { return Deserialize(json, type); }
        catch (Exception e)
        {
            ExceptionHandler.OnIgnoredException(e);
            return null;
        }
    }

    /// <summary>
    /// Validates prerequisites for deleting a restorable's auto-save state.
    /// </summary>
    /// <param name="restorable">Form instance whose auto-save state would be deleted.</param>
    private static void ValidateClear(IRestorable restorable)
    {
        ArgumentNullException.ThrowIfNull(restorable);
        if (string.IsNullOrEmpty(restorable.AutoSaveKey)) throw new InvalidOperationException("AutoSaveKey");
        if (restorable.AutoSaveType is null) throw new InvalidOperationException("AutoSaveType");
    }

    /// <summary>
    /// Deletes the persisted auto-save state for the supplied restorable.
    /// </summary>
    /// <param name="restorable">Form instance whose auto-save state should be removed.</param>
    private void ClearAutoSave(IRestorable restorable) => this.persistence.Remove(restorable.AutoSaveKey!);
}
