using LordaLin.Imms.Client;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Snapshot for PM task miscellaneous usage edit action capturing state for sync.
/// </summary>
public sealed class EditPmTaskMiscellaneousUsageSnapshot
    : MiscellaneousUsageUpdateSnapshot<PMTaskMiscellaneousUsageEdit>
{
    /// <summary>
    /// Null-safe so the description works before Action or its Entity is assigned.
    /// </summary>
    public override string Description =>
        $"Edit Pm Task Miscellaneous Usage: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";
}
