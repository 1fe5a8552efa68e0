/*
 * What to do after scanner setup: nothing, start scanning, or show failure.
 */
namespace LordaLin.Imms.Utilities
{
    public enum BarcodeScannerPostSetupAction
    {
        None,
        StartScanning,
        ShowFailureUi
    }
}
