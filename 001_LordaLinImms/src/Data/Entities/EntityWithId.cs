/*
 * Abstract subclass of DataEntity that adds no members of its own.
 */
#nullable enable

namespace LordaLin.Imms.Data.Entities
{
    public abstract class EntityWithId : DataEntity
    {
    }
}
