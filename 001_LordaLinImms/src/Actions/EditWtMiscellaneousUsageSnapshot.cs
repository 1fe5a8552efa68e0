using LordaLin.Imms.Client;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Snapshot for work ticket miscellaneous usage edit action capturing state for sync.
/// </summary>
public sealed class EditWtMiscellaneousUsageSnapshot
    : MiscellaneousUsageUpdateSnapshot<WTMiscellaneousUsageEdit>
{
    /// <summary>
    /// The null-conditional operators let Description render even before Action or its Entity is
    /// set.
    /// </summary>
    public override string Description =>
        $"Edit Work Ticket Miscellaneous Usage: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";
}
