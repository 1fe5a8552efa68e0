// Stand-in for PdfLibCore's PdfDocument: opens a PDF from bytes with the served Docnet.Core and lists its pages.
using Docnet.Core;
using Docnet.Core.Models;

namespace PdfLibCore;

public sealed class PdfDocument : IDisposable
{
    public PdfDocument(byte[] data, int index, int count)
    {
        var bytes = count < 0 ? data[index..] : data.AsSpan(index, count).ToArray();
        using var reader = DocLib.Instance.GetDocReader(bytes, new PageDimensions(1.0));
        var pages = new List<PdfPage>();
        for (var i = 0; i < reader.GetPageCount(); i++)
        {
            using var page = reader.GetPageReader(i);
            pages.Add(new PdfPage(bytes, i, page.GetPageWidth(), page.GetPageHeight()));
        }
        Pages = pages;
    }

    public IReadOnlyList<PdfPage> Pages { get; }

    public void Dispose()
    {
    }
}
