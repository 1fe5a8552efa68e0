// A stand-in for RichTextKit's TextBlock: lays runs of styled text out in lines, wrapped at MaxWidth and cut at MaxHeight, and paints them with SkiaSharp.
using SkiaSharp;

namespace Topten.RichTextKit;

public class TextBlock
{
    private readonly List<(string Text, Style Style)> runs = new();
    private readonly List<List<(string Text, Style Style, float Width)>> lines = new();
    private readonly List<float> lineHeights = new();
    private readonly List<float> lineAscents = new();
    private float measuredWidth;
    private float measuredHeight;
    private float? maxWidth;
    private float? maxHeight;

    public TextAlignment Alignment { get; set; }

    public float? MaxWidth { get => maxWidth; set { maxWidth = value; } }

    public float? MaxHeight { get => maxHeight; set { maxHeight = value; } }

    public float MeasuredWidth { get { Layout(); return measuredWidth; } }

    public float MeasuredHeight { get { Layout(); return measuredHeight; } }

    public void AddText(string text, Style style)
    {
        runs.Add((text ?? string.Empty, style));
    }

    public void Clear()
    {
        runs.Clear();
    }

    public void Paint(SKCanvas canvas, SKPoint position, TextPaintOptions? options = null)
    {
        Layout();
        var y = position.Y;
        for (var i = 0; i < lines.Count; i++)
        {
            var lineWidth = lines[i].Sum(it => it.Width);
            var x = position.X + Alignment switch
            {
                TextAlignment.Center => (measuredWidth - lineWidth) / 2,
                TextAlignment.Right => measuredWidth - lineWidth,
                _ => 0
            };
            foreach (var (text, style, width) in lines[i])
            {
                using var font = CreateFont(style, options);
                using var paint = new SKPaint { Color = style.TextColor, IsAntialias = true };
                canvas.DrawText(text, x, y + lineAscents[i], font, paint);
                x += width;
            }

            y += lineHeights[i];
        }
    }

    private static SKFont CreateFont(Style style, TextPaintOptions? options = null) =>
        new(SKTypeface.Default, style.FontSize) { Edging = options?.Edging ?? SKFontEdging.Antialias, Subpixel = true };

    private void Layout()
    {
        // Remeasured on each read, since a run's style may have changed size since the last one.
        lines.Clear();
        lineHeights.Clear();
        lineAscents.Clear();
        var current = new List<(string, Style, float)>();
        float currentWidth = 0, currentAscent = 0, currentHeight = 0;

        void EndLine()
        {
            lines.Add(current);
            lineHeights.Add(currentHeight);
            lineAscents.Add(currentAscent);
            current = new List<(string, Style, float)>();
            currentWidth = currentAscent = currentHeight = 0;
        }

        foreach (var (text, style) in runs)
        {
            using var font = CreateFont(style);
            var metrics = font.Metrics;
            var words = text.Split(' ');
            for (var w = 0; w < words.Length; w++)
            {
                var word = w < words.Length - 1 ? words[w] + " " : words[w];
                var width = font.MeasureText(word);
                if (maxWidth is { } limit && currentWidth > 0 && currentWidth + width > limit)
                {
                    EndLine();
                }

                current.Add((word, style, width));
                currentWidth += width;
                currentAscent = Math.Max(currentAscent, -metrics.Ascent);
                currentHeight = Math.Max(currentHeight, metrics.Descent - metrics.Ascent + metrics.Leading);
            }
        }

        if (current.Count > 0)
        {
            EndLine();
        }

        // Lines past MaxHeight are dropped.
        var height = 0f;
        var kept = 0;
        while (kept < lines.Count && (maxHeight is not { } hLimit || kept == 0 || height + lineHeights[kept] <= hLimit))
        {
            height += lineHeights[kept++];
        }

        lines.RemoveRange(kept, lines.Count - kept);
        lineHeights.RemoveRange(kept, lineHeights.Count - kept);
        lineAscents.RemoveRange(kept, lineAscents.Count - kept);
        measuredHeight = height;
        measuredWidth = lines.Count == 0 ? 0 : lines.Max(l => l.Sum(it => it.Width));
    }
}
