/*
 * Keeps the task cases in a DynamicData source list, filled from the constructor and exposed
 * read-only as an observable list, beside a settable case-creation flag.
 */
using DynamicData;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

public sealed class FollowupCaseModel : BaseShouldReloadModel
{
    private readonly SourceList<TaskCaseListModel> cases = new();

    public FollowupCaseModel(IEnumerable<TaskCaseListModel> cases)
    {
        this.cases.Set(cases);
    }

    public IObservableList<TaskCaseListModel> Cases => cases;

    public bool CanCreateCase
    {
        get;
        set;
    }
}
