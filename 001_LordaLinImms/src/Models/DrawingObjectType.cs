/*
 * Kinds of object a drawing deals with: Device or Case.
 */
namespace LordaLin.Imms.Models
{
    public enum DrawingObjectType
    {
        Device,
        Case,
    }
}
