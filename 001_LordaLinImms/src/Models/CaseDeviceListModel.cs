namespace LordaLin.Imms.Models;

#region

using DynamicData;
using ReactiveUI.SourceGenerators;

#endregion

/// <summary>
/// This model object represents a group of devices associated with a case.
/// </summary>
public sealed partial class CaseDeviceListModel : ReactiveObject
{
    /// <summary>
    /// The source list of devices associated with the group of the case
    /// </summary>
    public readonly SourceList<DeviceListModel> DevicesSource = new();

    /// <summary>
    /// Header text for the group, bound through the generated reactive property.
    /// </summary>
    [Reactive] private string sectionHeader;

    /// <summary>
    /// Read-only live view of DevicesSource, so consumers observe changes without being able to
    /// edit the list.
    /// </summary>
    public IObservableList<DeviceListModel> Devices => DevicesSource.AsObservableList();
}
