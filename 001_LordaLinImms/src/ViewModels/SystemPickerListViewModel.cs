using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// View-model for navigable picker list of <see cref="DeviceInfo"/> objects that are system equipment.
/// </summary>
/// <remarks>
/// Initializes a new <see cref="SystemPickerListViewModel"/>.
/// </remarks>
/// <param name="navigator">Used to navigate between screens.</param>
/// <param name="analyticsManager">Used for reporting analytics (where).</param>
public sealed class SystemPickerListViewModel(IDataActionExecutor dataActionExecutor,
                                              IViewModelNavigator navigator,
                                              IAnalyticsManager analyticsManager,
                                              IHasUserSession hasUserSession)
    : DevicePickerListViewModel(dataActionExecutor, navigator, analyticsManager, hasUserSession)
{
    /// <summary>
    /// The set holds only the system class, so the list offers nothing but system equipment. A new
    /// set is built on each read, so changing the returned set affects only that caller. To allow
    /// more equipment kinds here, add their classes to this set.
    /// </summary>
    protected override HashSet<DeviceClass> DeviceClasses => [DeviceClass.System];
}
