using Duende.IdentityModel.OidcClient.Browser;

using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities.RemoteDrawings;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Base class for OAuth browsers (mobile + desktop). Owns the shared
/// subscribe/timeout/cache/validate flow. Subclasses only need to implement
/// the platform-specific OpenBrowserAsync().
/// </summary>
public abstract class OAuthBrowser : IBrowser, IRemoteDrawingPresentationModeAwareBrowser
{
    private readonly IEventBus eventBus;

    private Action<Uri>? callback;

    protected OAuthBrowser(IEventBus eventBus)
    {
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
    }

    protected abstract Task<bool> OpenBrowserAsync(BrowserOptions options, TaskCompletionSource<BrowserResult> tcs, CancellationToken ct);

    /// <summary>
    /// Popup mode is honored only by subclasses that override SupportsPopupPresentationMode;
    /// otherwise the call fails fast with "popup_unavailable" and never opens a browser.
    /// </summary>
    public Task<BrowserResult> InvokeAsync(BrowserOptions options, OAuthBrowserPresentationMode presentationMode, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(options);

        if (presentationMode != OAuthBrowserPresentationMode.Popup || SupportsPopupPresentationMode)
        {
            return InvokeAsync(options, ct);
        }

        return Task.FromResult(new BrowserResult
        {
            ResultType = BrowserResultType.UnknownError,
            Error = "popup_unavailable"
        });
    }

    /// <summary>
    /// Whether this browser can render a popup presentation rather than only
    /// opening a normal browser for the same authorization URL.
    /// </summary>
    protected virtual bool SupportsPopupPresentationMode => false;

    /// <summary>
    /// Replays a cached redirect if one matches. Otherwise subscribes for
    /// open-URI events, opens the browser, and waits for the redirect,
    /// timeout, or error.
    /// </summary>
    public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(options);

        // EndUrl must be an absolute URI, because every later match compares scheme, host, port
        // and path against it.
        if (!Uri.TryCreate(options.EndUrl, UriKind.Absolute, out var expectedRedirect))
        {
            return new BrowserResult { ResultType = BrowserResultType.UnknownError };
        }

        // A subclass may answer early or hand back a handle; the handle is disposed when this
        // invocation ends, whatever the outcome.
        var earlyResult = BeginInvocation(options, expectedRedirect, out var invocation);

        if (earlyResult is not null)
        {
            return earlyResult;
        }

        using (invocation)
        {
            // A redirect may have arrived before this invocation started.
            if (TryConsumeCachedRedirect(expectedRedirect, out var earliestRedirect))
            {
                return new BrowserResult
                {
                    ResultType = BrowserResultType.Success,
                    Response = earliestRedirect.OriginalString
                };
            }

            // Continuations run asynchronously so completing the task from the event-bus thread
            // does not run the awaiting login code inline on that thread.
            var tcs = new TaskCompletionSource<BrowserResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);

            // A zero or negative Timeout means no deadline: only the caller's token can end the
            // wait.
            if (options.Timeout > TimeSpan.Zero)
            {
                cts.CancelAfter(options.Timeout);
            }

            // TrySetResult makes the timeout lose quietly to a redirect that completed the task
            // first, and vice versa.
            await using var timeout = cts.Token.Register(() => tcs.TrySetResult(new BrowserResult { ResultType = BrowserResultType.Timeout }));

            // Declared before assignment so the lambda can compare the shared callback field
            // against itself.
            Action<Uri>? invocationCallback = null;

            invocationCallback = data =>
            {
                // Late or duplicate redirects after completion are ignored, so the cache and
                // foreground hooks run at most once.
                if (tcs.Task.IsCompleted)
                {
                    return;
                }

                // Only URIs matching this invocation's redirect are consumed, so
                // other open-URI handlers are not blocked by a pending login.
                if (!IsInvocationRedirect(data, expectedRedirect))
                {
                    return;
                }

                // The field is cleared only while it still points at this invocation, so a newer
                // invocation's callback survives.
                if (callback == invocationCallback)
                {
                    callback = null;
                }

                // Clear explicitly so a retry never validates a redirect
                // belonging to the prior state.
                OAuthRedirectCache.Clear();
                OnRedirectReceived();
                tcs.TrySetResult(new BrowserResult
                {
                    ResultType = BrowserResultType.Success,
                    Response = data.OriginalString
                });
            };

            // Set before subscribing, so an event delivered right after subscription already has a
            // target.
            callback = invocationCallback;

            try
            {
                using (eventBus.Subscribe(this))
                {
                    // A callback can arrive between the first cache check and
                    // subscription; consume it here rather than waiting for the timeout.
                    if (TryConsumeCachedRedirect(expectedRedirect, out var redirect))
                    {
                        invocationCallback(redirect);
                        return await tcs.Task.ConfigureAwait(false);
                    }

                    // The linked token is passed, so the platform launch also stops on timeout or
                    // caller cancellation.
                    var opened = await OpenBrowserAsync(options, tcs, cts.Token);

                    // A browser that failed to open would otherwise leave the caller waiting for
                    // the full timeout.
                    if (!opened)
                    {
                        tcs.TrySetResult(new BrowserResult { ResultType = BrowserResultType.UnknownError });
                    }

                    return await tcs.Task.ConfigureAwait(false);
                }
            }
            finally
            {
                // A newer invocation may already have replaced the callback;
                // only remove it if it still belongs to this invocation.
                if (callback == invocationCallback)
                {
                    callback = null;
                }
            }
        }
    }

    /// <summary>
    /// Lets platform-specific browsers install invocation-scoped native
    /// callbacks before cache replay and browser launch. The caller owns the
    /// returned handle for the duration of <see cref="InvokeAsync(BrowserOptions, CancellationToken)"/>.
    /// </summary>
    protected virtual BrowserResult? BeginInvocation(
        BrowserOptions options,
        Uri expectedRedirect,
        out IDisposable? invocation)
    {
        invocation = null;
        return null;
    }

    /// <summary>
    /// Invocation-specific receipt validation; by default the redirect must match <paramref name="expectedRedirect"/>.
    /// </summary>
    protected virtual bool IsInvocationRedirect(Uri redirect, Uri expectedRedirect)
        => OAuthRedirectUriValidator.IsValid(redirect, expectedRedirect);

    /// <summary>
    /// Whether a cached redirect that cannot be consumed by this invocation
    /// should be discarded.
    /// </summary>
    protected virtual bool CanDiscardCachedRedirect(Uri redirect, Uri expectedRedirect) => true;

    /// <summary>
    /// Called before the waiting invocation is completed (e.g. bring the app to the foreground and dismiss in-app browser controls).
    /// </summary>
    protected virtual void OnRedirectReceived()
    {
        // no-op default
    }

    /// <summary>
    /// Acts only on open-URI events that carry an OAuth redirect URI.
    /// </summary>
    [Subscribe]
    private void OnOpenUriEvent(OpenUriEvent @event)
    {
        // The cheap scheme filter runs first; the exact per-invocation match happens inside the
        // callback.
        if (!@event.Uri.IsZenviVanOAuthRedirectUri())
        {
            return;
        }

        callback?.Invoke(@event.Uri);
    }

    /// <summary>
    /// Returns true only for a cached URI that passes IsInvocationRedirect; on true the cache is
    /// already emptied.
    /// </summary>
    private bool TryConsumeCachedRedirect(Uri expectedRedirect, out Uri redirectUri)
    {
        redirectUri = null!;

        // One-shot: a cache replay must not feed a second invocation. A
        // mismatch only discards the cache when the browser allows it.
        if (!OAuthRedirectCache.TryGet(out var cached) || cached == null)
        {
            return false;
        }

        if (!IsInvocationRedirect(cached, expectedRedirect))
        {
            if (CanDiscardCachedRedirect(cached, expectedRedirect))
            {
                // With the default CanDiscardCachedRedirect, any non-matching cached redirect is
                // dropped, so it cannot be offered to a later invocation either.
                OAuthRedirectCache.Clear();
            }

            return false;
        }

        OAuthRedirectCache.Clear();
        redirectUri = cached;
        return true;
    }
}
