using DynamicData;

namespace LordaLin.Imms.Models;

/// <summary>
/// Represents a model for tracking closed cases associated with a device.
/// </summary>
/// <remarks>
/// This class maintains an observable list of device cases.
/// </remarks>
public sealed class DeviceClosedCaseListModel : ReactiveUI.ReactiveObject
{
    /// <summary>
    /// Consumers observe this read-only view; add or remove cases only through CasesSource.
    /// </summary>
    public IObservableList<DeviceCaseListModel> Cases => CasesSource.AsObservableList();
    /// <summary>
    /// Writable backing list for Cases.
    /// </summary>
    public readonly SourceList<DeviceCaseListModel> CasesSource = new();
}
