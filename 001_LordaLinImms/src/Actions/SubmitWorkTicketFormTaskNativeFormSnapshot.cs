/*
 * Snapshot for native form submits. Its Description shows the entity's name and id, and leaves
 * them blank when they are null.
 */
namespace LordaLin.Imms.Actions;

public sealed class SubmitWorkTicketFormTaskNativeFormSnapshot
    : WorkTicketFormTaskUpdateSnapshot<WTFormTaskSubmitNative>
{
    public override string Description => $"Work Ticket Form Task Submit Native Form: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";
}
