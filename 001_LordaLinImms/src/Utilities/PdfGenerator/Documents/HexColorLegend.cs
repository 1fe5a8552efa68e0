/*
 * Builds a standalone PDF document that contains only a ColorLegend for the given color and
 * description pairs. The page has a fixed 400-point width and a continuous height that grows with
 * the number of rows. All text defaults to semibold size 20.
 */
using LordaLin.Imms.Utilities.PdfGenerator.Components;
using QuestPDF.Drawing;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace LordaLin.Imms.Utilities.PdfGenerator.Documents;

public sealed class HexColorLegend : IDocument
{
    private IEnumerable<(string hex, string desc)> _legendValues;
    
    private const float DocumentWidth = 400;
    private const float FontSize = 20;
    
    public HexColorLegend(IEnumerable<(string hex, string desc)> colorLabelPairs)
    {
        _legendValues = colorLabelPairs;
    }

    public DocumentMetadata GetMetadata() => DocumentMetadata.Default;

    public void Compose(IDocumentContainer container)
    {
        container.Page(page =>
        {
            page.ContinuousSize(DocumentWidth);
            page.DefaultTextStyle(style => style.SemiBold().FontSize(FontSize));
            page.Content().Element(ComposeContent);
        });
    }

    private void ComposeContent(IContainer container)
    {
        container.Component(new ColorLegend(_legendValues));
    }
}
