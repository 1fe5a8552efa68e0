// A stand-in for QuestPDF's DocumentMetadata: the PDF's information dictionary.
namespace QuestPDF.Drawing;

public class DocumentMetadata
{
    public static DocumentMetadata Default => new();

    public string? Title { get; set; }
    public string? Author { get; set; }
    public string? Subject { get; set; }
    public string? Keywords { get; set; }
    public string? Creator { get; set; }
    public string? Producer { get; set; }
    public float RasterDpi { get; set; } = 72;
}
