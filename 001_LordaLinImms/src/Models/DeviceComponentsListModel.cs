using DynamicData;

namespace LordaLin.Imms.Models;

/// <summary>
/// Holds a page of components that grows as more are loaded.
/// </summary>
public sealed class DeviceComponentsListModel
{
    // Since we allow for loading more we must keep track of the total so we know
    // if there are more to load or not.
    public int TotalCount;
    /// <summary>
    /// Read-only view of ComponentsSource; compare its count against TotalCount to decide whether
    /// more can be loaded.
    /// </summary>
    public IObservableList<DeviceListModel> Components => ComponentsSource.AsObservableList();
    public readonly SourceList<DeviceListModel> ComponentsSource = new();
}
