/*
 * Lays out a drawing export as a QuestPDF document: page setup, a header and footer repeated on
 * each page, and content made of an optional image beside an optional sidebar of tables, followed
 * by the remaining tables. Compose wires ComposeHeader, ComposeContent and ComposeFooter into one
 * page template, and every part reads from the single model passed to the constructor. Content
 * first decides which tables go to the sidebar, then draws all other tables beneath.
 * GetTableTemplate builds each table from its runtime type. Several header items switch on whether
 * FouoSetting is set, and ShowOnce or SkipOnce make the first page differ from later ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities.PdfGenerator.Extensions;
using QuestPDF.Drawing;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Unit = QuestPDF.Infrastructure.Unit;

namespace LordaLin.Imms.Utilities.PdfGenerator.Layouts;

public sealed class DrawingExport(PdfExportModel model) : IDocument
{
    #region Settings

    /// <summary>
    /// Serves as page margin, content padding and the gap between rows, columns, and the image and
    /// sidebar.
    /// </summary>
    private const int DefaultSpacing = 5;
    private const int SidebarSpacing = 2;
    /// <summary>
    /// Measured in inches where it is used, so the sidebar is a fixed 4-inch column and the image
    /// takes whatever width is left.
    /// </summary>
    private const int SidebarWidth = 4;

    /// <summary>
    /// Rejects a null model when the document is built, so the methods below can dereference it
    /// without checks.
    /// </summary>
    private readonly PdfExportModel model = model ?? throw new ArgumentNullException(nameof(model));

    #endregion

    #region Public IDocument implementation

    /// <summary>
    /// Title and author come straight from the export; the producer and creator fields both embed
    /// the export's version number.
    /// </summary>
    public DocumentMetadata GetMetadata() => new()
    {
        Title = model.DrawingExport.Title,
        Author = model.DrawingExport.Creator,
        Producer = $"ZenviVan {model.DrawingExport.Version}",
        Creator = $"ZenviVan {model.DrawingExport.Version}"
    };

    public void Compose(IDocumentContainer container) => container
        .Page(page =>
        {
            page.DefaultTextStyle(Typography.Normal);
            // One margin value is used on all four sides; the page size comes from the export
            // rather than a fixed default.
            page.MarginVertical(DefaultSpacing);
            page.MarginHorizontal(DefaultSpacing);
            page.Size(this.model.DrawingExport.PageSize);

            // Header and footer are redrawn on every page while the content flows across pages,
            // which is why header items use ShowOnce and SkipOnce to vary by page.
            page.Header()
                .Element(this.ComposeHeader);

            page.Content()
                .Element(this.ComposeContent);

            page.Footer()
                .Element(this.ComposeFooter);
        });

    #endregion

    #region Composition logic

    private void ComposeHeader(IContainer container) => container
        .Column(column =>
        {
            column.Item()
                .Row(row =>
                {
                    row.RelativeItem()
                        .AlignLeft()
                        .AlignMiddle()
                        .Column(c =>
                        {
                            // The large title appears only on the first page; later pages fall
                            // back to the smaller headline.
                            c.Item()
                                .ShowOnce()
                                .AlignLeft()
                                .AlignMiddle()
                                .Text(this.model.DrawingExport.Title)
                                .Style(Typography.Title);

                            // From the second page on, the headline sits on the left only when
                            // FouoSetting exists, because the centre column then holds the
                            // marking; otherwise the centre column shows the headline instead.
                            c.Item()
                                .SkipOnce()
                                .ShowIf(model.FouoSetting is not null)
                                .AlignLeft()
                                .AlignMiddle()
                                .Text(this.model.DrawingExport.Title)
                                .Style(Typography.Headline);
                        });

                    row.RelativeItem()
                        .AlignCenter()
                        .AlignTop()
                        .Column(c =>
                        {
                            // When a setting is present, the marking built from FouoSetting takes
                            // the centre slot on every page.
                            c.Item()
                                .ShowIf(model.FouoSetting is not null)
                                .AlignCenter()
                                .CuiMarkupFormat(model.FouoSetting)
                                .Style(Typography.CuiHeader);

                            c.Item()
                                .ShowIf(model.FouoSetting is null)
                                .SkipOnce()
                                .PaddingBottom(5f)
                                .AlignCenter()
                                .AlignMiddle()
                                .Text(model.DrawingExport.Title)
                                .Style(Typography.Headline);
                        });

                    // The empty third cell has the same relative width as the left one, so the
                    // centre column stays centred on the page.
                    row.RelativeItem()
                        .AlignRight()
                        .AlignTop();
                });

            // The divider under the header is drawn on the first page only.
            column.Item()
                .ShowOnce()
                .PaddingVertical(5f)
                .Border(1f)
                .BorderColor("#bdbdbd")
                .ExtendHorizontal();
        });

    private void ComposeContent(IContainer container) => container
        .PaddingVertical(DefaultSpacing)
        .Column(column =>
        {
            column.Spacing(DefaultSpacing);

            // Legend tables take priority for the sidebar, and item tables are used only when the
            // export has no legend table. Example: tables [items A, legend B] put B in the sidebar
            // and draw A below, while [items A, cases C] put A in the sidebar. With UseSidebar
            // false the list stays empty and every table is drawn below.
            var sidebarTables = new List<ExportTable>();
            if (model.DrawingExport.UseSidebar)
            {
                sidebarTables.AddRange(model.DrawingExport.Tables.OfType<ExportLegendTable>());
                if (sidebarTables.Count == 0)
                    sidebarTables.AddRange(model.DrawingExport.Tables.OfType<ExportItemTable>());
            }

            column.Item()
                .Row(row =>
                {
                    row.Spacing(DefaultSpacing);

                    // Without an image file the image cell is skipped, so a sidebar then stands
                    // alone at its fixed width.
                    if (model.DrawingExport.Image?.HasFile == true)
                    {
                        // ShowOnce keeps the image to the first page this row appears on.
                        row.RelativeItem()
                            .ShowOnce()
                            .Layers(layers =>
                            {
                                layers.PrimaryLayer()
                                    .AlignCenter()
                                    .AlignMiddle()
                                    .Image(model.DrawingExport.Image.FilePath)
                                    .FitArea();

                                // The watermark layer is drawn over the image only when a setting
                                // exists and asks for it, tilted by 45 degrees.
                                layers.Layer()
                                    .ShowIf(model.FouoSetting is { WatermarkOnExport: true })
                                    .AlignCenter()
                                    .AlignMiddle()
                                    .Rotate(-45f)
                                    .CuiMarkupFormat(model.FouoSetting)
                                    .Style(Typography.CuiWatermark);
                            });
                    }

                    if (sidebarTables.Count != 0)
                    {
                        row.ConstantItem(SidebarWidth, Unit.Inch)
                            .Column(sidebarColumn =>
                            {
                                sidebarColumn.Spacing(SidebarSpacing);

                                // ScaleToFit shrinks each sidebar table to fit the fixed width
                                // instead of letting it overflow.
                                foreach (var exportTable in sidebarTables)
                                    sidebarColumn.Item()
                                        .ScaleToFit()
                                        .Component(GetTableTemplate(exportTable, forSidebar: true));
                            });
                    }
                });

            // Except drops the sidebar tables so none is drawn twice. It also yields each distinct
            // table only once, so a duplicate entry in Tables is drawn a single time.
            foreach (var exportTable in model.DrawingExport.Tables.Except(sidebarTables))
            {
                var template = GetTableTemplate(exportTable);

                // The break goes before the table, so the table starts at the top of a fresh page.
                if (exportTable.BeginOnNextPage)
                    column.Item().PageBreak();

                column.Item()
                    .Component(template);
            }
        });

    private void ComposeFooter(IContainer container) => container
        .Row(row =>
        {
            // Shows the local time of rendering, formatted by the current culture.
            row.RelativeItem()
                .AlignLeft()
                .AlignBottom()
                .Text($"{AppResources.Generated}: {DateTime.Now}");

            row.RelativeItem()
                .AlignBottom()
                .AlignCenter()
                .Column(column =>
                {
                    // This is the same marking as in the header, so when it is set it appears at
                    // both the top and the bottom of each page.
                    column.Item()
                        .ShowIf(model.FouoSetting is not null)
                        .AlignCenter()
                        .CuiMarkupFormat(model.FouoSetting)
                        .Style(Typography.CuiHeader);

                    column.Item()
                        .AlignCenter()
                        .Row(row =>
                        {
                            row.Spacing(3f);

                            var logo = model.DrawingExport.LogoIcon;
                            // The icon is optional; a null or empty byte array leaves only the
                            // text.
                            if (logo != null && logo.Length > 0)
                            {
                                row.AutoItem()
                                    .AlignBottom()
                                    .Width(14f)
                                    .Height(14f)
                                    .Canvas((canvas, size) =>
                                    {
                                        // Decoding and drawing happen at render time. Any failure
                                        // is reported to the handler and swallowed, so the
                                        // 14-point cell stays blank and the document still
                                        // renders.
                                        try
                                        {
                                            using var image = SkiaSharp.SKImage.FromEncodedData(logo);
                                            // FromEncodedData gives null for bytes it cannot
                                            // decode, which also leaves the cell empty.
                                            if (image is null) return;

                                            using var clipPath = new SkiaSharp.SKPath();
                                            var rect = new SkiaSharp.SKRect(0, 0, size.Width, size.Height);

                                            // Clipping to a rectangle with 2-point rounded corners
                                            // rounds the icon's edges; Save and Restore keep the
                                            // clip limited to this drawing.
                                            clipPath.AddRoundRect(rect, 2f, 2f);
                                            canvas.Save();
                                            canvas.ClipPath(clipPath, SkiaSharp.SKClipOperation.Intersect, antialias: true);

                                            using var paint = new SkiaSharp.SKPaint { IsAntialias = true };
                                            // Linear filtering with mipmaps smooths the
                                            // downscaling of a larger icon into the small cell.
                                            var samplingOptions = new SkiaSharp.SKSamplingOptions(SkiaSharp.SKFilterMode.Linear, SkiaSharp.SKMipmapMode.Linear);

                                            canvas.DrawImage(image, rect, samplingOptions, paint);
                                            canvas.Restore();
                                        }
                                        catch (Exception ex)
                                        {
                                            Diagnostics.ExceptionHandler.OnIgnoredException(ex);
                                        }
                                    });
                            }

                            row.AutoItem()
                                .AlignBottom()
                                .Text(AppResources.PoweredByZenviVan);
                        });
                });

            row.RelativeItem()
                .AlignBottom()
                .AlignRight()
                .Text(text =>
                {
                    // Reads, for example, "page 2 of 5" if the resources hold those words;
                    // QuestPDF fills in both numbers.
                    text.Span($"{AppResources.PageLowercase} ");
                    text.CurrentPageNumber();
                    text.Span($" {AppResources.OfLowercase} ");
                    text.TotalPages();
                });
        });

    /// <summary>
    /// Maps a table to its template by runtime type. forSidebar only matters for item and legend
    /// tables, which are the only kinds the sidebar list can hold. Any other type throws, so a new
    /// table type needs a case here before it can be exported.
    /// </summary>
    private static BaseTableTemplate GetTableTemplate(ExportTable exportTable,
        bool forSidebar = false) => exportTable switch
        {
            ExportCaseTable table => new CasesTemplate(table),
            ExportItemTable table => forSidebar ? new SidebarItemsTemplate(table) : new ItemsTemplate(table),
            ExportLegendTable table => forSidebar ? new SidebarLegendTemplate(table) : new LegendTemplate(table),
            ExportSlipSheetTable table => new SlipSheetTemplate(table),
            _ => throw new ArgumentOutOfRangeException(nameof(exportTable))
        };

    #endregion
}
