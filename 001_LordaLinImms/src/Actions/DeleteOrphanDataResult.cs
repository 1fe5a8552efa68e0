/*
 * Carries the total deleted row count and whether it exceeds zero.
 */
namespace LordaLin.Imms.Actions;

public sealed record DeleteOrphanDataResult(int DeletedRowCount)
{
    #region Properties

    public bool DeletedAnyRows => DeletedRowCount > 0;

    #endregion
}
