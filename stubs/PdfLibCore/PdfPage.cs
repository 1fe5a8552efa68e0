// Stand-in for PdfLibCore's PdfPage: a page's size in points and its rendering, done by the served Docnet.Core (pdfium).
using Docnet.Core;
using Docnet.Core.Models;
using PdfLibCore.Enums;
using RenderFlags = PdfLibCore.Enums.RenderFlags;

namespace PdfLibCore;

public sealed class PdfPage : IDisposable
{
    private readonly byte[] document;

    internal PdfPage(byte[] document, int index, double width, double height)
    {
        this.document = document;
        Index = index;
        Width = width;
        Height = height;
    }

    public int Index { get; }

    /// <summary>Width in points.</summary>
    public double Width { get; }

    /// <summary>Height in points.</summary>
    public double Height { get; }

    public void Render(PdfiumBitmap bitmap, PageOrientations orientation = PageOrientations.Normal, RenderFlags flags = RenderFlags.None)
    {
        if (orientation != PageOrientations.Normal)
            throw new NotSupportedException("Only unrotated rendering is supported.");
        // Scaled so that the page's width in points becomes the bitmap's width in pixels.
        using var reader = DocLib.Instance.GetDocReader(document, new PageDimensions(bitmap.Width / Width));
        using var page = reader.GetPageReader(Index);
        var image = page.GetImage(); // BGRA, transparent where nothing was drawn
        int w = page.GetPageWidth(), h = page.GetPageHeight();
        for (var y = 0; y < Math.Min(h, bitmap.Height); y++)
        {
            for (var x = 0; x < Math.Min(w, bitmap.Width); x++)
            {
                var from = (y * w + x) * 4;
                var to = (y * bitmap.Width + x) * 4;
                int a = image[from + 3];
                for (var c = 0; c < 3; c++)
                    bitmap.Pixels[to + c] = (byte)((image[from + c] * a + bitmap.Pixels[to + c] * (255 - a)) / 255);
                bitmap.Pixels[to + 3] = 0xFF;
            }
        }
    }

    public void Dispose()
    {
    }
}
