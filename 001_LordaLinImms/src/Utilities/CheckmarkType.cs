/*
 * Selection states shown by a checkmark, from not selected to selected.
 */
namespace LordaLin.Imms.Utilities
{
    public enum CheckmarkType
    {
        NotSelected,
        PartialSelected,
        OnlySelected,
        Selected
    }
}
