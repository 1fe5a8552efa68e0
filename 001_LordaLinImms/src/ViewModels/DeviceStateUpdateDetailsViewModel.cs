/*
 * Opens a device-specific details list view model from this base details view model and keeps the
 * returned instance on the inherited BaseStateUpdateDetailsListViewModel property.
 */
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

public sealed class DeviceStateUpdateDetailsViewModel : BaseStateUpdateDetailsViewModel
{
    public DeviceStateUpdateDetailsViewModel(
        IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator) : base(
        dataActionExecutor,
        navigator)
    {
    }

    protected override async Task Navigate(CancellationToken ct = default)
    {
        // The list view model receives the current update id, a reference back to this view model,
        // and the back stack built by ToBackStack.
        var parameter = new BaseStateUpdateDetailsListViewModel.Parameter
            { EntityUpdateId = this.EntityUpdateId, BaseStateUpdateDetailsViewModel = this, BackStack = ToBackStack() };

        // Presenter options are built with the Allow duplicate-view-model policy, and the
        // cancellation token is forwarded.
        this.BaseStateUpdateDetailsListViewModel =
            await this.Navigator.Navigate<DeviceStateUpdateDetailsListViewModel,
                BaseStateUpdateDetailsListViewModel.Parameter>(
                parameter,
                ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow),
                ct);
    }
}
