/*
 * Adds no members and inherits all its behavior from WTEdit unchanged.
 */
namespace LordaLin.Imms.Client
{
    public class WTCreate : WTEdit
    {
    }
}
