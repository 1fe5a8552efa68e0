/*
 * What the camera scanner reads: barcodes or text.
 */
namespace LordaLin.Imms.Utilities
{
    public enum CameraScannerMode
    {
        Barcode,
        Text,
    }
}
