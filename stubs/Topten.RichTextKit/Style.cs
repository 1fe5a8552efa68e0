// A stand-in for RichTextKit's Style: the font size and colour of a run of text.
using SkiaSharp;

namespace Topten.RichTextKit;

public class Style
{
    public float FontSize { get; set; } = 16;
    public SKColor TextColor { get; set; } = SKColors.Black;
}
