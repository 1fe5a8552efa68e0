/*
 * Builds a fixed list of twenty drawing colors when the type is initialized; Format makes each one
 * partly transparent and packs it into an int.
 */
namespace LordaLin.Imms.Utilities;

public static class DrawingColorPaletteUtils
{
    private static int Format(Color color)
    {
        var format = color.WithAlpha(.8f);
        // With alpha included the hex string has eight digits, so Convert.ToInt32 reads it as
        // two's complement: colors whose first digit is 8 or above, such as red, come out
        // negative.
        var hex    = format.ToRgbaHex(true).TrimStart('#');

        return Convert.ToInt32(hex, 16);
    }

    public static readonly IList<int> PaletteColors =
        new List<int>
        {
            Format(Colors.Red),
            Format(Colors.Fuchsia),
            Format(Colors.Yellow),
            Format(Colors.Lime),
            Format(Colors.Aqua),
            Format(Colors.Orange),
            Format(Colors.Blue),
            Format(Colors.Green),
            Format(Colors.Black),
            Format(Colors.Firebrick),
            Format(Colors.DarkViolet),
            Format(Colors.Gold),
            Format(Colors.Olive),
            Format(Colors.Gray),
            Format(Colors.Tomato),
            Format(Colors.DarkKhaki),
            Format(Colors.MediumSeaGreen),
            Format(Colors.Chartreuse),
            Format(Colors.DarkBlue),
            Format(Colors.Salmon)
        };
}
