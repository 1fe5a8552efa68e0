// A stand-in for QuestPDF's GenerateExtensions: writes a document as a PDF through SkiaSharp's PDF backend, or as PNG images of its pages.
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent;

public static class GenerateExtensions
{
    public static void GeneratePdf(this IDocument document, string filePath)
    {
        using var stream = File.Create(filePath);
        document.GeneratePdf(stream);
    }

    public static void GeneratePdf(this IDocument document, Stream stream)
    {
        var metadata = document.GetMetadata();
        var layout = new DocumentLayout(document);
        var pdfMetadata = new SKDocumentPdfMetadata
        {
            Title = metadata.Title,
            Author = metadata.Author,
            Subject = metadata.Subject,
            Keywords = metadata.Keywords,
            Creator = metadata.Creator,
            Producer = metadata.Producer,
            RasterDpi = metadata.RasterDpi
        };
        using var pdf = SKDocument.CreatePdf(stream, pdfMetadata);
        var firstPages = new Dictionary<Element, int>();
        for (var i = 0; i < layout.PageCount; i++)
        {
            var size = layout.PageSize(i);
            var canvas = pdf.BeginPage(size.Width, size.Height);
            layout.DrawPage(i, canvas, firstPages);
            pdf.EndPage();
        }

        pdf.Close();
    }

    public static IEnumerable<byte[]> GenerateImages(this IDocument document)
    {
        var layout = new DocumentLayout(document);
        var scale = document.GetMetadata().RasterDpi / 72f;
        var firstPages = new Dictionary<Element, int>();
        var images = new List<byte[]>();
        for (var i = 0; i < layout.PageCount; i++)
        {
            var size = layout.PageSize(i);
            using var surface = SKSurface.Create(new SKImageInfo((int)Math.Ceiling(size.Width * scale), (int)Math.Ceiling(size.Height * scale)));
            surface.Canvas.Clear(SKColors.White);
            surface.Canvas.Scale(scale);
            layout.DrawPage(i, surface.Canvas, firstPages);
            using var image = surface.Snapshot();
            using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            images.Add(data.ToArray());
        }

        return images;
    }
}
