/*
 * Glyph control whose font defaults to the static SegoeGlyphFont value, read at construction, so
 * changing that value affects only later instances.
 */
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.Controls;

public class SegoeGlyph : RadGlyph
{
    public static string SegoeGlyphFont = "Segoe MDL2 Assets";

    public SegoeGlyph()
    {
        Font = SegoeGlyphFont;
    }
}
