// A stand-in for RichTextKit's TextAlignment: how the lines of a text block sit across its width (Auto follows the text direction, left here).
namespace Topten.RichTextKit;

public enum TextAlignment
{
    Auto,
    Left,
    Center,
    Right
}
