/*
 * Narrower legend table for a sidebar: it shrinks the status, bar and percentage widths and
 * rewrites the work activity row, while custom coloring rows still come from the base layout. The
 * units name moves under the item name in the second cell. Both names pass through
 * TruncateWithEllipsis with a limit of 25. The private CellStyle here uses 2 points of padding and
 * applies only to this override.
 */
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities.PdfGenerator.Components;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using ProgressBar = LordaLin.Imms.Utilities.PdfGenerator.Components.ProgressBar;
using static LordaLin.Imms.Models.WorkActivityListModel;

namespace LordaLin.Imms.Utilities.PdfGenerator.Layouts;

public sealed class SidebarLegendTemplate(ExportLegendTable model) : LegendTemplate(model)
{
    protected override int ProgressBarWidth => 100;

    protected override int CompletedItemsPercentageWidth => 30;

    protected override int StatusColumnWidth => 20;


    /// <summary>
    /// showUnits is computed once and used for both the name cell and the progress cell, so the
    /// units label and the units bar appear or disappear together.
    /// </summary>
    protected override void ComposeWorkActivity(TableDescriptor table, WorkActivityModel tableRow)
    {
        var showUnits = ShouldShowUnits(tableRow);

        table.Cell().Background(PdfGeneratorHelpers.ArgbColorToHex(tableRow.StatusArgbColor));

        table.Cell()
            .Element(CellStyle) // Element required for correct padding and vertical alignment
            .Column(column =>
            {
                column.Item()
                    .PaddingLeft(5)
                    .Text(tableRow.Name.TruncateWithEllipsis(25))
                    .FontSize(10);

                column.Item()
                    .ShowIf(showUnits)
                    .AlignRight()
                    .Text(tableRow.UnitsName?.TruncateWithEllipsis(25))
                    .FontSize(10);
            });

        table.Cell().Element(CellStyle).Column(column =>
        {
            column.Item()
                .Row(row =>
                {
                    // With no leading spacer, the bars sit at the left of the cell; with 10 points
                    // of padding on each side of 100, the bar itself is 80 points wide.
                    row.ConstantItem(ProgressBarWidth)
                        .Height(15)
                        .PaddingHorizontal(10)
                        .Dynamic(new ProgressBar(tableRow.CompletedItemsCount, tableRow.TotalItemsCount));

                    row.ConstantItem(CompletedItemsPercentageWidth)
                        .AlignMiddle()
                        .Text(tableRow.CompletedItemsPercentage);
                });

            // Unlike the base layout, the units row is not added at all when hidden, rather than
            // added and hidden with ShowIf.
            if (!showUnits)
                return;

            column.Item()
                .PaddingTop(1)
                .Row(row =>
                {
                    row.ConstantItem(ProgressBarWidth)
                        .Height(15)
                        .PaddingHorizontal(10)
                        .Dynamic(new ProgressBar((int)tableRow.CompletedUnitsCount, (int)tableRow.TotalUnitsCount));

                    row.ConstantItem(CompletedItemsPercentageWidth)
                        .AlignMiddle()
                        .Text(tableRow.CompletedUnitsPercentage);
                });
        });
    }


    private static IContainer CellStyle(IContainer container)
        => container
            .BorderBottom(width: 1)
            .BorderColor("#eeeeee")
            .Padding(paddingValue: 2)
            .AlignMiddle();
}
