// Stand-in for the remote-drawing stores (Autodesk ACC, SharePoint): one drawing file as the "RemoteDrawings" setting lists it.
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities.SplnxLoader;

namespace ImmsServer;

/// <summary>
/// A drawing file held by the stand-in: its ACC project, item and version ids, the SharePoint share
/// link that names it, its name and its content (text in the setting, kept as the view of a .splnx
/// package that the client's SplnxWriter writes with a blank sheet as its image, so that the client takes it for a drawing).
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
        // The sheet: a blank page of 400 × 300, as a drawing's image (PNG).
        using var sheet = new SkiaSharp.SKBitmap(400, 300);
        sheet.Erase(SkiaSharp.SKColors.White);
        using var image = SkiaSharp.SKImage.FromEncodedData(sheet.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100));
        var metadata = new PackageMetadata { Version = "1.3", Document = Name, View = Content, Width = 400, Height = 300, TimeStamp = DateTime.UtcNow };
        using var file = new MemoryStream();
        new SplnxWriter().Save(file, new SplnxDocumentModel { Metadata = metadata, Image = image });
        return file.ToArray();
    }
}
