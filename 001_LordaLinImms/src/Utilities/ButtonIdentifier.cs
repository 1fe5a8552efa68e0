/*
 * Identifies the buttons whose state IButtonStateManager sets: work activity and case filter.
 */
namespace LordaLin.Imms.Utilities
{
    public enum ButtonIdentifier
    {
        WorkActivity,
        CaseFilter
    }
}
