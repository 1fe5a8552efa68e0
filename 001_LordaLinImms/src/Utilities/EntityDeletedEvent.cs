/*
 * Carries the id of a removed entity, with its type optional and null unless given.
 */
namespace LordaLin.Imms.Utilities;

public sealed class EntityDeletedEvent
{
    public Type? EntityType { get; }

    public long EntityId { get; }

    public EntityDeletedEvent(long entityId, Type? type = null)
    {
        EntityId = entityId;
        EntityType = type;
    }
}
