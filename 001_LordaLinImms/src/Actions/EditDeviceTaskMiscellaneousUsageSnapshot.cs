using LordaLin.Imms.Client;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Represents a snapshot of the state of a <see cref="EditDeviceTaskMiscellaneousUsageLocalAction"/> before it is executed.
/// </summary>
public sealed class EditDeviceTaskMiscellaneousUsageSnapshot : MiscellaneousUsageUpdateSnapshot<DeviceTaskMiscellaneousUsageEdit>
{
    /// <inheritdoc />
    public override string Description => $"Edit Device Task Miscellaneous Usage: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";
}
