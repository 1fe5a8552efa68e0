/*
 * Reactive row in a task list. Its SelectCommand, built in the constructor, calls the required
 * OnSelected callback, so the owner decides what selecting a task does. The other members derive
 * display text and colors from the status and the device and contract names.
 */
using LordaLin.Imms.Client.Extensions;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Utilities;

using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

public partial class TaskListModel : ReactiveObject, IEntityListModel
{
    public long Id { get; set; }
    public ICollection<string>? ContractNames { get; set; }
    public string? DeviceName { get; set; }

    /// <summary>
    /// Human readable device name
    /// </summary> 
    public string? DeviceDisplayName { get; set; }
    public string? DeviceTypeName { get; set; }
    public string? TemplateName { get; set; }
    public bool HasForm { get; set; }
    public bool UsesTerminationUi { get; set; }
    public bool IsBteTorqueEnabled { get; set; }
    public TaskStatus? Status { get; set; }

    public ReactiveCommand<Unit, Unit> SelectCommand { get; }

    /// <summary>
    /// Static, so the contract column's visibility follows the branch setting for every row at
    /// once.
    /// </summary>
    public static bool IsContractVisible => BranchBehaviors.IsDeviceTaskContractColumnEnabled;
    public string? ContractNamesString => ContractNames is null ? null : string.Join(", ", ContractNames);
    public string? ResolveDeviceName => DeviceDisplayName ?? DeviceName;
    /// <summary>
    /// The form icon shows only for tasks that have a form and are Completed.
    /// </summary>
    public bool ShowFormIcon => HasForm && Status == TaskStatus.Completed;

    [Reactive]
    public partial bool IsSelected { get; set; }

    [Reactive]
    public required partial Action OnSelected { get; set; }

    public int TaskStatusArgbColor => Status.GetStatusArgbColor();
    public string? StatusString => Status?.ToReadableString();

    public TaskListModel()
    {
        SelectCommand = ReactiveCommand.Create(Selected);
    }

    private void Selected()
    {
        // The null check guards against OnSelected being set to null later.
        OnSelected?.Invoke();
    }
}
