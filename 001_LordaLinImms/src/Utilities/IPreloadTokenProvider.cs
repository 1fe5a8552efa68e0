/*
 * Fetches a preload token for a user and authentication provider on a server.
 */
namespace LordaLin.Imms.Utilities;

public interface IPreloadTokenProvider
{
    Task<string> GetPreloadTokenAsync(Uri serverUri, long userId, long authenticationProviderId, CancellationToken ct = default);
}
