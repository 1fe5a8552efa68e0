/*
 * Lays out a legend as a three-column table: a narrow status color swatch, the item name, and one
 * or two progress bars with percentages. Each entry of the model's Table is dispatched by runtime
 * type to a row method. Every row method must add exactly three cells, because the table fills
 * cells left to right and wraps after the third. Widths are virtual so a derived layout can narrow
 * the columns and reuse the row logic.
 */
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities.PdfGenerator.Components;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using ProgressBar = LordaLin.Imms.Utilities.PdfGenerator.Components.ProgressBar;
using static LordaLin.Imms.Models.WorkActivityListModel;

namespace LordaLin.Imms.Utilities.PdfGenerator.Layouts;

public class LegendTemplate(ExportLegendTable model) : BaseTableTemplate(model)
{
    /// <summary>
    /// The null check runs as the field is initialized, so a null model throws
    /// ArgumentNullException at construction.
    /// </summary>
    private readonly ExportLegendTable model = model ?? throw new ArgumentNullException(nameof(model));

    private const int NameIndentedPaddingLeft = 15;

    private const int NamePaddingLeft = 5;

    private const int UnitsPaddingTop = 2;

    /// <summary>
    /// The bar cell has 10 points of horizontal padding on each side, so a width of 120 leaves 100
    /// points for the bar itself.
    /// </summary>
    protected virtual int ProgressBarWidth => 120;


    protected const int ProgressBarHeight = 15;

    protected const int ProgressBarPaddingHorizontal = 10;

    protected const int TextFontSize = 10;

    protected virtual int CompletedItemsPercentageWidth => 40;

    protected virtual int StatusColumnWidth => 30;


    protected override void ComposeTable(IContainer container)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                columns.ConstantColumn(StatusColumnWidth);
                columns.RelativeColumn();
                columns.RelativeColumn();
            });

            foreach (var item in model.Table)
            {
                // Any row type other than the two handled here throws NotImplementedException out
                // of ComposeTable.
                switch (item)
                {
                    case DrawingCustomColoringValueModel customColoring:
                        ComposeCustomColoring(table, customColoring);
                        break;
                    case WorkActivityModel activity:
                        ComposeWorkActivity(table, activity);
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
        });
    }

    protected virtual void ComposeWorkActivity(TableDescriptor table, WorkActivityModel tableRow)
    {
        // First cell: the status swatch, an empty cell filled with the row's ARGB status color.
        table.Cell().Background(PdfGeneratorHelpers.ArgbColorToHex(tableRow.StatusArgbColor));

        table.Cell()
            .Element(CellStyle) // Element required for correct padding and vertical alignment
            .PaddingLeft(tableRow.Indented ? NameIndentedPaddingLeft : NamePaddingLeft)
            .Text(tableRow.Name)
            .FontSize(10);

        table.Cell().Element(CellStyle).Column(column =>
        {
            column.Item()
                .Row(row =>
                {
                    // The empty relative item takes up the free width, so the bar and the
                    // percentage sit at the right edge of the cell.
                    row.RelativeItem();

                    row.ConstantItem(ProgressBarWidth)
                        .Height(ProgressBarHeight)
                        .PaddingHorizontal(ProgressBarPaddingHorizontal)
                        .Dynamic(new ProgressBar(tableRow.CompletedItemsCount, tableRow.TotalItemsCount));

                    row.ConstantItem(CompletedItemsPercentageWidth)
                        .AlignMiddle()
                        .Text(tableRow.CompletedItemsPercentage);
                });

            // The units line is always declared, but ShowIf hides it when ShouldShowUnits is
            // false, which leaves a single bar for rows without distinct units.
            column.Item()
                .ShowIf(ShouldShowUnits(tableRow))
                .PaddingTop(UnitsPaddingTop)
                .Row(row =>
                {
                    row.RelativeItem()
                        .AlignRight()
                        .Text(tableRow.UnitsName)
                        .FontSize(10);

                    // Unit counts are cast to int, so fractions are truncated toward zero before
                    // the bar computes its fill; for example, 2.7 of 10 becomes 2 of 10.
                    row.ConstantItem(ProgressBarWidth)
                        .Height(ProgressBarHeight)
                        .PaddingHorizontal(ProgressBarPaddingHorizontal)
                        .Dynamic(new ProgressBar((int)tableRow.CompletedUnitsCount, (int)tableRow.TotalUnitsCount));

                    row.ConstantItem(CompletedItemsPercentageWidth)
                        .AlignMiddle()
                        .Text(tableRow.CompletedUnitsPercentage);
                });
        });
    }

    /// <summary>
    /// Custom coloring rows keep the same three-cell shape as work activities but show only the
    /// item-count bar, with no units line.
    /// </summary>
    private void ComposeCustomColoring(TableDescriptor table, DrawingCustomColoringValueModel tableRow)
    {
        table.Cell().Background(PdfGeneratorHelpers.ArgbColorToHex(tableRow.StatusArgbColor));

        table.Cell()
            .Element(CellStyle) // Element required for correct padding and vertical alignment
            .PaddingLeft(tableRow.Indented ? NameIndentedPaddingLeft : NamePaddingLeft)
            .Text(tableRow.Name)
            .FontSize(10);

        table.Cell().Element(CellStyle).Row(row =>
        {
            row.RelativeItem();

            row.ConstantItem(ProgressBarWidth)
                .Height(ProgressBarHeight)
                .PaddingHorizontal(ProgressBarPaddingHorizontal)
                .Dynamic(new ProgressBar(tableRow.CompletedItemsCount, tableRow.TotalItemsCount));


            row.ConstantItem(CompletedItemsPercentageWidth)
                .AlignMiddle()
                .Text(tableRow.CompletedItemsPercentage);
        });
    }


    /// <summary>
    /// Units show only when a units name is present and total units differ from total items by at
    /// least 0.00001. For example, 10 items and 10 units hide the line, while 10 items and 12.5
    /// units show it. A null row returns false at the name check.
    /// </summary>
    protected static bool ShouldShowUnits(WorkActivityModel? row)
        => !string.IsNullOrWhiteSpace(row?.UnitsName)
            && Math.Abs(row.TotalItemsCount - row.TotalUnitsCount) >= 0.00001;


    private static IContainer CellStyle(IContainer container)
        => container
            .BorderBottom(width: 1)
            .BorderColor("#eeeeee")
            .Padding(paddingValue: 5)
            .AlignMiddle();

    private static IContainer IndentCellStyle(IContainer container)
        => container
            .BorderBottom(width: 1)
            .BorderColor("#eeeeee")
            .PaddingLeft(paddingValue: 10).PaddingRight(paddingValue: 5).PaddingVertical(paddingValue: 5)
            .AlignMiddle();
}
