/*
 * Distinguishes a default search from a barcode search.
 */
namespace LordaLin.Imms.Utilities
{
    public enum SearchType
    {
        Default,
        Barcode
    }
}
