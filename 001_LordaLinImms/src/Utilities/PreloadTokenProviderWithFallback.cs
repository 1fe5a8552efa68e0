/*
 * Tries the primary token provider first and turns to the fallback only when the primary throws an
 * HTTP status exception carrying 404 Not Found or 501 Not Implemented. Any other exception,
 * including cancellation, propagates unchanged. The fallback receives the same server address, ids
 * and cancellation token, and its own failures are not caught.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Utilities;

public sealed class PreloadTokenProviderWithFallback : IPreloadTokenProvider
{
    private readonly IPreloadTokenProvider primaryTokenProvider;
    private readonly IPreloadTokenProvider fallbackTokenProvider;
    private readonly ILogger logger = Logging.GetLogger<PreloadTokenProviderWithFallback>();

    public PreloadTokenProviderWithFallback(IPreloadTokenProvider primaryTokenProvider, IPreloadTokenProvider fallbackTokenProvider)
    {
        this.primaryTokenProvider = primaryTokenProvider ?? throw new ArgumentNullException(nameof(primaryTokenProvider));
        this.fallbackTokenProvider = fallbackTokenProvider ?? throw new ArgumentNullException(nameof(fallbackTokenProvider));
    }

    public async Task<string> GetPreloadTokenAsync(Uri serverUri, long userId, long authenticationProviderId, CancellationToken ct = default)
    {
        try
        {
            return await primaryTokenProvider.GetPreloadTokenAsync(serverUri, userId, authenticationProviderId, ct);
        }
        catch (HttpStatusCodeException e) when (e.StatusCode is HttpStatusCode.NotFound or HttpStatusCode.NotImplemented)
        {
            // Names both providers by their runtime type so the log shows which concrete
            // implementations were swapped for this server.
            logger.LogWarning("Server: {ServerUri} -- {PrimaryTokenProvider} returned {StatusCode}, using {FallbackTokenProvider} as fallback ...", serverUri, primaryTokenProvider.GetType().Name, e.StatusCode, fallbackTokenProvider.GetType().Name);
            return await fallbackTokenProvider.GetPreloadTokenAsync(serverUri, userId, authenticationProviderId, ct);
        }
    }
}
