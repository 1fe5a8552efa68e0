/*
 * Snapshot for creating a work ticket, keeping the owning case ID.
 */
namespace LordaLin.Imms.Actions;

public sealed class CreateWorkTicketSnapshot : WorkTicketUpdateSnapshot<WTCreate>
{
	public long CaseId { get; set; }

	public override string Description => "Create Work Ticket: " + Action?.Entity?.Name + " with UUID: " + Action?.Entity?.Uuid;
}
