// Stand-in for the remote-drawing stores (Autodesk ACC, SharePoint): one drawing file as the "RemoteDrawings" setting lists it.
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities.SplnxLoader;

namespace ImmsServer;

/// <summary>
/// A drawing file held by the stand-in: its ACC project, item and version ids, the SharePoint share
/// link that names it, its name and its content (text in the setting, kept as the view of a .splnx
/// package that the client's SplnxWriter writes, so that the client takes it for a drawing).
/// </summary>
public sealed class RemoteDrawing
{
    private byte[] bytes;

    public string Name { get; set; }
    public string Project { get; set; }
    public string Item { get; set; }
    public string Version { get; set; }
    public string FileType { get; set; } = "splnx";
    public string ShareLink { get; set; }
    public string Content { get; set; }
    public byte[] Bytes => bytes ??= Package();
    /// <summary>The object key of the file in the ACC storage bucket.</summary>
    public string ObjectKey => Uri.EscapeDataString(Version ?? Name);

    private byte[] Package()
    {
        var metadata = new PackageMetadata { Version = "1.3", Document = Name, View = Content, TimeStamp = DateTime.UtcNow };
        using var file = new MemoryStream();
        new SplnxWriter().Save(file, new SplnxDocumentModel { Metadata = metadata });
        return file.ToArray();
    }
}
