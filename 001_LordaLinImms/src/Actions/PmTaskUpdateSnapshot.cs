/*
 * Snapshot base for PM task edit server actions, adding no members of its own.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Actions;

public abstract class PmTaskUpdateSnapshot<TServerAction> : EntityUpdateSnapshot<TServerAction>
    where TServerAction : EntityEditAction<PMTask_DTO>
{
}
