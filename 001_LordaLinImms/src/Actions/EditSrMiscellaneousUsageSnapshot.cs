using LordaLin.Imms.Client;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Snapshot for case miscellaneous usage edit action capturing state for sync.
/// </summary>
public sealed class EditSrMiscellaneousUsageSnapshot
    : MiscellaneousUsageUpdateSnapshot<SRMiscellaneousUsageEdit>
{
    /// <summary>
    /// Null-safe so the description still renders when the action or its entity is missing.
    /// </summary>
    public override string Description =>
        $"Edit Case Miscellaneous Usage: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";
}
