/*
 * Direction of an off-sheet reference, upstream or downstream, with fixed numbers.
 */
namespace LordaLin.Imms.Models
{
    public enum OffSheetReferenceDirection
    {
        Upstream = 0,
        Downstream = 1
    }
}
