/*
 * Base for titled, bordered PDF tables: Compose wraps the table in a decoration whose header is an
 * optional title row with a status circle, and each subclass draws only the table body through
 * ComposeTable.
 */
using LordaLin.Imms.Utilities.PdfGenerator.Components;
using QuestPDF.Elements;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace LordaLin.Imms.Utilities.PdfGenerator.Layouts;

public abstract class BaseTableTemplate : IComponent
{
    private const int StatusCircleHeight = 10;

    private readonly ExportTable model;

    protected BaseTableTemplate(ExportTable model)
    {
        this.model = model ?? throw new ArgumentNullException(nameof(model));
    }

    public void Compose(IContainer container)
    {
        // EnsureSpace(150) moves the whole block to the next page when less than 150 points
        // remain, so a title is not left alone at a page bottom.
        container
            .EnsureSpace(150)
            .Decoration(decoration =>
            {
                decoration.Before()
                    .PaddingBottom(5)
                    .ShowIf(!string.IsNullOrEmpty(model.Title))
                    .Row(row =>
                    {
                        // The circle appears only when a color is set, while the whole title row
                        // is hidden when the title is null or empty.
                        if (model.TitleCircleColor.HasValue)
                        {
                            row.ConstantItem(StatusCircleHeight)
                                .AlignMiddle()
                                .Component(new StatusCircle(model.TitleCircleColor.Value));
                        }

                        row.RelativeItem(1)
                            .AlignMiddle()
                            .PaddingLeft(3)
                            .Text(model.Title)
                            .Style(Typography.Headline);
                    });

                decoration.Content()
                    .Border(0.75f)
                    .BorderColor("#9e9e9e")
                    .Column(column =>
                    {
                        column.Spacing(5);
                        column.Item().Element(ComposeTable);
                    });
            });
    }

    protected abstract void ComposeTable(IContainer container);
}
