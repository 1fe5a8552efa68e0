// A stand-in for QuestPDF's TextSpanDescriptor: styles one run of text.
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public class TextSpanDescriptor
{
    private readonly TextElement.Run run;

    internal TextSpanDescriptor(TextElement.Run run)
    {
        this.run = run;
    }

    public TextSpanDescriptor Style(TextStyle style)
    {
        // Values already on the run win, so FontSize(10).FontSize(12) stays 10; QuestPDF gives 12.
        run.Style = run.Style.Over(style);
        return this;
    }

    public TextSpanDescriptor FontSize(float value) => Style(new TextStyle().FontSize(value));

    public TextSpanDescriptor FontColor(string value) => Style(new TextStyle().FontColor(value));

    public TextSpanDescriptor BackgroundColor(string value) => Style(new TextStyle().BackgroundColor(value));
}
