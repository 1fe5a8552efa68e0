/*
 * Runs three jobs without a running server and checks each against an independent reader. The
 * drawing export's PDF is written by QuestPDF and read back page by page with PdfPig. The
 * export-model action's QR code is rendered into an annotation image and decoded with ZXing.
 * SplnxScene's mapping from view points to canvas points is traced after a zoom and a pan. The QR
 * test also builds a database, a profile and annotations in its own temp folder, and it deletes
 * that folder at the end.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Protos;
using LordaLin.Imms.Renderers;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.PdfGenerator;
using LordaLin.Imms.Utilities.PdfGenerator.Layouts;
using QuestPDF.Fluent;
using SkiaScene;
using SkiaSharp;
using Microsoft.Extensions.Caching.Memory;
using UglyToad.PdfPig;
using ZXing;
using ZXing.Common;

namespace LordaLin.Imms.Tests;

/// <summary>
/// The jobs that run on the stand-ins in stubs/: the drawing export's PDF and QR code, and the
/// drawing scene's pan and zoom.
/// </summary>
public class StandInJobTests
{
    /// <summary>
    /// A hundred and twenty rows is more than one Letter page holds, so the table must break across
    /// pages without losing or repeating a row.
    /// </summary>
    [Fact]
    public void DrawingExport_writes_every_item_row_across_the_pages()
    {
        // Names are padded to three digits (Pump001 to Pump120), so no name is contained in
        // another; with plain numbers "Pump1" would also match pages holding "Pump10" and break
        // the single-page check.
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
        // A fresh file name under the temp folder keeps concurrent runs apart, and the finally
        // block removes the file even when an assertion fails.
        var path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}.pdf");

        try
        {
            new DrawingExport(model).GeneratePdf(path);

            using var pdf = PdfDocument.Open(path);
            // Each entry is one page's extracted text, in page order.
            var pages = pdf.GetPages().Select(page => page.Text).ToList();
            Assert.True(pages.Count > 1);
            // Assert.Single fails if a row's name is on no page or on more than one page.
            Assert.All(rows, row => Assert.Single(pages, text => text.Contains(row.ResolveName)));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public async Task DrawingExport_QrCode_reads_back_as_the_drawing_search_of_the_selected_devices()
    {
        var folder = Directory.CreateTempSubdirectory("imms-qr-").FullName;
        try
        {
            // The database is created in the temp folder by the data tests' helper; the action
            // below opens its data context from it.
            var manager = await DataJobTests.NewDatabaseAsync(folder);
            var profile = new UserProfileManager(MemorySettingStoreFactory.Default, new NullSessionStorage(), folder).NewProfile("tech");
            // The session's server address is what the decoded code must carry later as its
            // Instance.
            var signedIn = new SignedIn(profile, profile.NewSession(new Uri("http://imms.test/app/"), 1, 5));
            // Annotations are stored under the temp folder through TempFileSystem, so the image
            // the action writes can be found later with GetAll.
            var annotations = new AnnotationsProvider(new ServicesTests.TempFileSystem(folder));
            var drawing = new DrawingModel
            {
                SyncId = 42,
                Name = "Hall A",
                Devices = [new DrawingDeviceModel { Id = 1, SyncId = 101 }, new DrawingDeviceModel { Id = 2, SyncId = 102 }]
            };

            await using (var dc = await manager.NewDataContext())
            {
                // Only device 2 is selected, and the decoded search must carry 102, its SyncId;
                // this shows the code lists sync ids rather than local ids.
                await new GetDrawingExportModelAction
                {
                    HasUserSession = signedIn,
                    DrawingModel = drawing,
                    SelectedDeviceIds = [2],
                    AnnotationsProvider = annotations,
                    ObjectSelectionManager = new ObjectSelectionManager(new EventBus("Default")),
                    VersionTracking = new InstalledVersion(),
                    PdfExportConfiguration = new PdfExportDeviceListConfiguration { GenerateQrCode = true }
                }.Execute(dc);
            }
            // The database is closed before the folder is deleted; ClearAllPools in the finally
            // block also releases pooled SQLite handles, so Directory.Delete can remove the file.
            await manager.Close();

            // Read as a scanner reads the printed code: the image's grey levels, decoded by ZXing.
            using var bitmap = SKBitmap.Decode(Assert.Single(annotations.GetAll(AnnotationType.Image)).FullName);
            // Averaging red, green and blue gives one byte per pixel, which is the Gray8 layout
            // RGBLuminanceSource expects for width times height bytes.
            var grey = bitmap.Pixels.Select(pixel => (byte)((pixel.Red + pixel.Green + pixel.Blue) / 3)).ToArray();
            var scanned = new BarcodeReaderGeneric { Options = new DecodingOptions { PossibleFormats = [BarcodeFormat.QR_CODE] } }
                .Decode(new RGBLuminanceSource(grey, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.Gray8));
            Assert.NotNull(scanned);
            // The scanned text must parse back into a protobuf message, and that message must be a
            // DrawingSearch.
            Assert.True(ProtobufUtils.TryParse(scanned.Text, out var message));
            var search = Assert.IsType<DrawingSearch>(message);
            Assert.Equal(("http://imms.test/app/", 42L, "Hall A"), (search.Instance, search.DrawingId, search.DrawingName));
            Assert.Equal([102L], search.DeviceIds);
        }
        finally
        {
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(folder, recursive: true);
        }
    }

    [Fact]
    public void Scene_maps_a_tap_through_zoom_and_pan_to_the_drawing_point()
    {
        // The renderer draws nothing, because only the scene's coordinate mapping is checked.
        var scene = new SplnxScene(new NoDrawing()) { ScreenCenter = new SKPoint(50, 50) };

        // A pinch about the view origin doubles the scale, then a pan moves the drawing by (10, 20).
        scene.ZoomByScaleFactor(scene.GetCanvasPointFromViewPoint(SKPoint.Empty), 2f);
        scene.MoveByVector(new SKPoint(10, 20));

        // The scale is compared to three decimal places, which absorbs float rounding from the
        // zoom.
        Assert.Equal(2f, scene.GetScale(), 3);
        // The view origin stays fixed under the zoom, so view = 2 × canvas + (10, 20); for the
        // view point (30, 40), taking away the pan leaves (20, 20), and halving that gives (10,
        // 10).
        Assert.Equal(new SKPoint(10, 10), scene.GetCanvasPointFromViewPoint(new SKPoint(30, 40)));
    }

    private sealed class NoDrawing : ISKSceneRenderer
    {
        public void Render(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
        {
        }
    }

    /// <summary>
    /// Supplies the profile and the session that the export action reads through IHasUserSession.
    /// </summary>
    private sealed record SignedIn(UserProfile UserProfile, UserSession UserSession) : IHasUserSession;

    /// <summary>The platform's version tracking on the first launch of version 1.0.</summary>
    private sealed class InstalledVersion : Microsoft.Maui.ApplicationModel.IVersionTracking
    {
        public void Track()
        {
        }

        /// <summary>
        /// Reports the first launch of version 1.0, build 1, for any question the export may ask
        /// about version history.
        /// </summary>
        public bool IsFirstLaunchForVersion(string version) => version == CurrentVersion;
        public bool IsFirstLaunchForBuild(string build) => build == CurrentBuild;
        public bool IsFirstLaunchEver => true;
        public bool IsFirstLaunchForCurrentVersion => true;
        public bool IsFirstLaunchForCurrentBuild => true;
        public string CurrentVersion => "1.0";
        public string CurrentBuild => "1";
        /// <summary>
        /// There is no earlier version or build, because this is the first launch ever.
        /// </summary>
        public string PreviousVersion => null;
        public string PreviousBuild => null;
        public string FirstInstalledVersion => CurrentVersion;
        public string FirstInstalledBuild => CurrentBuild;
        public IReadOnlyList<string> VersionHistory => [CurrentVersion];
        public IReadOnlyList<string> BuildHistory => [CurrentBuild];
    }
}
