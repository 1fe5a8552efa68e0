/*
 * Snapshot of a device transit action, with a readable description and a conflict flag.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Actions;

public sealed class CreateDeviceTransitSnapshot : DeviceUpdateSnapshot<DeviceTransit>
{
    public override string Description => $"Device Update: {Action?.Entity?.Name}, Transition: {Action?.EntityTransition?.Name}, ID: {Action?.Entity?.Id}";

    public bool HadConflict { get; set; }
}
