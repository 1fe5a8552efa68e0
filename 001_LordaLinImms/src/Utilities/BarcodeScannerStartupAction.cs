/*
 * How scanner startup proceeds: set up directly, request access first, or show unavailable.
 */
namespace LordaLin.Imms.Utilities
{
    public enum BarcodeScannerStartupAction
    {
        SetupAndStart,
        RequestAccessThenSetupAndStart,
        ShowUnavailable
    }
}
