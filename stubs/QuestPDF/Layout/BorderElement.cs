// Part of the QuestPDF stand-in: lines along the sides of its child's box.
using SkiaSharp;

namespace QuestPDF.Fluent;

internal sealed class BorderElement : Container
{
    public float Left, Top, Right, Bottom;
    public string Color = "#000000";

    public override void Draw(SKCanvas canvas, SKRect area, LayoutContext context)
    {
        Child?.Draw(canvas, area, context);
        using var paint = new SKPaint { Color = SKColor.Parse(Color), Style = SKPaintStyle.Fill };
        if (Top > 0) canvas.DrawRect(area.Left - Left / 2, area.Top - Top / 2, area.Width + (Left + Right) / 2, Top, paint);
        if (Bottom > 0) canvas.DrawRect(area.Left - Left / 2, area.Bottom - Bottom / 2, area.Width + (Left + Right) / 2, Bottom, paint);
        if (Left > 0) canvas.DrawRect(area.Left - Left / 2, area.Top - Top / 2, Left, area.Height + (Top + Bottom) / 2, paint);
        if (Right > 0) canvas.DrawRect(area.Right - Right / 2, area.Top - Top / 2, Right, area.Height + (Top + Bottom) / 2, paint);
    }

    /// <summary>
    /// Middle pieces of a cut child lose their top and bottom lines here, while QuestPDF draws all
    /// four sides on each page.
    /// </summary>
    protected override Element CopyWith(Element child, bool first, bool last) =>
        new BorderElement { Left = Left, Top = first ? Top : 0, Right = Right, Bottom = last ? Bottom : 0, Color = Color, Child = child };
}
