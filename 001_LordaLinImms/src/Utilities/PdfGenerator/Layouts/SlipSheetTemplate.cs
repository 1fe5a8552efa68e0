/*
 * Renders the slip sheet model as a single-column table with one row per entry, showing each
 * entry's ResolveName in medium 12-point text above a light bottom border.
 */
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities.PdfGenerator.Components;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;


namespace LordaLin.Imms.Utilities.PdfGenerator.Layouts;

public sealed class SlipSheetTemplate(ExportSlipSheetTable model) : BaseTableTemplate(model)
{
    private readonly ExportSlipSheetTable model = model ?? throw new ArgumentNullException(nameof(model));


    protected override void ComposeTable(IContainer container)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                columns.RelativeColumn();
            });

            foreach (var slipSheetRow in model.Table)
            {
                // A null entry throws InvalidOperationException, with the variable name as its
                // message, and stops the table instead of leaving a blank row.
                var row = slipSheetRow ?? throw new InvalidOperationException(nameof(slipSheetRow));

                table.Cell()
                    .Element(CellStyle)
                    .Text(row.ResolveName);
            }
        });
    }

    private static IContainer CellStyle(IContainer container)
        => container
            .DefaultTextStyle(text => text.Medium().FontSize(12))
            .BorderBottom(width: 1)
            .BorderColor("#bdbdbd")
            .Padding(paddingValue: 5);
}
