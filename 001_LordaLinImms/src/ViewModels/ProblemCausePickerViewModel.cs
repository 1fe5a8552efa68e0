
/*
 * Opens the problem-cause hierarchical picker by navigating to its list view model through the
 * base class's navigation helper.
 */
namespace LordaLin.Imms.ViewModels;

public class ProblemCausePickerViewModel : ItemHierarchicalPickerViewModel
{
    public ProblemCausePickerViewModel(IViewModelNavigator navigator)
        : base(navigator)
    {
    }

    protected override Task NavigateAsync(CancellationToken ct = default)
    {
        return DoNavigateAsync<ProblemCausePickerListViewModel>(ct);
    }
}
