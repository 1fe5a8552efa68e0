/*
 * Provides a connector that accepts no URI and answers every download with a failure carrying the
 * no-connector error code, while keeping the configuration it was built with.
 */
using System;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities.RemoteDrawings;

public sealed class UnsupportedRemoteDrawingConnector : IRemoteDrawingConnector
{
    public UnsupportedRemoteDrawingConnector(RemoteDrawingProviderConfiguration configuration)
    {
        Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
    }

    public RemoteDrawingProviderConfiguration Configuration { get; }

    /// <summary>
    /// Returning false means a caller that checks this before downloading never routes a URI here.
    /// </summary>
    public bool CanHandle(Uri uri) => false;

    public Task<RemoteDrawingConnectorDownloadResult> DownloadAsync(
        Uri uri,
        RemoteDrawingToken token,
        CancellationToken ct = default)
    {
        return Task.FromResult(RemoteDrawingConnectorDownloadResult.Failure(RemoteDrawingErrorCode.NoConnector));
    }
}
