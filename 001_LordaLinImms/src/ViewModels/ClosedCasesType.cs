/*
 * Lists kinds of closed case lists: each even value is a base kind and the next odd value is its
 * Related variant.
 */
namespace LordaLin.Imms.ViewModels;

public enum ClosedCasesType
{
    Issues = 0,
    RelatedIssues = 1,
    Cases = 2,
    RelatedCases = 3,
    LotoCases = 4,
    RelatedLotoCases = 5,
    NonLotoCases = 6,
    RelatedNonLotoCases = 7
}
