/*
 * Maps a URI to the connector that claims it. The static registry returns the first matching
 * connector, in the order given at construction. ResolveConnectorAsync wraps that lookup in a
 * result record.
 */
namespace LordaLin.Imms.Utilities.RemoteDrawings;

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

public interface IRemoteDrawingConnectorRegistry
{
    Task<IRemoteDrawingConnector?> GetConnectorAsync(Uri uri, CancellationToken ct = default);

    /// <summary>
    /// Here a missing connector becomes NotRemote rather than Failure, so callers can tell a
    /// non-remote URI from an error.
    /// </summary>
    public async Task<RemoteDrawingConnectorResolutionResult> ResolveConnectorAsync(Uri uri, CancellationToken ct = default)
    {
        IRemoteDrawingConnector? connector = await GetConnectorAsync(uri, ct);

        return connector is null
            ? RemoteDrawingConnectorResolutionResult.NotRemote()
            : RemoteDrawingConnectorResolutionResult.Success(connector);
    }
}

public sealed record RemoteDrawingConnectorResolutionResult(
    IRemoteDrawingConnector? Connector,
    RemoteDrawingErrorCode ErrorCode = RemoteDrawingErrorCode.None,
    string? ErrorMessage = null)
{
    /// <summary>
    /// NotRemote and Failure both leave Connector null, so neither counts as a success.
    /// </summary>
    public bool IsSuccess => Connector is not null && ErrorCode is RemoteDrawingErrorCode.None;

    public static RemoteDrawingConnectorResolutionResult Success(IRemoteDrawingConnector connector)
    {
        // Null is rejected, so a Success result built here always carries a connector.
        return new RemoteDrawingConnectorResolutionResult(connector ?? throw new ArgumentNullException(nameof(connector)));
    }

    public static RemoteDrawingConnectorResolutionResult NotRemote()
    {
        return new RemoteDrawingConnectorResolutionResult(null, RemoteDrawingErrorCode.NotRemote);
    }

    public static RemoteDrawingConnectorResolutionResult Failure(RemoteDrawingErrorCode errorCode, string message)
    {
        return new RemoteDrawingConnectorResolutionResult(null, errorCode, message);
    }
}

public sealed class StaticRemoteDrawingConnectorRegistry : IRemoteDrawingConnectorRegistry
{
    private readonly IRemoteDrawingConnector[] connectors;

    public StaticRemoteDrawingConnectorRegistry(IEnumerable<IRemoteDrawingConnector> connectors)
    {
        // Copies the sequence into an array. A null sequence gives an empty registry, and every
        // lookup on it returns null.
        this.connectors = connectors?.ToArray() ?? [];
    }

    public Task<IRemoteDrawingConnector?> GetConnectorAsync(Uri uri, CancellationToken ct = default)
    {
        // Order matters: when two connectors both accept a URI, the earlier one wins.
        return Task.FromResult(this.connectors.FirstOrDefault(connector => connector.CanHandle(uri)));
    }
}
