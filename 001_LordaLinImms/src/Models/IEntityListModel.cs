/*
 * Gives list rows a long Id that shared list code can read.
 */
namespace LordaLin.Imms.Models
{
    public interface IEntityListModel
    {
        long Id { get; }
    }
}
