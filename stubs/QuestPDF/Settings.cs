// A stand-in for QuestPDF's Settings: process-wide switches that the exports set before generating.
namespace QuestPDF;

public static class Settings
{
    /// <summary>Layout passes after which a document that still does not fit is given up; kept for the callers, the stand-in lays out in one pass.</summary>
    public static int DocumentLayoutExceptionThreshold { get; set; } = 250;

    /// <summary>Whether text whose glyphs the font lacks should fail the layout; kept for the callers, the stand-in draws such text with the font's fallback glyph.</summary>
    public static bool CheckIfAllTextGlyphsAreAvailable { get; set; } = true;
}
