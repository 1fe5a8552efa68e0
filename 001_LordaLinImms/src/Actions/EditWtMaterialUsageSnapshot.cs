using LordaLin.Imms.Client;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Represents a snapshot of the state of a <see cref="WTMaterialUsageEdit"/> before it is executed.
/// </summary>
public sealed class EditWtMaterialUsageSnapshot : MaterialUsageUpdateSnapshot<WTMaterialUsageEdit>
{
    /// <inheritdoc />
    public override string Description => $"Edit Work Ticket Material Usage: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";
}
