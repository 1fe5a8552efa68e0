/*
 * Checks compatibility from a version string already in hand, or asynchronously from a server URI.
 */
namespace LordaLin.Imms.Client;

public interface IServerCompatibilityChecker
{
    ServerCompatibilityResult CheckCompatibility(string? serverVersion);

    Task<ServerCompatibilityResult> CheckCompatibility(Uri serverUri, CancellationToken ct = default);
}
