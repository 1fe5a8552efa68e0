/*
 * Snapshot for a device task reset that also records the task's status and progress from before
 * the reset; both stay null when not set.
 */
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using System.Collections.Immutable;

namespace LordaLin.Imms.Actions;

public sealed class ResetDeviceTaskSnapshot : DeviceTaskUpdateSnapshot<DeviceTaskReset>
{
	public TaskStatus? PreviousStatus { get; init; }
	public int? PreviousProgress { get; init; }

	public override string Description => $"Device Task Reset: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";
}
