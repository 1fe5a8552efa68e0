/*
 * Immutable row for one child task: task and device ids, device and type names, form flag and
 * optional status.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Models;

public sealed class DeviceChildTaskListItemModel
{
    public long TaskId { get; init; }
    public long DeviceId { get; init; }
    public string? DeviceName { get; init; }
    public string? DeviceTypeName { get; init; }
    public bool HasForm { get; init; }
    public TaskStatus? Status { get; init; }
}
