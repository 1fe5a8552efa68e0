// Stand-in for Telerik's FluentPalette: the theme colours (accent and light/dark preset); only stored, nothing is restyled by them here.
using System.Windows.Media;

namespace Telerik.Windows.Controls;

public class FluentPalette
{
    public enum ColorVariation
    {
        Light,
        Dark,
    }

    public static FluentPalette Palette { get; } = new();

    public static ColorVariation CurrentVariation { get; private set; } = ColorVariation.Light;

    public Color AccentColor { get; set; } = Color.FromRgb(0x00, 0x78, 0xD4);

    public Color AccentFocusedColor { get; set; } = Color.FromRgb(0x00, 0x78, 0xD4);

    public Color AccentMouseOverColor { get; set; } = Color.FromRgb(0x10, 0x6E, 0xBE);

    public Color AccentPressedColor { get; set; } = Color.FromRgb(0x00, 0x5A, 0x9E);

    public static void LoadPreset(ColorVariation variation) => CurrentVariation = variation;
}
