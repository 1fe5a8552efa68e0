using LordaLin.Imms.Client;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Data;

/// <summary>
/// HTTP message handler that automatically manages session authentication by refreshing expired sessions.
/// This handler intercepts HTTP 401 (Unauthorized) responses and automatically attempts to refresh
/// the user session using stored credentials before retrying the original request.
/// </summary>
public sealed class InternalHandler : DelegatingHandler
{
  private readonly IInternalSecureStorageService? internalSecureStorageService;
  private readonly Func<ImmsClient> clientProvider;
  private readonly Action<string> log;
  /// <summary>
  /// Holds the refresh in flight so that concurrent 401s await the same login instead of each
  /// logging in.
  /// </summary>
  private Tuple<string, Task<bool>>? refreshState;
  private readonly SemaphoreSlim refreshSemaphore = new(1, 1);
  private readonly string userSessionRefreshId = Guid.NewGuid().ToString();

  /// <summary>
  /// Initializes a new instance of the InternalHandler class.
  /// </summary>
  /// <param name="internalSecureStorageService">Service for retrieving stored login parameters for session refresh.</param>
  /// <param name="log">Logging action</param>
  internal InternalHandler(
      HttpMessageHandler innerHandler,
      IInternalSecureStorageService internalSecureStorageService,
      Func<ImmsClient> clientProvider,
      Action<string>? log = null)
      : base(innerHandler)
  {
    this.internalSecureStorageService = internalSecureStorageService ?? throw new ArgumentNullException(nameof(internalSecureStorageService));
    this.clientProvider = clientProvider ?? throw new ArgumentNullException(nameof(clientProvider));
    this.log = log ?? new((it) => { });
  }

  protected override void Dispose(bool disposing)
  {
    base.Dispose(disposing);
    refreshSemaphore.Dispose();
  }

  /// <summary>
  /// Sends the HTTP request with automatic session refresh on authentication failure.
  /// If a 401 response is received, attempts to refresh the user session and retry the request once.
  /// </summary>
  /// <param name="request">The HTTP request message to send.</param>
  /// <param name="ct">Cancellation token for the request.</param>
  /// <returns>The HTTP response message, potentially from a successful retry after session refresh.</returns>
  protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
  {
    // Send the initial request
    var response = await base.SendAsync(request, ct);

    if (response.IsSuccessStatusCode) return response;
    // Login requests are excluded. The refresh itself calls Login, and a failed login must not
    // start another refresh.
    if (response.StatusCode != HttpStatusCode.Unauthorized || IsLoginRequest(request.RequestUri))
      return response;

    // If not authorized, try refreshing the user session
    if (!await RefreshUserSessionAsync(request, ct)) return response;

    // In case do not want to bother retrying if the content if non-replayable
    // For example, setting this if the content is a stream
    if (!CanReplayRequestContent(request.Content))
    {
      log($"Internal retry skipped for non-replayable request content. Method: {request.Method}, Uri: {request.RequestUri}, "
          + $"ContentType: {request.Content?.Headers.ContentType}");
      return response;
    }

    // The first response is disposed before the retry. Only the retry's response reaches the
    // caller, and the request is retried once at most.
    response.Dispose();
    return await base.SendAsync(request, ct);
  }

  private async Task<bool> RefreshUserSessionAsync(HttpRequestMessage request, CancellationToken ct)
  {
    // 1. Capture the current task atomically using a local variable
    // Copy to local
    var state = Volatile.Read(ref refreshState);

    // Check if a refresh task is already running
    if (state != null && state.Item1 == userSessionRefreshId)
      return await state.Item2;  // Wait for existing task to complete

    // Only one refresh runs at a time. A caller arriving after a refresh has finished and state is
    // cleared starts a new one.
    await refreshSemaphore.WaitAsync(ct);

    try
    {
      // The refresh uses this request's token, so cancelling this request cancels the refresh that
      // the other waiters share.
      state = Tuple.Create(userSessionRefreshId, DoRefreshUserSessionAsync(request.RequestUri, ct));
      Volatile.Write(ref refreshState, state);

      // Wait long as the immsclient is being called
      // Null reference if not awaited again
      return await (state.Item2);
    }
    catch (Exception ex)
    {
      log(ex.ToString());
      return false;
    }
    finally
    {
      // State is cleared after each refresh, so a later expiry triggers a fresh login rather than
      // reusing the old result.
      Volatile.Write(ref refreshState, null);
      refreshSemaphore.Release();
    }
  }

  private async Task<bool> DoRefreshUserSessionAsync(Uri requestUri, CancellationToken ct)
  {
    // Credentials are looked up by the request's host and port. With none stored, the refresh
    // reports failure and the 401 stands.
    var loginParameters = await internalSecureStorageService!.GetLoginParameterAsync(requestUri.Authority, ct);
    if (loginParameters is null)
      return false;

    // A new client is built for each refresh, so settings changed since construction are picked
    // up.
    var response = await clientProvider().Authentication.Login(loginParameters, ct: ct);
    return response.Content.Success;
  }

  /// <summary>
  /// Determines whether a request is a login request that should never be retried for session refresh.
  /// Login failures are intentional and not caused by expired sessions, so they should not trigger the retry logic.
  /// </summary>
  /// <param name="uri">The request URI to check. Can be null if the request has no URI specified.</param>
  /// <returns>True if this is a login request; otherwise false.</returns>
  private static bool IsLoginRequest(Uri? uri) => uri?.AbsolutePath.EndsWith("auth/login", StringComparison.OrdinalIgnoreCase) ?? false;

  private static bool CanReplayRequestContent(HttpContent? content)
  {
    // No content is trivially replayable. DiskBackedMultipartFormDataContent is treated as
    // replayable outright.
    if (content is null || content is DiskBackedMultipartFormDataContent)
      return true;

    return !HttpRetryContentClassifier.HasNonReplayableContent(content);
  }
}
