// Part of the QuestPDF stand-in: runs of styled text (and page numbers) wrapped into lines at word breaks and drawn with SkiaSharp fonts.
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent;

internal sealed class TextElement : Element
{
    public sealed class Run
    {
        public string Text = string.Empty;
        public Func<LayoutContext, string>? Computed;
        public TextStyle Style = new();
    }

    public List<Run> Runs { get; } = new();

    /// <summary>
    /// Only weight and size come from the style: the family is the system default and the slant is
    /// upright, while QuestPDF also applies the style's font family and italics.
    /// </summary>
    private static SKFont Font(TextStyle style) =>
        new(SKTypeface.FromFamilyName(null, new SKFontStyle(style.Weight ?? 400, 5, SKFontStyleSlant.Upright)), style.Size ?? 12);

    private List<List<(string Text, TextStyle Style, float Width)>> Lines(float width, LayoutContext context)
    {
        var lines = new List<List<(string, TextStyle, float)>> { new() };
        var lineWidth = 0f;
        foreach (var run in Runs)
        {
            var style = run.Style.Over(context.TextStyle);
            using var font = Font(style);
            var text = run.Computed?.Invoke(context) ?? run.Text;
            foreach (var word in System.Text.RegularExpressions.Regex.Split(text, @"(?<=\s)"))
            {
                if (word.Length == 0)
                    continue;
                var wordWidth = font.MeasureText(word);
                if (lineWidth > 0 && lineWidth + font.MeasureText(word.TrimEnd()) > width)
                {
                    lines.Add(new());
                    lineWidth = 0;
                }

                lines[^1].Add((word, style, wordWidth));
                lineWidth += wordWidth;
            }
        }

        return lines;
    }

    private static float LineHeight(IEnumerable<(string Text, TextStyle Style, float Width)> line, LayoutContext context)
    {
        var styles = line.Select(it => it.Style).DefaultIfEmpty(context.TextStyle);
        return styles.Max(style =>
        {
            using var font = Font(style);
            return font.Spacing * (style.Height ?? 1);
        });
    }

    public override float Measure(float width, LayoutContext context) =>
        Runs.Count == 0 ? 0 : Lines(width, context).Sum(line => LineHeight(line, context));

    public override float NaturalWidth(LayoutContext context) =>
        Lines(float.MaxValue, context).Select(line => line.Sum(it => it.Width)).DefaultIfEmpty(0).Max();

    public override void Draw(SKCanvas canvas, SKRect area, LayoutContext context)
    {
        var y = area.Top;
        foreach (var line in Lines(area.Width, context))
        {
            var lineHeight = LineHeight(line, context);
            var x = area.Left;
            foreach (var (text, style, wordWidth) in line)
            {
                using var font = Font(style);
                if (style.Background is { } background)
                {
                    using var fill = new SKPaint { Color = SKColor.Parse(background) };
                    canvas.DrawRect(x, y, wordWidth, lineHeight, fill);
                }

                using var paint = new SKPaint { Color = SKColor.Parse(style.Color ?? "#000000"), IsAntialias = true };
                // The line's extra height (line-height above 1) is shared above and below the glyphs.
                var baseline = y + (lineHeight - font.Spacing) / 2 - font.Metrics.Ascent;
                canvas.DrawText(text, x, baseline, font, paint);
                x += wordWidth;
            }

            y += lineHeight;
        }
    }
}
