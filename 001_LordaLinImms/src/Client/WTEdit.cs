/*
 * An EntityEditAction specialized to WT_MDTO that adds no members of its own.
 */
namespace LordaLin.Imms.Client
{
    public class WTEdit : EntityEditAction<WT_MDTO>
    {
    }
}
