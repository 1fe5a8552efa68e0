/*
 * Base snapshot for work ticket edits that carries a WTUpdate template set at initialization.
 */
#nullable disable
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;
using WTUpdate = LordaLin.Imms.Client.WTUpdate;

namespace LordaLin.Imms.Actions;
public abstract class WorkTicketUpdateSnapshot<TServerAction> : EntityUpdateSnapshot<TServerAction>
    where TServerAction : EntityEditAction<WT_MDTO>
{
    public WTUpdate UpdateTemplate { get; init; }
}
