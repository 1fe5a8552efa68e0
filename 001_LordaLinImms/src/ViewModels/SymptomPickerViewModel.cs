/*
 * Specializes the hierarchical item picker for symptoms; its one override sends navigation to the
 * symptom list view model through the base DoNavigateAsync helper.
 */
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.ViewModels;

public sealed class SymptomPickerViewModel : ItemHierarchicalPickerViewModel
{
    public SymptomPickerViewModel(IViewModelNavigator navigator)
        : base(navigator)
    {
    }

    protected override Task NavigateAsync(CancellationToken ct = default)
        => DoNavigateAsync<SymptomPickerListViewModel>(ct);
}
