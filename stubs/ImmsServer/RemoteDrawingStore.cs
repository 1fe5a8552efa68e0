// Stand-in for the remote-drawing stores (Autodesk ACC, SharePoint): the drawings they hold, the download jobs and the signed links they handed out.
using System.Security.Cryptography;

namespace ImmsServer;

/// <summary>
/// The drawings from the "RemoteDrawings" setting, found by ACC version, item or storage object
/// and by SharePoint share link; download jobs finish at once; signed links are one per request.
/// </summary>
public sealed class RemoteDrawingStore(IReadOnlyList<RemoteDrawing> drawings, string storageHost)
{
    private readonly object gate = new();
    private readonly Dictionary<string, RemoteDrawing> downloads = [];
    private readonly Dictionary<string, RemoteDrawing> signed = [];

    public IReadOnlyList<RemoteDrawing> Drawings { get; } = drawings;

    /// <summary>The host of the ACC storage links (OSS), by default the APS API host.</summary>
    public string StorageHost { get; } = storageHost;

    public RemoteDrawing ByVersion(string project, string version) =>
        Drawings.FirstOrDefault(d => d.Project == project && d.Version == version);

    public RemoteDrawing ByItem(string project, string item) =>
        Drawings.FirstOrDefault(d => d.Project == project && d.Item == item);

    public RemoteDrawing ByObject(string objectKey) =>
        Drawings.FirstOrDefault(d => d.ObjectKey == objectKey || Uri.UnescapeDataString(d.ObjectKey) == Uri.UnescapeDataString(objectKey));

    public RemoteDrawing ByShareLink(string link) =>
        Drawings.FirstOrDefault(d => d.ShareLink is not null && string.Equals(d.ShareLink.TrimEnd('/'), link?.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));

    /// <summary>A download of the drawing (a job that is finished at once); its id.</summary>
    public string NewDownload(RemoteDrawing drawing) => Keep(downloads, drawing);

    public RemoteDrawing Download(string id) { lock (gate) return downloads.GetValueOrDefault(id); }

    /// <summary>A one-time link key for the drawing's content.</summary>
    public string NewSignedLink(RemoteDrawing drawing) => Keep(signed, drawing);

    public RemoteDrawing TakeSignedLink(string key) { lock (gate) return signed.Remove(key, out var drawing) ? drawing : null; }

    private string Keep(Dictionary<string, RemoteDrawing> map, RemoteDrawing drawing)
    {
        string id = Convert.ToHexString(RandomNumberGenerator.GetBytes(12)).ToLowerInvariant();
        lock (gate)
            map[id] = drawing;
        return id;
    }
}
