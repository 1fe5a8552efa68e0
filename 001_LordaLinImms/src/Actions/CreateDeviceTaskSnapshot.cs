/*
 * Snapshot for creating a device task, carrying a DeviceId that must be set at initialization.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Actions;

public sealed class CreateDeviceTaskSnapshot : DeviceTaskUpdateSnapshot<DeviceTaskCreate>
{
	public required long DeviceId { get; init; }

	public override string Description => $"Create Device Task: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";
}
