// Stand-in for PdfLibCore's PdfiumBitmap: a 32-bit BGRA pixel buffer that a page renders into, readable as a BMP stream.
using System.IO;

namespace PdfLibCore;

public sealed class PdfiumBitmap : IDisposable
{
    public PdfiumBitmap(int width, int height, bool hasAlpha)
    {
        Width = width;
        Height = height;
        HasAlpha = hasAlpha;
        // White page background, as pdfium fills it before rendering.
        Pixels = Enumerable.Repeat((byte)0xFF, width * height * 4).ToArray();
    }

    public int Width { get; }

    public int Height { get; }

    public bool HasAlpha { get; }

    /// <summary>BGRA, top row first.</summary>
    public byte[] Pixels { get; }

    public Stream AsBmpStream()
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        var imageSize = Pixels.Length;
        writer.Write((byte)'B');
        writer.Write((byte)'M');
        writer.Write(14 + 40 + imageSize);
        writer.Write(0);
        writer.Write(14 + 40);
        writer.Write(40);
        writer.Write(Width);
        writer.Write(-Height); // top-down rows
        writer.Write((short)1);
        writer.Write((short)32);
        writer.Write(0); // BI_RGB
        writer.Write(imageSize);
        writer.Write(2835);
        writer.Write(2835);
        writer.Write(0);
        writer.Write(0);
        writer.Write(Pixels);
        writer.Flush();
        stream.Position = 0;
        return stream;
    }

    public void Dispose()
    {
    }
}
