/*
 * Renders an item table as a QuestPDF table with a name column, optional units and completed
 * columns, and a status column. ComposeTable defines the columns, then a header row, then one row
 * per entry. Each of these steps checks the same two flags, so the number of cells per row matches
 * the number of columns. ItemNameWidth sets the name column's relative weight and is the member a
 * subclass overrides.
 */
using System;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities.PdfGenerator.Components;
using LordaLin.Imms.Utilities.PdfGenerator.Extensions;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace LordaLin.Imms.Utilities.PdfGenerator.Layouts;

public class ItemsTemplate(ExportItemTable model) : BaseTableTemplate(model)
{
    #region Settings

    /// <summary>
    /// Used as the width of the fixed cell that holds a status circle.
    /// </summary>
    private const int StatusCircleHeight = 10;
    private const int StatusCircleLeftPadding = 3;

    /// <summary>
    /// Typed reference to the table, used for its column flags and rows; a null table throws at
    /// construction.
    /// </summary>
    private readonly ExportItemTable model = model ?? throw new ArgumentNullException(nameof(model));

    #endregion

    #region Overridden

    /// <summary>
    /// Relative weight of the name column against the others, which have weight 1. With both
    /// optional columns shown, weights 2:1:1:1 give the name 2/5 of the width; with neither shown,
    /// 2:1 gives it 2/3.
    /// </summary>
    protected virtual int ItemNameWidth => 2;

    protected override void ComposeTable(
        IContainer container) => container
        .Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                // QuestPDF fills cells left to right and wraps after the column count. The header
                // and body must therefore add cells in this order and under the same conditions,
                // or values drift into the wrong columns.
                columns.RelativeColumn(ItemNameWidth);

                if (this.model.ShowUnitsColumn)
                    columns.RelativeColumn();

                if (this.model.ShowCompletedColumn)
                    columns.RelativeColumn();

                columns.RelativeColumn();
            });

            // The header row repeats at the top of each page the table spans.
            table.Header(header =>
            {
                header.Cell().Element(container =>
                    container.DefaultTextStyle(text => text.Medium())
                        .Background("#f5f5f5")
                        .BorderBottom(1f)
                        .BorderColor("#bdbdbd")
                        .PaddingHorizontal(5f)).Text(AppResources.Item);

                if (this.model.ShowUnitsColumn)
                    header.Cell().Element(container =>
                        container.DefaultTextStyle(text => text.Medium())
                            .Background("#f5f5f5")
                            .BorderBottom(1f)
                            .BorderColor("#bdbdbd")
                            .PaddingHorizontal(5f)).Text(AppResources.Units);

                if (this.model.ShowCompletedColumn)
                    header.Cell().Element(container =>
                        container.DefaultTextStyle(text => text.Medium())
                            .Background("#f5f5f5")
                            .BorderBottom(1f)
                            .BorderColor("#bdbdbd")
                            .PaddingHorizontal(5f)).Text(AppResources.Completed);

                header.Cell().Element(container =>
                    container.DefaultTextStyle(text => text.Medium())
                        .Background("#f5f5f5")
                        .BorderBottom(1f)
                        .BorderColor("#bdbdbd")
                        .PaddingHorizontal(5f)).Text(AppResources.ItemStatus);
            });

            // An empty table still renders the header row, with no body rows.
            foreach (var tableRow in this.model.Table)
            {
                table.Cell().Element(container => container
                    .BorderBottom(1f)
                    .BorderColor("#eeeeee")
                    .AlignMiddle()
                    .PaddingHorizontal(5f))
                     .Row(row =>
                     {
                         // A red dot before the name marks an item with open cases; without it,
                         // the name starts at the cell's left edge plus padding.
                         if (tableRow.HasOpenCases)
                             row.ConstantItem(StatusCircleHeight)
                                 .Component(new StatusCircle(PdfGeneratorHelpers.RedColor));

                         // The left padding applies whether or not a dot is shown.
                         row.RelativeItem()
                             .AlignMiddle()
                             .PaddingLeft(StatusCircleLeftPadding)
                             .Text(tableRow.ResolveName);
                     });

                if (this.model.ShowUnitsColumn)
                    table.Cell().Element(container => container
                        .BorderBottom(1f)
                        .BorderColor("#eeeeee")
                        .AlignMiddle()
                        .PaddingHorizontal(5f))
                         .Text(tableRow.Units);

                if (this.model.ShowCompletedColumn)
                    table.Cell().Element(container => container
                        .BorderBottom(1f)
                        .BorderColor("#eeeeee")
                        .AlignMiddle()
                        .PaddingHorizontal(5f))
                         .Text(tableRow.CompletedDate);

                table.Cell().Element(container => container
                    .BorderBottom(1f)
                    .BorderColor("#eeeeee")
                    .AlignMiddle()
                    .PaddingHorizontal(5f))
                     .Row(row =>
                     {
                         // The status cell always shows a dot, coloured by converting the row's
                         // status colour to ARGB.
                         row.ConstantItem(StatusCircleHeight)
                             .Component(new StatusCircle(tableRow.StatusColor.ToArgbColor()));

                         row.RelativeItem()
                             .AlignMiddle()
                             .PaddingLeft(StatusCircleLeftPadding)
                             .Text(tableRow.Details);
                     });
            }
        });

    #endregion
}
