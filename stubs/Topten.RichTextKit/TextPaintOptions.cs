// A stand-in for RichTextKit's TextPaintOptions: how glyph edges are smoothed when a text block is painted.
using SkiaSharp;

namespace Topten.RichTextKit;

public class TextPaintOptions
{
    public SKFontEdging Edging { get; set; } = SKFontEdging.Antialias;
}
