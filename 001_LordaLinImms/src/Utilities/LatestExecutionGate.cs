namespace LordaLin.Imms.Utilities;

/// <summary>
/// Coordinates latest-only asynchronous work. Beginning a new execution cancels the previous
/// execution's linked token source before updating shared state.
/// </summary>
public sealed class LatestExecutionGate : IDisposable
{
    /// <summary>
    /// A single lock covers the token source, execution id and disposed flag, so they always change
    /// together.
    /// </summary>
    private readonly Lock gateLock = new();

    private CancellationTokenSource? activeTokenSource;
    private int activeExecutionId;
    private bool disposed;

    /// <summary>
    /// Starts a logical execution, cancels the previous logical execution owned by this gate,
    /// and stores a cancellable token source derived from the supplied cancellation token.
    /// </summary>
    public Lease Begin(CancellationToken ct = default)
    {
        lock (gateLock)
        {
            ObjectDisposedException.ThrowIf(disposed, this);

            // The old source is cancelled and disposed in place. Leases still holding it may see
            // ObjectDisposedException when they read Token later, but IsCurrent checks come first.
            activeTokenSource?.Cancel();
            activeTokenSource?.Dispose();
            // The link to ct means cancelling the caller's token also cancels this execution, not
            // just a newer Begin.
            activeTokenSource = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // The id and the source reference are both compared in TryGetCurrentToken. Even if the
            // id wraps on overflow, a stale lease with a matching id still fails the reference
            // check.
            activeExecutionId++;

            return new Lease(this, activeExecutionId, activeTokenSource);
        }
    }

    public void Dispose()
    {
        lock (gateLock)
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            activeTokenSource?.Cancel();
            activeTokenSource?.Dispose();
            activeTokenSource = null;
        }
    }

    private bool IsCurrent(int executionId, CancellationTokenSource tokenSource) =>
        TryGetCurrentToken(executionId, tokenSource, out _);

    /// <summary>
    /// A lease is current only if the gate is not disposed, its source has not been cancelled
    /// (including through the linked ct), and it is the latest one issued.
    /// </summary>
    private bool TryGetCurrentToken(int executionId, CancellationTokenSource tokenSource, out CancellationToken token)
    {
        lock (gateLock)
        {
            token = default;
            if (disposed || tokenSource.IsCancellationRequested)
            {
                return false;
            }

            if (activeExecutionId != executionId || !ReferenceEquals(activeTokenSource, tokenSource))
            {
                return false;
            }

            token = tokenSource.Token;
            return true;
        }
    }

    public sealed class Lease
    {
        private readonly LatestExecutionGate owner;
        private readonly CancellationTokenSource tokenSource;

        internal Lease(LatestExecutionGate owner, int executionId, CancellationTokenSource tokenSource)
        {
            this.owner = owner;
            ExecutionId = executionId;
            this.tokenSource = tokenSource;
        }

        /// <summary>
        /// The token is read directly without a currency check. After a newer Begin, reading it can
        /// throw because its source has been disposed.
        /// </summary>
        public CancellationToken Token => tokenSource.Token;

        public int ExecutionId { get; }

        public bool IsCurrent => owner.IsCurrent(ExecutionId, tokenSource);

        /// <summary>
        /// Runs the supplied action when this lease is still the latest execution for the gate.
        /// </summary>
        public bool TryUseCurrent(Action action)
        {
            // The check and the action are not atomic. A Begin after the check still lets the
            // action run, so the action must tolerate being superseded.
            if (!IsCurrent)
            {
                return false;
            }

            action();
            return true;
        }

        /// <summary>
        /// Runs the supplied asynchronous action when this lease is still the latest execution,
        /// passing the lease's current cancellation token.
        /// </summary>
        public async Task<bool> TryUseCurrentAsync(Func<CancellationToken, Task> action)
        {
            if (!owner.TryGetCurrentToken(ExecutionId, tokenSource, out var token))
            {
                return false;
            }

            // Gets the token inside the lock, so the action starts with a token that was live at
            // check time. Cancellation during the action is up to the action to observe.
            await action(token);

            return true;
        }
    }
}
