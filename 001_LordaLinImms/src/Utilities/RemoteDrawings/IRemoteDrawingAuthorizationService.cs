/*
 * Contract for getting an access token for a remote drawing provider and for renewing one. An
 * implementation that does not override RefreshAsync returns null.
 */
namespace LordaLin.Imms.Utilities.RemoteDrawings;

public interface IRemoteDrawingAuthorizationService
{
    Task<RemoteDrawingToken?> AuthorizeAsync(
        RemoteDrawingProviderConfiguration configuration,
        CancellationToken ct = default);
    Task<RemoteDrawingToken?> RefreshAsync(
        RemoteDrawingProviderConfiguration configuration,
        RemoteDrawingToken token,
        CancellationToken ct = default) => Task.FromResult<RemoteDrawingToken?>(null);
}
