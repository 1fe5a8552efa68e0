/*
 * Abstract base snapshot for edit actions on MiscellaneousUsage_DTO entities, carrying the target
 * entity's id.
 */
namespace LordaLin.Imms.Actions;

public abstract class MiscellaneousUsageUpdateSnapshot<TServerAction> : EntityUpdateSnapshot<TServerAction>
    where TServerAction : EntityEditAction<MiscellaneousUsage_DTO>
{
    public long EntityId { get; set; }
}
