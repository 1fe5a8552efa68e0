/*
 * Keeps at most one active detail-load request and cancels the previous one whenever a new one
 * begins. Begin swaps in a new linked token source under a lock, then cancels the old one outside
 * the lock. The caller receives a Request, checks IsCurrent before publishing results and calls
 * Complete when done. Disposal is coordinated between Cancel and Complete. If Complete arrives
 * while a source is still being cancelled, disposal is deferred until Cancel finishes.
 */
namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Serializes master/detail selections so only the latest completed load can publish.
/// </summary>
internal sealed class DetailSelectionRequestLifecycle
{
    private readonly Lock requestLock = new();
    private readonly HashSet<CancellationTokenSource> cancellationsInProgress = [];
    private readonly HashSet<CancellationTokenSource> requestsPendingDisposal = [];
    private CancellationTokenSource? cancellationTokenSource;
    /// <summary>
    /// Incremented by every Begin. A request stays current only while its id is still the latest.
    /// </summary>
    private long requestId;

    public Request Begin(CancellationToken ct, CancellationToken disposeToken)
    {
        CancellationTokenSource? toCancel;
        CancellationTokenSource requestCts;
        long nextRequestId;
        bool replacedRequest;

        // Inside the lock, the old source is marked as being cancelled before the new one replaces
        // it. This way Complete will not dispose it in the middle of cancellation.
        using (requestLock.EnterScope())
        {
            replacedRequest = cancellationTokenSource is not null;
            toCancel = cancellationTokenSource;
            if (toCancel is not null)
            {
                cancellationsInProgress.Add(toCancel);
            }
            // Linked to both the caller's token and the dispose token, so either one cancels the
            // request.
            requestCts = CancellationTokenSource.CreateLinkedTokenSource(ct, disposeToken);
            cancellationTokenSource = requestCts;
            nextRequestId = ++requestId;
        }

        // Runs cancellation callbacks outside the lock.
        Cancel(toCancel);
        return new Request(this, nextRequestId, requestCts, replacedRequest);
    }

    public void CancelActive()
    {
        CancellationTokenSource? toCancel;

        using (requestLock.EnterScope())
        {
            if (cancellationTokenSource is null)
                return;

            toCancel = cancellationTokenSource;
            // Clearing the slot makes IsCurrent false for the cancelled request. requestId does
            // not change.
            cancellationTokenSource = null;
            cancellationsInProgress.Add(toCancel);
        }

        Cancel(toCancel);
    }

    private bool IsCurrent(long candidateRequestId, CancellationTokenSource candidateCts)
    {
        using (requestLock.EnterScope())
        {
            // Example: after request 3 begins, a further Begin raises requestId to 4. From then
            // on, request 3 reports false even if its token was never cancelled.
            return candidateRequestId == requestId
                && cancellationTokenSource == candidateCts
                && !candidateCts.IsCancellationRequested;
        }
    }

    private void Complete(long completedRequestId, CancellationTokenSource completedCts)
    {
        var disposeNow = true;

        using (requestLock.EnterScope())
        {
            // Clears the slot only for the active request, so an older request finishing late
            // cannot clear a newer one.
            if (completedRequestId == requestId && cancellationTokenSource == completedCts)
                cancellationTokenSource = null;

            // Cancel is still running on this source, so Cancel's finally block disposes it
            // instead.
            if (cancellationsInProgress.Contains(completedCts))
            {
                requestsPendingDisposal.Add(completedCts);
                disposeNow = false;
            }
        }

        if (disposeNow)
            completedCts.Dispose();
    }

    private void Cancel(CancellationTokenSource? cts)
    {
        if (cts is null)
            return;

        try
        {
            // If callbacks throw, the exception propagates, but the finally block still updates
            // the bookkeeping.
            cts.Cancel();
        }
        finally
        {
            bool disposeNow;

            using (requestLock.EnterScope())
            {
                cancellationsInProgress.Remove(cts);
                // True only if Complete ran during cancellation. Otherwise the request's own
                // Complete disposes the source later.
                disposeNow = requestsPendingDisposal.Remove(cts);
            }

            if (disposeNow)
                cts.Dispose();
        }
    }

    internal sealed class Request
    {
        private readonly DetailSelectionRequestLifecycle owner;
        private readonly long requestId;
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly bool replacedRequest;

        public Request(
            DetailSelectionRequestLifecycle owner,
            long requestId,
            CancellationTokenSource cancellationTokenSource,
            bool replacedRequest)
        {
            this.owner = owner;
            this.requestId = requestId;
            this.cancellationTokenSource = cancellationTokenSource;
            this.replacedRequest = replacedRequest;
        }

        public CancellationToken Token => cancellationTokenSource.Token;

        /// <summary>
        /// True when Begin found an active request and cancelled it.
        /// </summary>
        public bool ReplacedRequest => replacedRequest;

        public bool IsCurrent => owner.IsCurrent(requestId, cancellationTokenSource);

        public void Complete() => owner.Complete(requestId, cancellationTokenSource);
    }
}
