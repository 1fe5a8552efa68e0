/*
 * Adds no members; all behaviour comes from BaseUpdateListModel.
 */
namespace LordaLin.Imms.Models;

public sealed class CaseUpdateListModel : BaseUpdateListModel
{
}
