/*
 * Bundle of HTTP client, target path, job id, token, progress sink and start time for one
 * download.
 */
namespace LordaLin.Imms.Models;

public sealed class RemotePreloadModel
{
    public HttpClient HttpClient { get; set; }
    public string Path { get; set; }
    public string JobId { get; set; }
    public string Token { get; set; }
    public IProgress<ProgressUpdate> Progress { get; set; }
    public DateTime DownloadStart { get; set; }
}
