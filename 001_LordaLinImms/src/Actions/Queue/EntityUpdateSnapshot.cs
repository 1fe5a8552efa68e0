/*
 * Base for snapshots of a queued server action that carry the set of entity changes it made. Each
 * change becomes an entity dependency named by the entity type's full name and referenced by its
 * id. The extension helpers return the one change id recorded for a given entity type.
 */
using System.Collections.Immutable;
using System.Globalization;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions.Queue;

public abstract class EntityUpdateSnapshot<TServerAction> : ServerUpdateSnapshot, IEntityUpdateSnapshot
{
    public required TServerAction Action { get; init; }
    object IEntityUpdateSnapshot.Action => Action!;

    private ISet<EntityUpdateRecord> updates = new HashSet<EntityUpdateRecord>();
    
    public ISet<EntityUpdateRecord> Updates
    {
        get => updates;
        // A null value falls back to an empty set, so Updates is never null.
        init => updates = value ?? new HashSet<EntityUpdateRecord>();
    }

    public virtual ISet<IServerUpdateDependency> GetDependencies()
    {
        // Ids are formatted with the invariant culture, so the references do not depend on locale.
        // The dependencies are returned as an immutable set.
        return Updates.Select(it => new ServerUpdateDependency
        {
            Type = ServerUpdateDependencyType.Entity,
            Name = it.EntityType.GetFullName(true),
            Reference = it.EntityId.ToString(CultureInfo.InvariantCulture)
        }).Cast<IServerUpdateDependency>().ToImmutableHashSet();
    }
}

public static class EntityUpdateSnapshotExtensions
{
    public static long GetEntityId(this IEntityUpdateSnapshot snapshot, Type type)
    {
        // Single throws when no record, or more than one, has exactly this type. An Add and an
        // Update of the same entity are two records, so that case throws as well.
        return snapshot.Updates.Where(it => it.EntityType == type).Select(it => it.EntityId).Single();
    }

    /// <summary>
    /// <see cref="GetEntityId(IEntityUpdateSnapshot, Type)"/> for <typeparamref name="T"/>.
    /// </summary>
    public static long GetEntityId<T>(this IEntityUpdateSnapshot snapshot) => snapshot.GetEntityId(typeof(T));
}
