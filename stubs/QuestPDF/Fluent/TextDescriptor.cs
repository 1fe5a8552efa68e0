// A stand-in for QuestPDF's TextDescriptor: builds a text of several runs, page numbers among them.
namespace QuestPDF.Fluent;

public class TextDescriptor
{
    private readonly TextElement text;

    internal TextDescriptor(TextElement text)
    {
        this.text = text;
    }

    private TextSpanDescriptor Add(TextElement.Run run)
    {
        text.Runs.Add(run);
        return new TextSpanDescriptor(run);
    }

    public TextSpanDescriptor Span(string? value) => Add(new TextElement.Run { Text = value ?? string.Empty });

    public TextSpanDescriptor CurrentPageNumber() => Add(new TextElement.Run { Computed = context => context.PageNumber.ToString() });

    public TextSpanDescriptor TotalPages() => Add(new TextElement.Run { Computed = context => context.TotalPages.ToString() });
}
