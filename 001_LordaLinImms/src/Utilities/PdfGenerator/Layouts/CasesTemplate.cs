/*
 * Renders case rows as a six-column PDF table beneath the base template's title. HeaderItems fixes
 * both the column count and the header labels. Each row then adds one cell per column in the same
 * order: device, case number, symptom, summary, assignee and last-modified date. Cell text comes
 * straight from the ExportCase display properties, so fields hidden by field behavior print as
 * empty cells.
 */
using LordaLin.Imms.Utilities.PdfGenerator.Components;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace LordaLin.Imms.Utilities.PdfGenerator.Layouts;

public class CasesTemplate : BaseTableTemplate
{
    /// <summary>
    /// Width in points of the fixed row slot that holds the status circle.
    /// </summary>
    private const int StatusCircleHeight = 10;
    private const int StatusCircleLeftPadding = 5;

    private readonly ExportCaseTable model;

    public CasesTemplate(ExportCaseTable model) : base(model)
    {
        this.model = model ?? throw new ArgumentNullException(nameof(model));
    }

    protected override void ComposeTable(IContainer container)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                // Creates one equal-width relative column per header label, so adding a label here
                // also requires a matching cell in every row.
                HeaderItems().ForAll(_ => columns.RelativeColumn());
            });

            table.Header(header =>
            {
                // Header cells use a medium weight on a light gray band, with a darker bottom rule
                // separating them from the rows.
                foreach (var item in HeaderItems())
                {
                    header.Cell().Element(container =>
                    {
                        return container
                            .DefaultTextStyle(text => text.Medium())
                            .Background("#f5f5f5")
                            .BorderBottom(1)
                            .BorderColor("#bdbdbd")
                            .PaddingHorizontal(5);
                    }).Text(item);
                }
            });

            // QuestPDF places cells left to right and wraps after the last column. The six Cell
            // calls below must therefore stay in header order, or values shift under the wrong
            // headings.
            foreach (var tableRow in model.Table)
            {
                table.Cell().Element(container =>
                {
                    return container
                        .BorderBottom(1)
                        .BorderColor("#eeeeee")
                        .AlignMiddle()
                        .Padding(5);
                })
                .Row(row =>
                {
                    // When enabled, every row gets the same red circle regardless of the case's
                    // own state.
                    if (model.DisplayItemStatusCircle)
                    {
                        row.ConstantItem(StatusCircleHeight)
                            .AlignMiddle()
                            .Component(new StatusCircle(PdfGeneratorHelpers.RedColor));
                    }

                    // The left padding applies even without a circle, so device text is indented
                    // the same way in both modes.
                    row.RelativeItem(1)
                        .AlignMiddle()
                        .PaddingLeft(StatusCircleLeftPadding)
                        .Text(tableRow.Device);
                });

                table.Cell().Element(container =>
                {
                    return container
                        .BorderBottom(1)
                        .BorderColor("#eeeeee")
                        .AlignMiddle()
                        .Padding(5);
                })
                .Text(tableRow.Number);

                table.Cell().Element(container =>
                {
                    return container
                        .BorderBottom(1)
                        .BorderColor("#eeeeee")
                        .AlignMiddle()
                        .Padding(5);
                })
                .Text(tableRow.Symptom);

                table.Cell().Element(container =>
                {
                    return container
                        .BorderBottom(1)
                        .BorderColor("#eeeeee")
                        .AlignMiddle()
                        .Padding(5);
                })
                .Text(tableRow.Summary);

                table.Cell().Element(container =>
                {
                    return container
                        .BorderBottom(1)
                        .BorderColor("#eeeeee")
                        .AlignMiddle()
                        .Padding(5);
                })
                .Text(tableRow.AssignedTo);

                table.Cell().Element(container =>
                {
                    return container
                        .BorderBottom(1)
                        .BorderColor("#eeeeee")
                        .AlignMiddle()
                        .Padding(5);
                })
                .Text(tableRow.Modified);
            }
        });
    }

    /// <summary>
    /// Returns a new array on each call; both the column definition and the header loop read it, so
    /// they stay in step.
    /// </summary>
    private static IEnumerable<string> HeaderItems()
    {
        return new string[]
        {
            AppResources.Item,
            AppResources.CaseNumber,
            AppResources.IssueType,
            AppResources.Description,
            AppResources.AssignedTo,
            AppResources.LastUpdated
        };
    }
}
