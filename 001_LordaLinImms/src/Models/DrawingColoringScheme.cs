/*
 * Selects how a drawing is colored: AllWork, ByStatus or Custom.
 */
namespace LordaLin.Imms.Models
{
    public enum DrawingColoringScheme
    {
        AllWork,
        ByStatus,
        Custom,
    }
}
