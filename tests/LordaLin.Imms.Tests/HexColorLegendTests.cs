using LordaLin.Imms.Utilities.PdfGenerator.Documents;
using QuestPDF.Fluent;
using SkiaSharp;

namespace LordaLin.Imms.Tests;

/// <summary>
/// The report legend image that a drawing export saves beside the drawing.
/// </summary>
public class HexColorLegendTests
{
    [Fact]
    public void Legend_image_shows_a_square_of_each_valid_colour_in_order()
    {
        var png = new HexColorLegend([("#ff0000", "Open"), ("not a colour", "Unknown"), ("#0000ff", "Closed")])
            .GenerateImages()
            .Single();

        using var image = SKBitmap.Decode(png);
        Assert.Equal(400, image.Width);

        // Down the middle of the colour squares: red, then nothing for the invalid colour, then blue.
        var colours = Enumerable.Range(0, image.Height)
            .Select(y => image.GetPixel(15, y))
            .Where(c => c != SKColors.White)
            .Select(c => c.Red > 200 && c.Blue < 50 ? "red" : c.Blue > 200 && c.Red < 50 ? "blue" : "other")
            .Distinct()
            .ToList();
        Assert.Equal(["red", "blue"], colours);
    }
}
