/*
 * Snapshot base for material usage edits, typed by the server action and carrying the edited
 * entity's id.
 */
using System.Collections.Immutable;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public abstract class MaterialUsageUpdateSnapshot<TServerAction> : EntityUpdateSnapshot<TServerAction>
    where TServerAction : EntityEditAction<MaterialUsage_DTO>
{
    public long EntityId { get; set; }
}
