/*
 * Defines a pluggable downloader for remote drawing URIs, picked through CanHandle and fed a
 * token.
 */
namespace LordaLin.Imms.Utilities.RemoteDrawings;

using System;
using System.Threading;
using System.Threading.Tasks;

public interface IRemoteDrawingConnector
{
    RemoteDrawingProviderConfiguration Configuration { get; }

    bool CanHandle(Uri uri);

    /// <summary>
    /// Defaults to null, so a connector needs no authorization service.
    /// </summary>
    IRemoteDrawingAuthorizationService? AuthorizationService => null;

    Task<RemoteDrawingConnectorDownloadResult> DownloadAsync(Uri uri, RemoteDrawingToken token, CancellationToken ct = default);
}
