// Stand-in for the remote-drawing stores (Autodesk ACC, SharePoint): one drawing file as the "RemoteDrawings" setting lists it.
namespace ImmsServer;

/// <summary>
/// A drawing file held by the stand-in: its ACC project, item and version ids, the SharePoint share
/// link that names it, its name and its content (text in the setting).
/// </summary>
public sealed class RemoteDrawing
{
    public string Name { get; set; }
    public string Project { get; set; }
    public string Item { get; set; }
    public string Version { get; set; }
    public string FileType { get; set; } = "splnx";
    public string ShareLink { get; set; }
    public string Content { get; set; }
    public byte[] Bytes => System.Text.Encoding.UTF8.GetBytes(Content ?? "");
    /// <summary>The object key of the file in the ACC storage bucket.</summary>
    public string ObjectKey => Uri.EscapeDataString(Version ?? Name);
}
