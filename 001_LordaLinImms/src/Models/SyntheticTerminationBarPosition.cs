/*
 * Position of a synthetic termination bar: top or bottom.
 */
namespace LordaLin.Imms.Models
{
    public enum SyntheticTerminationBarPosition
    {
        Top,
        Bottom,
    }
}
