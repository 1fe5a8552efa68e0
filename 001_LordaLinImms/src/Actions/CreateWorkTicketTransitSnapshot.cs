/*
 * Snapshot for a work ticket transition. UpdateFiles exposes the files on the action's entity
 * update, or null when any step of that chain is null.
 */
using LordaLin.Imms.Client;

#nullable enable

namespace LordaLin.Imms.Actions;

public class CreateWorkTicketTransitSnapshot : WorkTicketUpdateSnapshot<WTTransit>, IHasActionWithUpdateFiles
{
	public override string Description =>
		$"Work Ticket Update: {Action?.Entity?.Name}" +
		$", Transition: {Action?.EntityTransition?.Name}";

	public ICollection<UpdateFile_DTO>? UpdateFiles => Action?.EntityUpdate?.Files;
}
