/*
 * Attaches the stored bearer token to outgoing requests. On a 401 it refreshes the token, logs in
 * to the IMMS server again with it and replays the request once. Concurrent 401s for the same
 * stale token share one refresh task published in refreshState, and requests arriving meanwhile
 * wait for that task before reading the token from storage. The re-login request is tagged with a
 * request option so that it receives the fresh token directly and is never retried. Bodies are
 * replayed only when they can be sent again, and disk-backed multipart content is rewound first.
 */
using System.Net;
using System.Net.Http.Headers;
using LordaLin.Imms.Utilities;
using Duende.IdentityModel.OidcClient.Results;

namespace LordaLin.Imms.Client;

public sealed class OAuthTokenHandler : DelegatingHandler
{
    private const string BearerScheme = "Bearer";
    /// <summary>
    /// Marks the re-login request and carries the freshly refreshed access token that request
    /// should send.
    /// </summary>
    private static readonly HttpRequestOptionsKey<string> RefreshReauthenticationToken = new(
        "ZenviVan.OAuth.RefreshReauthenticationToken");
    
    private readonly IOAuthProvider oAuthProvider;
    private readonly IOAuthSecureStorage oAuthSecureStorage;
    private readonly IOAuthTokenHandlerFilter oAuthTokenHandlerFilter;
    private readonly Func<ImmsClient> clientProvider;
    private readonly Action<string> log;
    
    private readonly SemaphoreSlim refreshSemaphore = new(1, 1);
    /// <summary>
    /// Pairs the access token that failed with the refresh task in flight; it is null when no
    /// refresh is running.
    /// </summary>
    private Tuple<string, Task<bool>> refreshState;

    internal OAuthTokenHandler(HttpMessageHandler innerHandler,
        IOAuthProvider oAuthProvider,
        IOAuthSecureStorage oAuthSecureStorage,
        IOAuthTokenHandlerFilter oAuthTokenHandlerFilter,
        Func<ImmsClient> clientProvider,
        Action<string> log = null)
        : base(innerHandler)
    {
        this.oAuthSecureStorage = oAuthSecureStorage ?? throw new ArgumentNullException(nameof(oAuthSecureStorage));
        this.oAuthProvider = oAuthProvider ?? throw new ArgumentNullException(nameof(oAuthProvider));
        this.oAuthTokenHandlerFilter = 
            oAuthTokenHandlerFilter ?? throw new ArgumentNullException(nameof(oAuthTokenHandlerFilter));
        this.clientProvider = clientProvider ?? throw new ArgumentNullException(nameof(clientProvider));
        this.log = log ?? (static it => { });
    }
    
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        refreshSemaphore.Dispose();
    }
    
    private async Task<bool> RefreshAccessTokenAsync(HttpRequestMessage request, string accessToken, CancellationToken ct)
    {
        var existing = Volatile.Read(ref refreshState);
        // A caller whose 401 came from the token already being refreshed joins that refresh
        // instead of starting another. WaitAsync lets it stop on its own cancellation without
        // cancelling the shared task.
        if (existing is not null && existing.Item1 == accessToken)
            return await existing.Item2.WaitAsync(ct);
        
        // Otherwise refreshes run one at a time: a caller holding a different stale token waits
        // here and then runs its own refresh.
        await refreshSemaphore.WaitAsync(ct);
        try
        {
            // The refresh task runs under the first caller's cancellation token. It is published
            // so that GetAccessTokenAsync and later 401s can wait on it.
            existing = Tuple.Create(accessToken, DoRefreshAccessTokenAsync(request.RequestUri, ct));
            Volatile.Write(ref refreshState, existing);
            return await existing.Item2;
        }
        catch (Exception e)
        {
            // A failed refresh is logged and reported as false rather than thrown.
            log(e.ToString());
            return false;
        }
        finally
        {
            // Clearing the state when done means later requests read storage directly and a later
            // 401 starts a new refresh.
            Volatile.Write(ref refreshState, null);
            refreshSemaphore.Release();
        }
    }

    private async Task<bool> DoRefreshAccessTokenAsync(Uri requestUri, CancellationToken ct)
    {
        // The provider refresh writes the new tokens to storage before the server login below
        // runs.
        var tokenResult = await oAuthProvider.RefreshAccessTokenAsync(requestUri, ct);
        if (tokenResult.IsError)
            return false;

        var providerName = await oAuthSecureStorage.GetProviderNameAsync(requestUri.Authority);
        // A missing provider name is only logged; the login proceeds with Provider set to null.
        if (string.IsNullOrWhiteSpace(providerName))
        {
            log($"OAuth retry re-auth has no stored provider name. Uri: {requestUri}");
        }

        var client = clientProvider();

        // If this login request passes through this handler, the tag makes GetAccessTokenAsync
        // hand back the new token without waiting on refreshState, which this very refresh is
        // awaiting. SendAsync then returns that request's 401 without retrying.
        var loginResult = await client.Authentication.Login(new LoginParameters
        {
            OidcIDToken = tokenResult.IdentityToken,
            OidcAccessToken = tokenResult.AccessToken,
            OidcRedirectUri = oAuthProvider.RedirectUri,
            ProviderType = AuthenticationType.OpenidConnect,
            Provider = string.IsNullOrWhiteSpace(providerName) ? null : providerName,
            ClientType = oAuthProvider.ClientType
        }, request => request.Options.Set(RefreshReauthenticationToken, tokenResult.AccessToken), ct);

        // True only when both the token refresh and the server login succeeded.
        return loginResult.Content.Success;
    }

    private async Task<string> GetAccessTokenAsync(HttpRequestMessage request, CancellationToken ct)
    {
        // URIs the filter rejects get no Authorization header, and their failures are never
        // retried.
        if (!oAuthTokenHandlerFilter.ShouldProvideAccessToken(request.RequestUri))
            return null;

        if (request.Options.TryGetValue(RefreshReauthenticationToken, out var refreshedAccessToken))
            return refreshedAccessToken;

        var existing = Volatile.Read(ref refreshState);
        var canReadToken = existing is null;
        // While a refresh runs, reading the token waits for it; a failed refresh yields null, so
        // the request goes out without a token.
        if (!canReadToken)
            canReadToken = await existing.Item2.WaitAsync(ct);

        return canReadToken 
            ? await oAuthSecureStorage.GetAccessTokenAsync(request.RequestUri.Authority)
            : null;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        var accessToken = await GetAccessTokenAsync(request, ct);
        if (accessToken is not null)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue(BearerScheme, accessToken);
        }
        
        var response = await base.SendAsync(request, ct);

        if (response.IsSuccessStatusCode)
            return response;

        // A retry happens only for a 401 on a request that carried a token and is not itself a
        // re-login.
        if (accessToken is null 
            || response.StatusCode != HttpStatusCode.Unauthorized
            || request.Options.TryGetValue(RefreshReauthenticationToken, out _))
        {
            return response;
        }

        log($"OAuth retry handling 401. Method: {request.Method}, Uri: {request.RequestUri}, " +
            $"ContentType: {request.Content?.Headers.ContentType}, ContentLength: {request.Content?.Headers.ContentLength}");

        bool refreshSucceeded;
        try
        {
            refreshSucceeded = await RefreshAccessTokenAsync(request, accessToken, ct);
        }
        catch
        {
            // The first response is disposed before the exception propagates, because no caller
            // will receive it.
            response.Dispose();
            throw;
        }

        log($"OAuth retry token refresh completed. Method: {request.Method}, Uri: {request.RequestUri}, " +
            $"Refreshed: {refreshSucceeded}");

        // When the refresh fails, the original 401 is returned to the caller.
        if (!refreshSucceeded)
            return response;

        if (!CanReplayRequestContent(request.Content))
        {
            log($"OAuth retry skipped for non-replayable request content. Method: {request.Method}, " +
                $"Uri: {request.RequestUri}, ContentType: {request.Content?.Headers.ContentType}");
            return response;
        }

        // The original response is disposed only once the retry is certain.
        response.Dispose();

        // Reads the refreshed token; a refresh started by another request in the meantime is
        // waited on first.
        accessToken = await GetAccessTokenAsync(request, ct);
        request.Headers.Authorization = new AuthenticationHeaderValue(BearerScheme, accessToken);
        // Disk-backed content is rewound so that the retry sends the whole body again.
        await RewindReplayableRequestContentAsync(request, ct);

        var retryResponse = await base.SendAsync(request, ct);
        log($"OAuth retry completed. Method: {request.Method}, Uri: {request.RequestUri}, " +
            $"StatusCode: {retryResponse.StatusCode}");
        return retryResponse;
    }

    /// <summary>
    /// Null content and disk-backed multipart content count as replayable; for anything else the
    /// classifier decides.
    /// </summary>
    private static bool CanReplayRequestContent(HttpContent content)
    {
        return content is null ||
               content is DiskBackedMultipartFormDataContent ||
               !HttpRetryContentClassifier.HasNonReplayableContent(content);
    }

    private async Task RewindReplayableRequestContentAsync(HttpRequestMessage request, CancellationToken ct)
    {
        if (request.Content is null)
            return;

        if (request.Content is not DiskBackedMultipartFormDataContent)
            return;

        // Only disk-backed multipart content reaches this point; its stream is sought back to
        // position 0 when that is possible.
        var stream = await request.Content.ReadAsStreamAsync(ct);
        log($"OAuth retry content stream inspected. Method: {request.Method}, Uri: {request.RequestUri}, " +
            $"StreamNull: {ReferenceEquals(stream, Stream.Null)}, CanSeek: {stream.CanSeek}, Position: {GetStreamPosition(stream)}");

        if (!ReferenceEquals(stream, Stream.Null) && stream.CanSeek)
        {
            stream.Seek(0, SeekOrigin.Begin);
            log($"OAuth retry content stream rewound. Method: {request.Method}, Uri: {request.RequestUri}, " +
                $"Position: {GetStreamPosition(stream)}");
        }
    }

    private static long? GetStreamPosition(Stream stream)
    {
        try
        {
            // Reading Position can throw on some streams, so any failure becomes null for logging.
            return stream.CanSeek ? stream.Position : null;
        }
        catch
        {
            return null;
        }
    }
}
