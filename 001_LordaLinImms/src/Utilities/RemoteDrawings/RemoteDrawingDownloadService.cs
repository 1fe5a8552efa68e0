/*
 * Downloads a drawing's remote file through a provider connector, checks that the content is
 * valid, and saves it under the drawing's sync id with the caller's digest. The flow checks the
 * URL, resolves a connector, checks the URL against that connector's allowed hosts, and then gets
 * a token. The token comes from the cache, then from a refresh, then from interactive
 * authorization if that is allowed. The download is retried on authorization failure with a
 * refreshed token and then with a newly authorized one. The session guard is consulted before each
 * token step. Tokens live in the shared cache under a key built from the provider configuration.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.Extensions.Logging;
using System.IO;
using System.Runtime.ExceptionServices;

namespace LordaLin.Imms.Utilities.RemoteDrawings;

public sealed class RemoteDrawingDownloadService : IRemoteDrawingDownloadService
{
    private readonly IRemoteDrawingConnectorRegistry connectorRegistry;
    /// <summary>
    /// Tokens here are keyed by provider name, authority, client id and scope, so drawings whose
    /// configurations share those four values also share one token.
    /// </summary>
    private readonly IRemoteDrawingTokenCache tokenCache;
    private readonly IRemoteDrawingAuthorizationService authorizationService;
    private readonly IRemoteSplnxValidator splnxValidator;
    private readonly IDrawingManager drawingManager;
    private readonly IRemoteDrawingSessionGuard sessionGuard;
    private readonly ILogger<RemoteDrawingDownloadService> logger;

    public RemoteDrawingDownloadService(
        IRemoteDrawingConnectorRegistry connectorRegistry,
        IRemoteDrawingTokenCache tokenCache,
        IRemoteDrawingAuthorizationService authorizationService,
        IRemoteSplnxValidator splnxValidator,
        IDrawingManager drawingManager,
        IRemoteDrawingSessionGuard sessionGuard,
        ILogger<RemoteDrawingDownloadService>? logger = null)
    {
        this.connectorRegistry = connectorRegistry
            ?? throw new ArgumentNullException(nameof(connectorRegistry));
        this.tokenCache = tokenCache
            ?? throw new ArgumentNullException(nameof(tokenCache));
        this.authorizationService = authorizationService
            ?? throw new ArgumentNullException(nameof(authorizationService));
        this.splnxValidator = splnxValidator
            ?? throw new ArgumentNullException(nameof(splnxValidator));
        this.drawingManager = drawingManager
            ?? throw new ArgumentNullException(nameof(drawingManager));
        this.sessionGuard = sessionGuard
            ?? throw new ArgumentNullException(nameof(sessionGuard));
        this.logger = logger
            ?? Diagnostics.Logging.GetLogger<RemoteDrawingDownloadService>();
    }

    /// <summary>
    /// Shortcut that always allows interactive authorization.
    /// </summary>
    public Task<RemoteDrawingDownloadResult> DownloadAsync(
        Drawing drawing,
        byte[] digest,
        CancellationToken ct = default) =>
        DownloadAsync(drawing, digest, true, ct);

    /// <summary>
    /// Returns NotRemote for drawings that are not remote or not covered by the connector policy,
    /// returns a failure result for expected problems, and rethrows exceptions raised while
    /// validating or saving after the content stream has been disposed.
    /// </summary>
    public async Task<RemoteDrawingDownloadResult> DownloadAsync(
        Drawing drawing,
        byte[] digest,
        bool allowInteractiveAuthorization,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(drawing);
        ArgumentNullException.ThrowIfNull(digest);

        // An empty or whitespace URL is reported as NotRemote and is not logged as a failure.
        if (string.IsNullOrWhiteSpace(drawing.RemoteFileURL))
            return new RemoteDrawingDownloadResult(RemoteDrawingErrorCode.NotRemote);

        // The sync id is the key passed to Save, so a drawing without one cannot be stored and
        // counts as a failed download.
        if (drawing.SyncId is not { } drawingId)
            return RemoteDrawingDownloadResult.Failure(
                RemoteDrawingErrorCode.DownloadFailed,
                AppResources.RemoteDrawingDownloadFailed);

        // A relative or malformed URL is also treated as NotRemote instead of as an error.
        if (!Uri.TryCreate(
            drawing.RemoteFileURL,
            UriKind.Absolute,
            out var uri))
            return NotRemote();

        var resolved = await connectorRegistry
            .ResolveConnectorAsync(uri, ct);

        if (resolved.ErrorCode == RemoteDrawingErrorCode.NotRemote)
            return NotRemote();

        if (!resolved.IsSuccess)
        {
            // The error code from the registry is kept. Only the exact message
            // "oauth:allowedHosts" selects the allowed-host text, and any other message gets the
            // general provider-configuration text.
            var message = string.Equals(
                resolved.ErrorMessage,
                "oauth:allowedHosts",
                StringComparison.Ordinal)
                ? AppResources.RemoteDrawingInvalidAllowedHostConfiguration
                : AppResources.RemoteDrawingInvalidProviderConfiguration;

            return RemoteDrawingDownloadResult.Failure(
                resolved.ErrorCode,
                message);
        }

        // This relies on a successful resolution always carrying a connector.
        var connector = resolved.Connector!;

        // Even with a connector, a URL outside that connector's allowed hosts is quietly reported
        // as NotRemote.
        if (!RemoteDrawingUriPolicy.TryCreate(
            drawing.RemoteFileURL,
            connector.Configuration.AllowedHosts).IsSuccess)
            return NotRemote();

        var config = connector.Configuration;
        // A connector-specific authorization service overrides the injected default.
        var authorization = connector.AuthorizationService
            ?? authorizationService;
        var tokenCacheKey = CreateTokenCacheKey(config);
        var cachedToken = await tokenCache.TryGetAsync(
            tokenCacheKey,
            ct);

        if (cachedToken is null)
        {
            // The guard is checked again before interactive authorization, because the refresh
            // step may have taken time.
            if (!sessionGuard.CanStartRemoteDrawingDownload())
                return Failure(
                    drawing,
                    config.ProviderName,
                    RemoteDrawingErrorCode.AuthorizationFailed,
                    AppResources.RemoteDrawingAuthorizationFailed);

            cachedToken = await TryRefreshTokenAsync(
                tokenCacheKey,
                config,
                authorization,
                ct);

            // With interactive authorization off, a failed refresh leaves the token null, and the
            // method ends in AuthorizationFailed below.
            if (cachedToken is null && allowInteractiveAuthorization)
            {
                if (!sessionGuard.CanStartRemoteDrawingDownload())
                    return Failure(
                        drawing,
                        config.ProviderName,
                        RemoteDrawingErrorCode.AuthorizationFailed,
                        AppResources.RemoteDrawingAuthorizationFailed);

                // GetOrCreateAsync runs AuthorizeAsync for this key and receives the cache's own
                // cancellation token.
                cachedToken = await tokenCache.GetOrCreateAsync(
                    tokenCacheKey,
                    tokenCt => authorization.AuthorizeAsync(
                        config,
                        tokenCt),
                    ct);
            }
        }

        if (cachedToken is null)
            return Failure(
                drawing,
                config.ProviderName,
                RemoteDrawingErrorCode.AuthorizationFailed,
                AppResources.RemoteDrawingAuthorizationFailed);

        // The using declaration disposes the connector result, and the stream it holds, when the
        // method returns or throws.
        using var download = await DownloadWithCachedTokenAsync(
            connector,
            uri,
            tokenCacheKey,
            cachedToken,
            config,
            authorization,
            allowInteractiveAuthorization,
            ct);

        // A null result, or a success without a stream, is treated as a failure, and its code
        // defaults to DownloadFailed.
        if (download?.IsSuccess != true || download.Stream is null)
        {
            var errorCode = download?.ErrorCode
                ?? RemoteDrawingErrorCode.DownloadFailed;

            // Only AuthorizationFailed gets its own message. Every other code, such as
            // InvalidSplnx, is shown with the generic download message.
            var message = errorCode == RemoteDrawingErrorCode.AuthorizationFailed
                ? AppResources.RemoteDrawingAuthorizationFailed
                : AppResources.RemoteDrawingDownloadFailed;

            return Failure(
                drawing,
                config.ProviderName,
                errorCode,
                message);
        }

        // The validator and Save both read the content, so it must be seekable. A non-seekable
        // stream is buffered into memory.
        var splnxStream = await CreateReusableStreamAsync(
            download.Stream,
            ct);

        // Any exception is captured so that the stream can be disposed asynchronously in finally
        // before it is rethrown.
        Exception? failure = null;
        RemoteDrawingDownloadResult? result = null;

        try
        {
            if (!await splnxValidator.IsValidAsync(splnxStream, ct))
            {
                result = Failure(
                    drawing,
                    config.ProviderName,
                    RemoteDrawingErrorCode.InvalidSplnx,
                    AppResources.RemoteDrawingInvalidSplnx);
            }
            else
            {
                // The validator has moved the position, so it is rewound so that Save reads the
                // content from the start.
                splnxStream.Position = 0;

                await drawingManager.Save(
                    drawingId,
                    splnxStream,
                    digest,
                    ct);

                LogSuccess(drawing, config.ProviderName);
                result = RemoteDrawingDownloadResult.Success();
            }
        }
        catch (Exception ex)
        {
            failure = ex;
        }
        finally
        {
            await splnxStream.DisposeAsync();
        }

        // ExceptionDispatchInfo rethrows the exception with its original stack trace instead of
        // starting a new one.
        if (failure is not null)
            ExceptionDispatchInfo.Capture(failure).Throw();

        // When no exception was captured, one of the two branches above has always set the result.
        return result!;
    }

    /// <summary>
    /// Logs a warning only for the providers accepted by ShouldLogProvider, then builds the failure
    /// result that the caller sees.
    /// </summary>
    private RemoteDrawingDownloadResult Failure(
        Drawing drawing,
        string providerName,
        RemoteDrawingErrorCode errorCode,
        string errorMessage)
    {
        if (ShouldLogProvider(providerName))
            logger.LogWarning(
                "Remote drawing download failed. DrawingId: {DrawingId}, Provider: {Provider}, ErrorCode: {ErrorCode}",
                drawing.SyncId,
                providerName,
                errorCode);

        return RemoteDrawingDownloadResult.Failure(
            errorCode,
            errorMessage);
    }

    private void LogSuccess(
        Drawing drawing,
        string providerName)
    {
        if (!ShouldLogProvider(providerName))
            return;

        logger.LogInformation(
            "Remote drawing download succeeded. DrawingId: {DrawingId}, Provider: {Provider}",
            drawing.SyncId,
            providerName);
    }

    /// <summary>
    /// Exact, case-sensitive match, so any other provider name produces no log entry.
    /// </summary>
    private static bool ShouldLogProvider(string providerName) =>
        providerName is "sharepoint" or "autodesk-acc";

    /// <summary>
    /// Makes up to three download attempts: with the cached token, with a refreshed token, and with
    /// a newly authorized token. Any result that is not an authorization failure is returned at
    /// once, including null.
    /// </summary>
    private async Task<RemoteDrawingConnectorDownloadResult?>
        DownloadWithCachedTokenAsync(
            IRemoteDrawingConnector connector,
            Uri uri,
            RemoteDrawingTokenCacheKey key,
            RemoteDrawingToken token,
            RemoteDrawingProviderConfiguration config,
            IRemoteDrawingAuthorizationService authorization,
            bool allowInteractiveAuthorization,
            CancellationToken ct)
    {
        var result = await connector.DownloadAsync(
            uri,
            token,
            ct);

        // A null result also passes this test and is returned, so result is non-null below.
        if (result?.ErrorCode != RemoteDrawingErrorCode.AuthorizationFailed)
            return result;

        // The rejected result is disposed before any retry, so its stream is not left open.
        result.Dispose();

        if (!sessionGuard.CanStartRemoteDrawingDownload())
            return RemoteDrawingConnectorDownloadResult.Failure(
                RemoteDrawingErrorCode.AuthorizationFailed);

        var refreshedToken = await TryRefreshTokenAsync(
            key,
            config,
            authorization,
            ct);

        if (refreshedToken is not null)
        {
            var retryResult = await connector.DownloadAsync(
                uri,
                refreshedToken,
                ct);

            if (retryResult?.ErrorCode != RemoteDrawingErrorCode.AuthorizationFailed)
                return retryResult;

            // The refreshed token was also rejected, so the rejected result is disposed and the
            // flow falls through to full reauthorization.
            retryResult.Dispose();
        }

        // The rejected token is dropped from the cache even when no interactive step follows. This
        // also lets GetOrCreateAsync below create a fresh token through AuthorizeAsync.
        await tokenCache.RemoveAsync(key, ct);

        if (!allowInteractiveAuthorization)
            return RemoteDrawingConnectorDownloadResult.Failure(
                RemoteDrawingErrorCode.AuthorizationFailed);

        if (!sessionGuard.CanStartRemoteDrawingDownload())
            return RemoteDrawingConnectorDownloadResult.Failure(
                RemoteDrawingErrorCode.AuthorizationFailed);

        var newToken = await tokenCache.GetOrCreateAsync(
            key,
            tokenCt => authorization.AuthorizeAsync(
                config,
                tokenCt),
            ct);

        // Whatever the third attempt returns is passed back as is, including another authorization
        // failure.
        return newToken is null
            ? RemoteDrawingConnectorDownloadResult.Failure(
                RemoteDrawingErrorCode.AuthorizationFailed)
            : await connector.DownloadAsync(uri, newToken, ct);
    }

    /// <summary>
    /// Returns null when the refresh fails, so callers can move on to interactive authorization.
    /// Only cancellation escapes this method.
    /// </summary>
    private async Task<RemoteDrawingToken?> TryRefreshTokenAsync(
        RemoteDrawingTokenCacheKey key,
        RemoteDrawingProviderConfiguration config,
        IRemoteDrawingAuthorizationService authorization,
        CancellationToken ct)
    {
        try
        {
            return await tokenCache.RefreshAsync(
                key,
                (existing, refreshCt) => authorization.RefreshAsync(
                    config,
                    existing,
                    refreshCt),
                ct);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Other errors are reported as ignored AuthorizationFailed exceptions that carry the
            // original message, and are not thrown.
            Diagnostics.ExceptionHandler.OnIgnoredException(
                RemoteDrawingException.AuthorizationFailed(ex.Message));
            return null;
        }
    }

    /// <summary>
    /// Returns a stream positioned at 0. A seekable input is returned itself, so disposing the
    /// result also disposes the connector's stream. Otherwise a memory copy is returned, and the
    /// input stays owned by the download result.
    /// </summary>
    private static async Task<Stream> CreateReusableStreamAsync(
        Stream stream,
        CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(stream);

        if (stream.CanSeek)
        {
            stream.Position = 0;
            return stream;
        }

        var copy = new MemoryStream();

        await stream.SafeCopyToAsync(copy, ct);

        copy.Position = 0;
        return copy;
    }

    private static RemoteDrawingDownloadResult NotRemote() =>
        new RemoteDrawingDownloadResult(RemoteDrawingErrorCode.NotRemote);

    /// <summary>
    /// The key leaves out allowed hosts and other settings, so configurations that differ only in
    /// those fields share a cached token.
    /// </summary>
    private static RemoteDrawingTokenCacheKey CreateTokenCacheKey(
        RemoteDrawingProviderConfiguration config) =>
        new(
            config.ProviderName,
            config.Authority,
            config.ClientId,
            config.Scope);
}
