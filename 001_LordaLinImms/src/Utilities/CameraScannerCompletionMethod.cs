/*
 * How a camera scan completes: automatically on a single code, after dwelling, or on tap.
 */
namespace LordaLin.Imms.Utilities
{
    public enum CameraScannerCompletionMethod
    {
        SingleCodeAutomatic,
        Dwell,
        Tap,
    }
}
