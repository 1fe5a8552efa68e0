/*
 * Bridges an OIDC client's browser step to a platform browser. InvokeAsync arms a one-shot
 * redirect callback and a timeout, asks the subclass to open the browser, then waits for whichever
 * comes first: the redirect, the timeout or cancellation, or a failure to open. Subclasses report
 * incoming redirects through OnBrowserRedirect.
 */
using Duende.IdentityModel.OidcClient.Browser;

namespace LordaLin.Imms.Client;

public abstract class OAuthBrowser : IBrowser
{
    /// <summary>
    /// Holds the redirect handler of the login in progress; each InvokeAsync replaces it, so one
    /// instance serves one pending login at a time.
    /// </summary>
    private Action<Uri> callback;

    protected abstract Task<bool> OpenBrowserAsync(BrowserOptions options,
        TaskCompletionSource<BrowserResult> tcs,
        CancellationToken ct);

    public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken ct = default)
    {
        if (options == null) throw new ArgumentNullException(nameof(options));
        
        // Continuations run asynchronously so that completing the result from OnBrowserRedirect
        // does not run the awaiting login code inline on the redirecting caller's thread.
        var tcs = new TaskCompletionSource<BrowserResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        if (options.Timeout > TimeSpan.Zero)
            cts.CancelAfter(options.Timeout);
        
        // Caller cancellation and the timeout both reach this registration through the linked
        // token, so both report Timeout; TrySetResult lets whichever completion comes first win.
        using var ctsRegistration = cts.Token.Register(() =>
            tcs.TrySetResult(new BrowserResult
            {
                ResultType = BrowserResultType.Timeout,
            }), false);

        callback = data =>
        {
            // A redirect that does not start with EndUrl is ignored and leaves the callback armed
            // for the next one.
            if (data == null || !data.OriginalString.StartsWith(options.EndUrl))
                return;
            
            // cleanup callback
            callback = null;
            tcs.TrySetResult(new BrowserResult
            {
                ResultType = BrowserResultType.Success,
                Response = data.OriginalString
            });
        };

        var success = await OpenBrowserAsync(options, tcs, cts.Token);
        // A subclass that could not open the browser ends the wait at once with UnknownError.
        if (!success)
            tcs.TrySetResult(new BrowserResult { ResultType = BrowserResultType.UnknownError });

        return await tcs.Task.ConfigureAwait(false);
    }

    protected void OnBrowserRedirect(Uri redirectUri)
    {
        callback?.Invoke(redirectUri);
    }
}
