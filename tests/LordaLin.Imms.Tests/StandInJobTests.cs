using LordaLin.Imms.Models;
using LordaLin.Imms.Renderers;
using LordaLin.Imms.Utilities.PdfGenerator;
using LordaLin.Imms.Utilities.PdfGenerator.Layouts;
using QuestPDF.Fluent;
using SkiaScene;
using SkiaSharp;
using UglyToad.PdfPig;

namespace LordaLin.Imms.Tests;

/// <summary>
/// The jobs that run on the stand-ins in stubs/: the drawing export's PDF and the drawing scene's
/// pan and zoom.
/// </summary>
public class StandInJobTests
{
    [Fact]
    public void DrawingExport_writes_every_item_row_across_the_pages()
    {
        var rows = Enumerable.Range(1, 120)
            .Select(i => new ExportItem(new DeviceListModel(new Data.Entities.Device { Id = i, Name = $"Pump{i:000}" })))
            .ToList();
        var model = new PdfExportModel
        {
            DrawingExport = new DrawingExportModel
            {
                Title = "Pumps",
                PageSize = PaperSizes.Letter.PageSize,
                Tables = [new ExportItemTable { Title = "Items", Table = rows }]
            }
        };
        var path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}.pdf");

        try
        {
            new DrawingExport(model).GeneratePdf(path);

            using var pdf = PdfDocument.Open(path);
            var pages = pdf.GetPages().Select(page => page.Text).ToList();
            Assert.True(pages.Count > 1);
            Assert.All(rows, row => Assert.Single(pages, text => text.Contains(row.ResolveName)));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void Scene_maps_a_tap_through_zoom_and_pan_to_the_drawing_point()
    {
        var scene = new SplnxScene(new NoDrawing()) { ScreenCenter = new SKPoint(50, 50) };

        // A pinch about the view origin doubles the scale, then a pan moves the drawing by (10, 20).
        scene.ZoomByScaleFactor(scene.GetCanvasPointFromViewPoint(SKPoint.Empty), 2f);
        scene.MoveByVector(new SKPoint(10, 20));

        Assert.Equal(2f, scene.GetScale(), 3);
        Assert.Equal(new SKPoint(10, 10), scene.GetCanvasPointFromViewPoint(new SKPoint(30, 40)));
    }

    private sealed class NoDrawing : ISKSceneRenderer
    {
        public void Render(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
        {
        }
    }
}
