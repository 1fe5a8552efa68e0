using LordaLin.Imms.Client;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Represents a snapshot of the state of a <see cref="SRMaterialUsageEdit"/> before it is executed.
/// </summary>
public sealed class EditSrMaterialUsageSnapshot : MaterialUsageUpdateSnapshot<SRMaterialUsageEdit>
{
    /// <inheritdoc />
    public override string Description => $"Edit Case Material Usage: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";
}
