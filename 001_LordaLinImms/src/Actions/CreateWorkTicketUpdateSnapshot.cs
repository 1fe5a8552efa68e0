/*
 * Snapshot of a queued work ticket update; its description uses the ticket name and UpdateFiles
 * exposes the update's files.
 */
using LordaLin.Imms.Client;
using WTUpdate = LordaLin.Imms.Client.WTUpdate;

namespace LordaLin.Imms.Actions;

public sealed class CreateWorkTicketUpdateSnapshot : WorkTicketUpdateSnapshot<WTUpdate>, IHasActionWithUpdateFiles
{
    public override string Description => "Work Ticket Update: " + Action?.Entity?.Name;

    public ICollection<UpdateFile_DTO>? UpdateFiles => Action?.EntityUpdate?.Files;
}
