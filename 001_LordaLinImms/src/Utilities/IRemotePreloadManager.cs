/*
 * Contract for remote preloads: start a job, download its files, or cancel it using the job id and
 * token.
 */
namespace LordaLin.Imms.Utilities;

public interface IRemotePreloadManager
{
    Task<RemotePreloadManagerResult> PreloadAsync(RemotePreloadConfiguration configuration, CancellationToken ct = default);
    Task DownloadFilesAsync(UserSession userSession, RemotePreloadData remotePreloadData, CancellationToken ct = default);
    Task CancelAsync(Uri preloadServerUri, RemotePreloadData remotePreloadData, CancellationToken ct = default);
}
