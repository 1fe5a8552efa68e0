/*
 * Caches access tokens per key and lets concurrent callers share one in-flight authorization or
 * refresh per key. Start and Stop move the service through its states. Stop, and a restart from
 * Stopped, clear every map and bump cacheGeneration. RemoveAsync bumps only that key's generation.
 * Every map change and every generation check happens under lifecycleLock. Work that finishes
 * after its generation has changed is therefore never cached. State changes are queued under that
 * lock and raised as StateChanged events outside it.
 */
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using LordaLin.Imms.Services;

namespace LordaLin.Imms.Utilities.RemoteDrawings;

public sealed class InMemoryRemoteDrawingTokenCache : IRemoteDrawingTokenCache, ISessionScopedService, IBackgroundService
{
    private readonly TimeProvider timeProvider;
    /// <summary>
    /// Holds only tokens that were usable or refreshable when they were stored.
    /// </summary>
    private readonly ConcurrentDictionary<RemoteDrawingTokenCacheKey, RemoteDrawingToken> tokens = new();
    private readonly ConcurrentDictionary<RemoteDrawingTokenCacheKey, InFlightRemoteDrawingAuthorization> inFlightAuthorizations = new();
    private readonly ConcurrentDictionary<RemoteDrawingTokenCacheKey, InFlightRemoteDrawingRefresh> inFlightRefreshes = new();
    /// <summary>
    /// A key with no entry counts as generation 0. RemoveAsync raises it, for example from 0 to 1,
    /// so a create that captured 0 sees 1 on completion and returns null without caching.
    /// </summary>
    private readonly ConcurrentDictionary<RemoteDrawingTokenCacheKey, long> keyGenerations = new();
    /// <summary>
    /// Filled under lifecycleLock so the queue order matches the order of the transitions.
    /// PublishStateChanges drains it after that lock is released, so handlers never run while it is
    /// held.
    /// </summary>
    private readonly ConcurrentQueue<ServiceState> pendingStateChanges = new();
    private readonly Lock lifecycleLock = new();
    private readonly Lock stateChangedLock = new();
    private bool publishingStateChanges;
    /// <summary>
    /// Stays above zero from Stop's first lock section to its last. Start does nothing during that
    /// time.
    /// </summary>
    private int stopOperationsInProgress;
    private long cacheGeneration;
    private long state;

    public InMemoryRemoteDrawingTokenCache(TimeProvider? timeProvider = null)
    {
        this.timeProvider = timeProvider ?? TimeProvider.System;
    }

    public event EventHandler<ServiceStateEventArgs>? StateChanged;
    public ServiceState State => (ServiceState)Volatile.Read(ref state);
    /// <summary>
    /// Works in two phases. Starting is set and published first, then Running is set only if no
    /// Stop ran in between. Calls made while Starting, Running or Stopping return at once.
    /// </summary>
    public Task Start(CancellationToken ct = default)
    {
        long startGeneration;
        bool becameStarting;
        using (lifecycleLock.EnterScope())
        {
            if (stopOperationsInProgress > 0 || State is ServiceState.Starting or ServiceState.Running or ServiceState.Stopping)
                return Task.CompletedTask;
            // A restart from Stopped opens a new generation and empties the token and
            // key-generation maps. Anything captured under the earlier generation can then no
            // longer be cached.
            if (State == ServiceState.Stopped)
            {
                Interlocked.Increment(ref cacheGeneration);
                tokens.Clear();
                keyGenerations.Clear();
            }
            startGeneration = Interlocked.Read(ref cacheGeneration);

            becameStarting = SetStateUnderLifecycleLock(ServiceState.Starting);
        }
        if (becameStarting)
            PublishStateChanges();
        var becameRunning = false;
        using (lifecycleLock.EnterScope())
        {
            // A Stop that runs while Starting is being published changes both the generation and
            // the state, so Running is skipped.
            if (startGeneration == Interlocked.Read(ref cacheGeneration) &&
                State == ServiceState.Starting)
                becameRunning = SetStateUnderLifecycleLock(ServiceState.Running);
        }
        if (becameRunning)
            PublishStateChanges();
        return Task.CompletedTask;
    }

    public Task Stop(CancellationToken ct = default)
    {
        ExceptionDispatchInfo? stopFailure = null;
        bool wasStopped;
        bool becameStopped;

        InFlightRemoteDrawingAuthorization[] authorizations;
        InFlightRemoteDrawingRefresh[] refreshes;
        using (lifecycleLock.EnterScope())
        {
            // Raised before any work, so a concurrent Start returns at once instead of
            // interleaving with this teardown.
            stopOperationsInProgress++;
            wasStopped = State == ServiceState.Stopped;
            if (!wasStopped)
                Interlocked.Exchange(ref state, (long)ServiceState.Stopping);
            // Work still in flight compares against this value when it finishes, finds a mismatch
            // and leaves the cleared cache empty.
            Interlocked.Increment(ref cacheGeneration);
            tokens.Clear();
            keyGenerations.Clear();
            // The in-flight entries are taken out under the lock but cancelled and disposed after
            // it is released.
            authorizations = inFlightAuthorizations.Values.ToArray();
            inFlightAuthorizations.Clear();
            refreshes = inFlightRefreshes.Values.ToArray();
            inFlightRefreshes.Clear();
        }

        // Every Cancel and Dispose is tried even if an earlier one throws. Only the first
        // exception is kept, and it is rethrown after the state is final.
        foreach (var authorization in authorizations)
        {
            try
            {
                authorization.Cancel();
            }
            catch (Exception exception)
            {
                stopFailure ??= ExceptionDispatchInfo.Capture(exception);
            }

            try
            {
                authorization.Dispose();
            }
            catch (Exception exception)
            {
                stopFailure ??= ExceptionDispatchInfo.Capture(exception);
            }
        }

        foreach (var refresh in refreshes)
        {
            try
            {
                refresh.Cancel();
            }
            catch (Exception exception)
            {
                stopFailure ??= ExceptionDispatchInfo.Capture(exception);
            }

            try
            {
                refresh.Dispose();
            }
            catch (Exception exception)
            {
                stopFailure ??= ExceptionDispatchInfo.Capture(exception);
            }
        }

        using (lifecycleLock.EnterScope())
        {
            // A Stop on an already stopped cache publishes no second Stopped event.
            becameStopped = !wasStopped && SetStateUnderLifecycleLock(ServiceState.Stopped);
        }
        try
        {
            if (becameStopped)
                PublishStateChanges();
        }
        catch (Exception exception)
        {
            stopFailure ??= ExceptionDispatchInfo.Capture(exception);
        }

        using (lifecycleLock.EnterScope())
        {
            // Reached even when teardown failed, because failures are captured rather than thrown.
            // Start is therefore not blocked forever.
            stopOperationsInProgress--;
        }

        // ExceptionDispatchInfo rethrows the first failure with its original stack trace.
        stopFailure?.Throw();
        return Task.CompletedTask;
    }
    /// <summary>
    /// Returns only a token that is usable now. An expired but refreshable token stays stored for
    /// RefreshAsync and still reads as null here. A token that is neither usable nor refreshable is
    /// removed. For an absent key the TryRemove is a no-op.
    /// </summary>
    public Task<RemoteDrawingToken?> TryGetAsync(
        RemoteDrawingTokenCacheKey key,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(key);
        using (lifecycleLock.EnterScope())
        {
            if (State is ServiceState.Stopping or ServiceState.Stopped)
                return Task.FromResult<RemoteDrawingToken?>(null);
            if (tokens.TryGetValue(key, out var cached) && cached.IsUsable(timeProvider.GetUtcNow()))
                return Task.FromResult<RemoteDrawingToken?>(cached);
            if (cached?.IsRefreshable == true)
                return Task.FromResult<RemoteDrawingToken?>(null);
            tokens.TryRemove(key, out _);
            return Task.FromResult<RemoteDrawingToken?>(null);
        }
    }

    /// <summary>
    /// Returns a stored refreshable token whether or not it is still usable.
    /// </summary>
    public Task<RemoteDrawingToken?> TryGetRefreshableAsync(
        RemoteDrawingTokenCacheKey key,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(key);
        using (lifecycleLock.EnterScope())
        {
            if (State is ServiceState.Stopping or ServiceState.Stopped)
                return Task.FromResult<RemoteDrawingToken?>(null);
            return Task.FromResult<RemoteDrawingToken?>(tokens.TryGetValue(key, out var cached) && cached.IsRefreshable ? cached : null);
        }
    }
    /// <summary>
    /// Concurrent callers for the same key share one authorization, which runs the first caller's
    /// createToken. The delegates of later callers are not invoked. Cancelling ct only ends this
    /// caller's wait. The shared work is cancelled only by Stop or RemoveAsync.
    /// </summary>
    public async Task<RemoteDrawingToken?> GetOrCreateAsync(
        RemoteDrawingTokenCacheKey key,
        Func<CancellationToken, Task<RemoteDrawingToken?>> createToken,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(createToken);
        ct.ThrowIfCancellationRequested();
        if (await TryGetAsync(key, ct).ConfigureAwait(false) is { } cached)
            return cached;

        InFlightRemoteDrawingAuthorization authorization;
        using (lifecycleLock.EnterScope())
        {
            if (State is ServiceState.Stopping or ServiceState.Stopped)
                return null;
            // Both generations are captured here so that CreateAndCacheAuthorizationAsync can
            // detect a Stop or RemoveAsync that happens while the token is being created.
            var generation = Interlocked.Read(ref cacheGeneration);
            var keyGeneration = GetKeyGeneration(key);
            // Because of the Lazy, createToken does not start here under the lock. It starts when
            // Task is first read, below, after the lock is released.
            authorization = inFlightAuthorizations.GetOrAdd(key, _ => new InFlightRemoteDrawingAuthorization(
                authorizationCt => CreateAndCacheAuthorizationAsync(key, generation, keyGeneration, createToken, authorizationCt)));
        }

        // The continuation removes the entry once the work ends, even if every waiter has already
        // given up. The finally block covers a task that was already complete. Only one of the two
        // removes and disposes the entry.
        _ = authorization.Task.ContinueWith(
            _ => CompleteAuthorization(key, authorization),
            CancellationToken.None,
            TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
        try
        {
            return await authorization.Task.WaitAsync(ct).ConfigureAwait(false);
        }
        finally
        {
            CompleteAuthorization(key, authorization);
        }
    }

    /// <summary>
    /// Returns null for a missing or unusable token. It also returns null, without caching, if the
    /// cache is stopping or stopped or either generation has moved since the request began.
    /// </summary>
    private async Task<RemoteDrawingToken?> CreateAndCacheAuthorizationAsync(
        RemoteDrawingTokenCacheKey key,
        long generation,
        long keyGeneration,
        Func<CancellationToken, Task<RemoteDrawingToken?>> createToken,
        CancellationToken ct)
    {
        var token = await createToken(ct).ConfigureAwait(false);
        if (token == null || !token.IsUsable(timeProvider.GetUtcNow()))
            return null;
        using (lifecycleLock.EnterScope())
        {
            if (State is ServiceState.Stopping or ServiceState.Stopped)
                return null;
            if (generation != Interlocked.Read(ref cacheGeneration))
                return null;
            if (keyGeneration != GetKeyGeneration(key))
                return null;
            tokens[key] = token;
        }
        return token;
    }

    /// <summary>
    /// Refreshes only a stored token that is refreshable. Concurrent callers share one refresh,
    /// built from the first caller's delegate and the token stored at that moment.
    /// </summary>
    public async Task<RemoteDrawingToken?> RefreshAsync(
        RemoteDrawingTokenCacheKey key,
        Func<RemoteDrawingToken, CancellationToken, Task<RemoteDrawingToken?>> refreshToken,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(refreshToken);
        ct.ThrowIfCancellationRequested();
        RemoteDrawingToken? existing;
        InFlightRemoteDrawingRefresh refresh;
        long generation;
        long keyGeneration;
        using (lifecycleLock.EnterScope())
        {
            if (State is ServiceState.Stopping or ServiceState.Stopped)
                return null;
            if (!tokens.TryGetValue(key, out existing) || !existing.IsRefreshable)
                return null;
            generation = Interlocked.Read(ref cacheGeneration);
            keyGeneration = GetKeyGeneration(key);
            // As with authorization, the Lazy defers refreshToken until Task is read, outside the
            // lock.
            refresh = inFlightRefreshes.GetOrAdd(key, _ => new InFlightRemoteDrawingRefresh(existing, refreshToken));
        }
        _ = refresh.Task.ContinueWith(
            _ => CompleteRefresh(key, refresh),
            CancellationToken.None,
            TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);

        try
        {
            RemoteDrawingToken? replacement;
            try
            {
                replacement = await refresh.Task.WaitAsync(ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch
            {
                using (lifecycleLock.EnterScope())
                {
                    if (generation == Interlocked.Read(ref cacheGeneration) &&
                        keyGeneration == GetKeyGeneration(key) &&
                        tokens.TryGetValue(key, out var currentAtFailure) &&
                        ReferenceEquals(currentAtFailure, existing))
                    {
                        tokens.TryRemove(key, out _);
                    }
                }

                throw;
            }

            // A null result leaves the existing token stored as it was.
            if (replacement == null)
                return null;
            using (lifecycleLock.EnterScope())
            {
                if (State is ServiceState.Stopping or ServiceState.Stopped)
                    return null;
                if (generation != Interlocked.Read(ref cacheGeneration))
                    return null;
                if (keyGeneration != GetKeyGeneration(key))
                    return null;
                // The replacement is returned even when it is neither usable nor refreshable. In
                // that case it is simply not stored.
                if (replacement.IsUsable(timeProvider.GetUtcNow()) || replacement.IsRefreshable)
                    tokens[key] = replacement;
            }
            return replacement;
        }
        finally
        {
            CompleteRefresh(key, refresh);
        }
    }

    /// <summary>
    /// Runs from both the continuation and the finally block. Only a call that sees a completed
    /// task still mapped to this same instance removes and disposes it. Later calls find it gone,
    /// and a newer refresh registered for the key is left alone.
    /// </summary>
    private void CompleteRefresh(RemoteDrawingTokenCacheKey key, InFlightRemoteDrawingRefresh refresh)
    {
        InFlightRemoteDrawingRefresh? disposableRefresh = null;
        using (lifecycleLock.EnterScope())
        {
            if (!refresh.IsCompleted ||
                !inFlightRefreshes.TryGetValue(key, out var current) ||
                !ReferenceEquals(current, refresh))
            {
                return;
            }
            inFlightRefreshes.TryRemove(key, out disposableRefresh);
        }

        disposableRefresh?.Dispose();
    }

    /// <summary>
    /// Same rule as CompleteRefresh, applied to authorizations. Dispose runs after the lock is
    /// released.
    /// </summary>
    private void CompleteAuthorization(RemoteDrawingTokenCacheKey key, InFlightRemoteDrawingAuthorization authorization)
    {
        InFlightRemoteDrawingAuthorization? disposableAuthorization = null;
        using (lifecycleLock.EnterScope())
        {
            if (!authorization.IsCompleted ||
                !inFlightAuthorizations.TryGetValue(key, out var current) ||
                !ReferenceEquals(current, authorization))
            {
                return;
            }

            inFlightAuthorizations.TryRemove(key, out disposableAuthorization);
        }

        disposableAuthorization?.Dispose();
    }

    /// <summary>
    /// A null token, or one that is neither usable nor refreshable, is ignored rather than removing
    /// what is stored. Generations are not checked here.
    /// </summary>
    public Task SaveAsync(RemoteDrawingTokenCacheKey key, RemoteDrawingToken? token, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(key);
        using (lifecycleLock.EnterScope())
        {
            if (State is ServiceState.Stopping or ServiceState.Stopped)
                return Task.CompletedTask;
            if (token != null && (token.IsUsable(timeProvider.GetUtcNow()) || token.IsRefreshable))
                tokens[key] = token;
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Works in every state. Raising the key generation, for example from absent to 1 and then to
    /// 2, stops pending work for this key from caching its result. Waiters already awaiting that
    /// work still receive its outcome.
    /// </summary>
    public Task RemoveAsync(RemoteDrawingTokenCacheKey key, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(key);
        InFlightRemoteDrawingAuthorization? authorization;
        InFlightRemoteDrawingRefresh? refresh;
        using (lifecycleLock.EnterScope())
        {
            tokens.TryRemove(key, out _);
            keyGenerations.AddOrUpdate(key, 1, (_, generation) => generation + 1);
            inFlightAuthorizations.TryRemove(key, out authorization);
            inFlightRefreshes.TryRemove(key, out refresh);
        }

        // All four cleanup steps are attempted. The first failure is rethrown at the end.
        ExceptionDispatchInfo? removalFailure = null;
        try
        {
            authorization?.Cancel();
        }
        catch (Exception exception)
        {
            removalFailure = ExceptionDispatchInfo.Capture(exception);
        }

        try
        {
            authorization?.Dispose();
        }
        catch (Exception exception)
        {
            removalFailure ??= ExceptionDispatchInfo.Capture(exception);
        }

        try
        {
            refresh?.Cancel();
        }
        catch (Exception exception)
        {
            removalFailure ??= ExceptionDispatchInfo.Capture(exception);
        }

        try
        {
            refresh?.Dispose();
        }
        catch (Exception exception)
        {
            removalFailure ??= ExceptionDispatchInfo.Capture(exception);
        }

        removalFailure?.Throw();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returning 0 after Stop or a restart has cleared the map is harmless, because cacheGeneration
    /// has changed too and already rejects older work.
    /// </summary>
    private long GetKeyGeneration(RemoteDrawingTokenCacheKey key)
    {
        return keyGenerations.TryGetValue(key, out var generation)
            ? generation
            : 0;
    }

    /// <summary>
    /// Must be called under lifecycleLock. It returns false and queues nothing when the state
    /// already equals newState, so repeated transitions raise no duplicate events.
    /// </summary>
    private bool SetStateUnderLifecycleLock(ServiceState newState)
    {
        if (Interlocked.Exchange(ref state, (long)newState) == (long)newState)
            return false;
        pendingStateChanges.Enqueue(newState);
        return true;
    }

    /// <summary>
    /// Only one thread drains the queue at a time. A caller that finds draining under way returns
    /// at once, and its queued changes are delivered by the draining thread. The IsEmpty recheck
    /// under stateChangedLock catches items enqueued after the inner loop emptied the queue.
    /// Handler exceptions do not stop delivery. The first one is rethrown by the draining thread
    /// only.
    /// </summary>
    private void PublishStateChanges()
    {
        using (stateChangedLock.EnterScope())
        {
            if (publishingStateChanges)
                return;
            publishingStateChanges = true;
        }

        ExceptionDispatchInfo? failure = null;
        while (true)
        {
            while (pendingStateChanges.TryDequeue(out var newState))
            {
                try
                {
                    StateChanged?.Invoke(this, new ServiceStateEventArgs(newState));
                }
                catch (Exception exception)
                {
                    failure ??= ExceptionDispatchInfo.Capture(exception);
                }
            }

            using (stateChangedLock.EnterScope())
            {
                if (!pendingStateChanges.IsEmpty)
                    continue;
                publishingStateChanges = false;
                break;
            }
        }

        failure?.Throw();
    }

    /// <summary>
    /// Owns the cancellation source passed to createToken. ExecutionAndPublication makes
    /// createToken run at most once. IsCompleted stays false until Task has been read, so an entry
    /// whose work never started is not removed.
    /// </summary>
    private sealed class InFlightRemoteDrawingAuthorization : IDisposable
    {
        private readonly Lazy<Task<RemoteDrawingToken?>> tokenTask;
        private readonly CancellationTokenSource cancellation = new();

        public InFlightRemoteDrawingAuthorization(
            Func<CancellationToken, Task<RemoteDrawingToken?>> createToken)
        {
            tokenTask = new Lazy<Task<RemoteDrawingToken?>>(
                () => createToken(cancellation.Token),
                LazyThreadSafetyMode.ExecutionAndPublication);
        }

        public Task<RemoteDrawingToken?> Task => tokenTask.Value;
        public bool IsCompleted => tokenTask.IsValueCreated && tokenTask.Value.IsCompleted;
        public void Cancel() => cancellation.Cancel();

        public void Dispose() => cancellation.Dispose();
    }

    /// <summary>
    /// Same structure as the authorization entry, but it also captures the token being refreshed
    /// and passes it to refreshToken.
    /// </summary>
    private sealed class InFlightRemoteDrawingRefresh : IDisposable
    {
        private readonly Lazy<Task<RemoteDrawingToken?>> tokenTask;
        private readonly CancellationTokenSource cancellation = new();

        public InFlightRemoteDrawingRefresh(
            RemoteDrawingToken existing,
            Func<RemoteDrawingToken, CancellationToken, Task<RemoteDrawingToken?>> refreshToken)
        {
            tokenTask = new Lazy<Task<RemoteDrawingToken?>>(
                () => refreshToken(existing, cancellation.Token),
                LazyThreadSafetyMode.ExecutionAndPublication);
        }

        public Task<RemoteDrawingToken?> Task => tokenTask.Value;
        public bool IsCompleted => tokenTask.IsValueCreated && tokenTask.Value.IsCompleted;
        public void Cancel() => cancellation.Cancel();

        public void Dispose() => cancellation.Dispose();
    }
}
