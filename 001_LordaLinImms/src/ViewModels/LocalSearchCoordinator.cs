/*
 * Debounces local search edits and posts each settled query to the event bus as a
 * SearchQueryUpdatedEvent, unless global search is active. Each edit or invalidation is stamped
 * under stateLock with a context and a sequence number, then pushed into a subject. Activate gives
 * each request a 300 ms delay and applies Switch, so a newer request cancels an older one's
 * pending delay. PublishSettledSearch posts a settled request only if it is still the latest and
 * differs from the last query posted in the same context. Dispose ends the lifetime, cancels
 * pending delays, waits for in-flight posts and then disposes the subject.
 */
using System;
using System.Threading;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Coordinates debounced local search requests.
/// </summary>
internal sealed class LocalSearchCoordinator : IDisposable
{
    private static readonly TimeSpan LocalSearchDelay = TimeSpan.FromMilliseconds(300);
    private readonly IEventBus eventBus;
    private readonly Func<bool> isGlobalSearch;
    private readonly Subject<LocalSearchRequest> localSearchRequests = new();
    /// <summary>
    /// stateLock guards the counters and pending fields. emissionLock serializes pushes into the
    /// subject with its disposal, and it is taken before stateLock whenever both are held.
    /// </summary>
    private readonly Lock stateLock = new();
    private readonly Lock emissionLock = new();
    private LocalSearchRequest? pendingRequest;
    /// <summary>
    /// Holds the query stored by SetLocalSearchQuery for ReplayPendingQuery; whitespace edits and
    /// edits passing clearPendingSearch reset it to empty.
    /// </summary>
    private string? pendingQuery;
    private string? lastPublishedQuery;
    private long context;
    private long sequence;
    /// <summary>
    /// -1 never equals a context, which starts at 0 and only increases, so it means nothing has
    /// been posted yet.
    /// </summary>
    private long lastPublishedContext = -1;
    /// <summary>
    /// Counts eventBus.Post calls in progress; Dispose waits for this to reach zero.
    /// </summary>
    private int activePublications;
    private bool lifetimeEnded;
    private bool subjectDisposed;

    public LocalSearchCoordinator(IEventBus eventBus, Func<bool> isGlobalSearch)
    {
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        this.isGlobalSearch = isGlobalSearch ?? throw new ArgumentNullException(nameof(isGlobalSearch));
    }

    public void OnSearchQueryUpdated(string query, bool clearPendingSearch = false)
    {
        if (isGlobalSearch())
        {
            return;
        }

        LocalSearchRequest request;
        lock (stateLock)
        {
            if (lifetimeEnded)
            {
                return;
            }

            if (clearPendingSearch)
            {
                pendingQuery = string.Empty;
            }

            // Whitespace or null queries become invalidations. For example, "a" gets sequence 5
            // and then "ab" gets 6, so when "a" settles it fails the sequence check.
            request = new LocalSearchRequest(query, context, ++sequence, string.IsNullOrWhiteSpace(query));
            if (request.IsInvalidation)
            {
                // Forgetting the last posted query lets the next non-empty query be posted even if
                // it equals the one shown before the clear.
                pendingQuery = string.Empty;
                pendingRequest = null;
                lastPublishedQuery = null;
                lastPublishedContext = -1;
            }
            else
            {
                pendingRequest = request;
            }
        }

        EmitRequest(request);
        if (request.IsInvalidation)
        {
            // Invalidation clears search results independently of the 300ms query debounce.
            PostIfActive(new SearchQueryUpdatedEvent(request.Query));
        }
    }

    public void SetLocalSearchQuery(string? query)
    {
        LocalSearchRequest? request;
        lock (stateLock)
        {
            // InvalidateContextCore bumps the context without deleting the pending query.
            request = InvalidateContextCore();
            // Only the context is bumped here; the stored query has no effect until
            // ReplayPendingQuery resubmits it.
            pendingQuery = query;
        }

        if (request != null)
        {
            EmitRequest(request.Value);
        }
    }

    public void Invalidate()
    {
        LocalSearchRequest? request;
        lock (stateLock)
        {
            request = InvalidateContextCore();
        }

        if (request != null)
        {
            EmitRequest(request.Value);
        }
    }

    public void ReplayPendingQuery()
    {
        string? query;
        lock (stateLock)
        {
            query = pendingQuery;
            if (string.IsNullOrEmpty(query))
            {
                return;
            }
        }

        // Invalidate first so the same query cannot be replayed twice.
        Invalidate();
        OnSearchQueryUpdated(query, clearPendingSearch: true);
    }

    public void Activate(CompositeDisposable disposables)
    {
        ArgumentNullException.ThrowIfNull(disposables);

        lock (stateLock)
        {
            if (lifetimeEnded)
            {
                return;
            }
        }

        // An invalidation maps to an empty inner sequence, so Switch drops any request still
        // waiting out its delay. A normal request settles after 300 ms on the main-thread
        // scheduler.
        localSearchRequests
            .Select(request => request.IsInvalidation
                ? Observable.Empty<LocalSearchRequest>()
                : Observable.Return(request).Delay(LocalSearchDelay, RxApp.MainThreadScheduler))
            .Switch()
            .Subscribe(PublishSettledSearch)
            .DisposeWith(disposables);

        // The subject does not replay earlier items, so the edit still pending from before this
        // subscription is sent again.
        LocalSearchRequest? request = default;
        lock (stateLock)
        {
            if (!lifetimeEnded
                && pendingRequest is { Context: var currentContext } current
                && currentContext == context
                && !current.IsInvalidation)
            {
                // Replay only the current edit, so activation cannot revive
                // invalidated state.
                request = current;
            }
        }

        if (request != null)
        {
            EmitRequest(request.Value);
        }
    }

    public void Dispose()
    {
        LocalSearchRequest? request;
        lock (stateLock)
        {
            // This runs before lifetimeEnded is set, so it still yields an invalidation that
            // cancels delayed requests.
            request = InvalidateContextCore();
            lifetimeEnded = true;
        }

        if (request != null)
        {
            EmitRequest(request.Value);
        }

        // Busy-waits for running PostIfActive calls to finish; no new ones can start once
        // lifetimeEnded is set.
        SpinWait.SpinUntil(() =>
        {
            lock (stateLock)
            {
                return activePublications == 0;
            }
        });

        lock (emissionLock)
        {
            if (subjectDisposed)
            {
                return;
            }

            subjectDisposed = true;
            localSearchRequests.Dispose();
        }
    }

    private void PublishSettledSearch(LocalSearchRequest request)
    {
        lock (stateLock)
        {
            // Drops stale requests, such as one that settles after a newer edit or an invalidation
            // changed sequence or context.
            if (lifetimeEnded || isGlobalSearch() || request.Context != context || request.Sequence != sequence || request.IsInvalidation)
            {
                return;
            }

            // Suppresses duplicates: if "ab" was posted, and the user types "abc" and back to "ab"
            // within the delay, the settled "ab" is not posted again.
            if (lastPublishedContext == request.Context && lastPublishedQuery == request.Query)
            {
                // Record struct equality compares all four fields, so only this exact request is
                // cleared.
                if (pendingRequest == request)
                {
                    pendingRequest = null;
                }

                return;
            }

            if (pendingRequest == request)
            {
                pendingRequest = null;
            }

            lastPublishedContext = request.Context;
            lastPublishedQuery = request.Query;
        }

        PostIfActive(new SearchQueryUpdatedEvent(request.Query));
    }

    /// <summary>
    /// Callers must hold stateLock. Bumping sequence makes every earlier request fail IsCurrent;
    /// once the lifetime has ended, the method returns null.
    /// </summary>
    private LocalSearchRequest? InvalidateContextCore()
    {
        context++;
        sequence++;
        pendingRequest = null;
        lastPublishedQuery = null;
        lastPublishedContext = -1;
        return lifetimeEnded ? null : new LocalSearchRequest(null, context, sequence, true);
    }

    private void EmitRequest(LocalSearchRequest request)
    {
        lock (emissionLock)
        {
            if (subjectDisposed)
            {
                return;
            }

            // Checking at emission time means an older request reaching here after a newer one
            // cannot replace it inside Switch.
            lock (stateLock)
            {
                if (!request.IsCurrent(context, sequence))
                {
                    return;
                }
            }

            localSearchRequests.OnNext(request);
        }
    }

    private void PostIfActive(SearchQueryUpdatedEvent @event)
    {
        lock (stateLock)
        {
            if (lifetimeEnded)
            {
                return;
            }

            // The lifetime check and the increment share one lock, so Dispose either counts this
            // post or the post sees that the lifetime has ended.
            activePublications++;
        }

        try
        {
            eventBus.Post(@event).RunAndForget();
        }
        finally
        {
            lock (stateLock)
            {
                activePublications--;
            }
        }
    }

    private readonly record struct LocalSearchRequest(string? Query, long Context, long Sequence, bool IsInvalidation)
    {
        public bool IsCurrent(long currentContext, long currentSequence) =>
            Context == currentContext && Sequence == currentSequence;
    }
}
