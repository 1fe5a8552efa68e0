/*
 * Kinds of scan target: a barcode, a text item or a text row.
 */
namespace LordaLin.Imms.Utilities
{
    public enum CameraScannerTargetKind
    {
        Barcode,
        TextItem,
        TextRow,
    }
}
