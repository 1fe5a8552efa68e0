using LordaLin.Imms.Models;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// View-model for choosing a (hierarchical) <see cref="DeviceInfo"/> object that is a "system" device.
/// </summary>
/// <param name="navigator">Used to navigate to new screens.</param>
public sealed class SystemPickerViewModel(IViewModelNavigator navigator)
    : ItemHierarchicalPickerViewModel(navigator)
{
    /// <summary>
    /// Navigation always opens the system list screen, whatever the hierarchy position; the token
    /// is passed on to cancel that navigation.
    /// </summary>
    protected override async Task NavigateAsync(CancellationToken ct = default) => await DoNavigateAsync<SystemPickerListViewModel>(ct);
}
