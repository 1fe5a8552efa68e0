namespace LordaLin.Imms.Wpf.Utilities;

/// <summary>
/// Colours held in an int.
/// </summary>
public static class ArgbExtensions
{
    /// <summary>
    /// An RGBA colour (red in the high byte, alpha in the low byte, as the server sends them) as ARGB.
    /// 0x0000FFFF (opaque blue) gives 0xFF0000FF.
    /// </summary>
    public static int ToArgbColor(this int rgba) =>
        (int)(((uint)rgba >> 8) | ((uint)rgba << 24));

    /// <summary>
    /// Whether an ARGB colour is not fully transparent.
    /// </summary>
    public static bool HasVisibleAlpha(this int argb) => ((uint)argb >> 24) != 0;
}
