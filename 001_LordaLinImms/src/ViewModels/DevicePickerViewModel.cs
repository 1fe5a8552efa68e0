/*
 * Device picker whose navigation step opens the device picker list view model.
 */
namespace LordaLin.Imms.ViewModels;

public class DevicePickerViewModel(IViewModelNavigator navigator) : ItemHierarchicalPickerViewModel(navigator)
{
    protected override async Task NavigateAsync(CancellationToken ct = default)
    {
        await DoNavigateAsync<DevicePickerListViewModel>(ct);
    }
}
