/*
 * Case-specific state-update details screen, whose navigation step opens the case's state-update
 * details list. The list receives this view model's update id, the view model itself and its back
 * stack, and the list view model it returns is stored back on this instance.
 */
using System.Threading;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

public sealed class CaseStateUpdateDetailsViewModel(
    IDataActionExecutor dataActionExecutor,
    IViewModelNavigator navigator)
    : BaseStateUpdateDetailsViewModel(dataActionExecutor, navigator)
{
    protected override async Task Navigate(CancellationToken ct = default)
    {
        var parameter = new BaseStateUpdateDetailsListViewModel.Parameter
        {
            EntityUpdateId = EntityUpdateId,
            BaseStateUpdateDetailsViewModel = this,
            BackStack = ToBackStack()
        };
        // The first two option arguments are passed as null, and the Allow policy is used for
        // duplicate view models.
        BaseStateUpdateDetailsListViewModel =
            await Navigator.Navigate<CaseStateUpdateDetailsListViewModel, BaseStateUpdateDetailsListViewModel.Parameter>(parameter,
                ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow), ct);
    }
}
