/*
 * Restores snapshot values onto tracked entities during a rollback. It walks owned-entity chains
 * to find or create the right entry, and decides which null assignments EF would treat as
 * conceptual nulls. Owned subtrees whose required values are null in the snapshot are dropped, and
 * their references are queued for clearing. Foreign-key values are remapped through a dictionary
 * keyed by principal CLR type and old id, which is shared with the composite-key helpers.
 * Replacement entities are located by SyncId, Uuid or composite key, and written properties are
 * grouped so that linked columns are updated together.
 */
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;
using DataRow = LordaLin.Imms.Data.DataRow;

namespace LordaLin.Imms.Actions.Queue;

using INavigation = Microsoft.EntityFrameworkCore.Metadata.INavigation;

public abstract partial class EntityUpdateServerAction<TSnapshot> : ServerUpdateAction<TSnapshot>
    where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot
{
    /// <summary>
    /// Finds the entry for targetEntityType beneath rootEntry by following ownership links upward
    /// and then descending. For example, if Order owns Address and Address owns Geo, the stack
    /// holds Geo then Address, and Address is popped first. It returns false if any type on the way
    /// up has no owner-to-dependent navigation. That includes a chain that ends at a non-owned type
    /// other than the root.
    /// </summary>
    private static bool TryResolveOwnedEntry(
        DbContext dc,
        EntityEntry rootEntry,
        IEntityType targetEntityType,
        bool createIfMissing,
        out EntityEntry? entry)
    {
        var navigationsToDescend = new Stack<INavigation>();
        var currentEntityType = targetEntityType;

        // Compares by reference because model metadata instances are shared, so this is a
        // type-identity check.
        while (!ReferenceEquals(currentEntityType, rootEntry.Metadata))
        {
            var ownershipForeignKey = currentEntityType.FindOwnership();
            var ownerNavigation = ownershipForeignKey?.PrincipalToDependent;
            if (ownerNavigation == null)
            {
                entry = null;
                return false;
            }
            navigationsToDescend.Push(ownerNavigation);
            currentEntityType = ownershipForeignKey!.PrincipalEntityType;
        }

        // If the descent stops early on a missing owned value, entry is left at the deepest entry
        // reached rather than null. Callers should read it only on a true return.
        entry = rootEntry;
        while (navigationsToDescend.Count > 0)
        {
            var navigation = navigationsToDescend.Pop();
            var ownedEntry = entry.Reference(navigation.Name);
            var ownedValue = ownedEntry.CurrentValue;
            if (ownedValue == null)
            {
                if (!createIfMissing)
                    return false;

                // Needs a parameterless constructor on the owned CLR type; a null result is turned
                // into an exception.
                ownedValue = Activator.CreateInstance(navigation.TargetEntityType.ClrType)
                    ?? throw new InvalidOperationException($"Could not create owned entity {navigation.TargetEntityType.ClrType}.");
                ownedEntry.CurrentValue = ownedValue;
            }

            // Switches to the owned instance's own entry so the next navigation is resolved from
            // it.
            entry = dc.Entry(ownedValue);
        }

        return true;
    }

    /// <summary>
    /// Returns true when assigning null would be rejected. This happens for a non-nullable value
    /// type, or for a property in a required foreign key with cascade or client-cascade delete
    /// declared on the owner type or one of its bases.
    /// </summary>
    private static bool IsConceptualNullAssignment(IProperty property, object? value, IEntityType entityType)
    {
        if (value != null)
            return false;

        if (property.ClrType.IsValueType && Nullable.GetUnderlyingType(property.ClrType) == null)
            return true;

        var structuralType = property.DeclaringType as IEntityType;
        // For a property on an owned type, the foreign keys are checked against that owned type;
        // otherwise they are checked against the entity being restored.
        var ownerType = (structuralType?.IsOwned() == true) ? structuralType! : entityType;
        return property.GetContainingForeignKeys()
            .Any(fk => fk is {
                    IsRequired: true,
                    DeleteBehavior: DeleteBehavior.Cascade or DeleteBehavior.ClientCascade
                } &&
                       fk.DeclaringEntityType.IsAssignableFrom(ownerType));
    }

    /// <summary>
    /// Removes owned reference subtrees from restoreValues when the snapshot holds null for any
    /// non-nullable, non-key property of that owned type. If such an owned value is currently set,
    /// its reference is queued in pendingClears. For example, a null required Street on Address
    /// removes every Address and nested Geo property. ownerEntry may be null, and then nothing is
    /// queued at that level or below.
    /// </summary>
    private static void PruneSnapshotAbsentOwnedValues(
        EntityEntry? ownerEntry,
        IEntityType ownerType,
        IDictionary<IProperty, object?> restoreValues,
        ICollection<ReferenceEntry> pendingClears)
    {
        foreach (var navigation in ownerType.GetNavigations()
            .Where(it => it.TargetEntityType.IsOwned() && !it.IsCollection))
        {
            var targetType = navigation.TargetEntityType;
            var ownerReference = ownerEntry?.Reference(navigation.Name);
            var ownedValue = ownerReference?.CurrentValue;
            var targetEntry = ownerReference?.TargetEntry;
            var targetRequiredValueNames = targetType.GetProperties()
                .Where(it => !it.IsNullable && !it.IsPrimaryKey() && restoreValues.ContainsKey(it))
                .ToList();
            // Only properties present in the snapshot count; an owned type with none of its
            // required values restored is not pruned here.
            if (targetRequiredValueNames.Count > 0)
            {
                var containsConceptualNull = targetRequiredValueNames.Any(it => restoreValues[it] == null);

                if (containsConceptualNull)
                {
                    foreach (var property in GetOwnedSubtreeProperties(targetType))
                        restoreValues.Remove(property);
                    if (ownedValue != null)
                        pendingClears.Add(ownerReference!);
                    continue;
                }
            }

            // Recursion happens only for subtrees that were kept, so nested owned types are
            // checked against their own required properties.
            PruneSnapshotAbsentOwnedValues(targetEntry, targetType, restoreValues, pendingClears);
        }
    }

    /// <summary>
    /// Yields an owned type's properties depth-first, then those of its nested owned references. It
    /// includes key and shadow properties, so a prune removes every value of the subtree.
    /// </summary>
    private static IEnumerable<IProperty> GetOwnedSubtreeProperties(IEntityType entityType)
    {
        foreach (var property in entityType.GetProperties())
            yield return property;

        foreach (var navigation in entityType.GetNavigations()
            .Where(it => it.TargetEntityType.IsOwned() && !it.IsCollection))
        {
            foreach (var property in GetOwnedSubtreeProperties(navigation.TargetEntityType))
                yield return property;
        }
    }

    /// <summary>
    /// Rewrites a foreign-key value when its principal was replaced. Only single-column keys
    /// pointing at a primary key are considered, and the first match wins. For example, an int
    /// CustomerId of 5 with (Customer, 5) mapped to 12 returns the int 12; any other value is
    /// returned unchanged.
    /// </summary>
    private static object? RemapRestoreValue(
        IProperty property,
        object? value,
        IDictionary<(Type entityType, long oldEntityId), long> replacementEntityIds)
    {
        if (value == null)
            return null;

        foreach (var foreignKey in property.GetContainingForeignKeys())
        {
            if (!foreignKey.PrincipalKey.IsPrimaryKey() || foreignKey.Properties.Count != 1)
                continue;
            if (!TryConvertToEntityId(value, out var oldEntityId))
                continue;
            if (!replacementEntityIds.TryGetValue(
                    (foreignKey.PrincipalEntityType.ClrType, oldEntityId),
                    out var replacementEntityId))
                continue;
            return ConvertToPropertyType(replacementEntityId, property.ClrType);
        }

        return value;
    }

    /// <summary>
    /// Accepts only boxed long, int or short. A boxed nullable int arrives as a plain int, while
    /// byte, decimal, string or Guid values return false.
    /// </summary>
    private static bool TryConvertToEntityId(object? value, out long entityId)
    {
        switch (value)
        {
            case long longValue:
                entityId = longValue;
                return true;
            case int intValue:
                entityId = intValue;
                return true;
            case short shortValue:
                entityId = shortValue;
                return true;
            default:
                entityId = default;
                return false;
        }
    }

    /// <summary>
    /// Unwraps a nullable type before converting. Convert.ChangeType throws an OverflowException
    /// when the id does not fit the target, for example 3000000000 into int.
    /// </summary>
    private static object ConvertToPropertyType(long value, Type propertyType)
    {
        var targetType = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
        return targetType == typeof(long)
            ? value
            : Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
    }

    [UnconditionalSuppressMessage(
        "Trimming",
        "IL2060",
        Justification = "Rollback entity types come from snapshot records for EF model entities.")]
    private static Task<long?> FindLogicalReplacementEntityIdAsync(
        DataContext dc,
        [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)]
        Type entityType,
        DataRow row,
        CancellationToken ct)
    {
        // A SyncId is used only when the row holds a boxed long above zero. An int-typed value is
        // ignored here.
        var syncId = row.TryGetValue("SyncId", out var rowSyncId) && rowSyncId is long value && value > 0
            ? value
            : (long?)null;
        var uuid = row.TryGetValue("Uuid", out var rowUuid) ? rowUuid as string : null;
        // Returns without querying when neither identifier is usable.
        if (syncId is not > 0 && string.IsNullOrWhiteSpace(uuid))
            return Task.FromResult<long?>(null);

        // Closes the generic core over the runtime type so the query can be written against
        // TEntity.
        return (Task<long?>)FindLogicalReplacementEntityIdCoreMethod
            .MakeGenericMethod(entityType)
            .Invoke(null, [dc, syncId, uuid, ct])!;
    }

    private static async Task<long?> FindLogicalReplacementEntityIdCoreAsync<
        [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)]
        TEntity>(
        DataContext dc,
        long? syncId,
        string? uuid,
        CancellationToken ct)
        where TEntity : DataEntity
    {
        // SyncId is tried first and Uuid is only a fallback. Both queries are untracked, so no
        // found entity is attached to the context.
        if (syncId is > 0)
        {
            var existing = await dc.Query<TEntity>()
                .AsNoTracking()
                .Where(it => it.SyncId == syncId)
                .FirstOrDefaultAsync(ct);
            if (existing != null)
                return existing.Id;
        }

        if (!string.IsNullOrWhiteSpace(uuid))
        {
            var existing = await dc.Query<TEntity>()
                .AsNoTracking()
                .Where(it => EF.Property<string>(it, "Uuid") == uuid)
                .FirstOrDefaultAsync(ct);
            if (existing != null)
                return existing.Id;
        }

        return null;
    }

    [UnconditionalSuppressMessage(
        "Trimming",
        "IL2067",
        Justification = "Rollback entity types come from snapshot records for EF model entities.")]
    [UnconditionalSuppressMessage(
        "Trimming",
        "IL2072",
        Justification = "Rollback entity types come from snapshot records for EF model entities.")]
    private static async Task<long?> FindCompositeKeyReplacementEntityIdAsync(
        DataContext dc,
        [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)]
        Type entityType,
        DataRow row,
        IDictionary<(Type entityType, long oldEntityId), long> replacementEntityIds,
        CancellationToken ct)
    {
        // Only entity types implementing IHasCompositeKey can be matched this way.
        if (!typeof(IHasCompositeKey).IsAssignableFrom(entityType))
            return null;

        var snapshotEntityType = dc.Model.FindEntityType(entityType);
        var snapshotCompositeKey = await BuildCompositeKeyFromRowAsync(
            dc,
            snapshotEntityType,
            entityType,
            row,
            replacementEntityIds,
            ct);
        if (snapshotCompositeKey == null)
            return null;

        // The fresh instance exists only to supply IncludeCompositeKey, which extends the query
        // with whatever the key needs loaded.
        if (Activator.CreateInstance(entityType) is not IHasCompositeKey compositeKeyHolder)
            return null;

        var query = compositeKeyHolder.IncludeCompositeKey(dc.Query(entityType));
        // Loads every row of the type and compares keys in memory with object.Equals. A match
        // therefore depends on how CompositeKey implements equality.
        var candidates = await query.AsNoTracking().ToListAsync(ct);
        return candidates
            .FirstOrDefault(it => it is IHasCompositeKey h &&
                                  object.Equals(h.CompositeKey, snapshotCompositeKey))
            ?.Id;
    }

    [UnconditionalSuppressMessage(
        "Trimming",
        "IL2067",
        Justification = "Rollback entity types come from snapshot records for EF model entities.")]
    [UnconditionalSuppressMessage(
        "Trimming",
        "IL2072",
        Justification = "Rollback entity types come from snapshot records for EF model entities.")]
    private static async Task<object?> BuildCompositeKeyFromRowAsync(
        DataContext dc,
        IEntityType? entityType,
        [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)]
        Type clrType,
        DataRow row,
        IDictionary<(Type entityType, long oldEntityId), long> replacementEntityIds,
        CancellationToken ct)
    {
        // Gives up when the type is not in the model, is not a DataEntity with a composite key, or
        // has no table mapping.
        if (entityType == null ||
            Activator.CreateInstance(clrType) is not DataEntity entity ||
            entity is not IHasCompositeKey hasCompositeKey ||
            entityType.GetTableName() is not { } tableName)
        {
            return null;
        }

        // Column names are resolved against this table so the row's keys line up with the entity's
        // mapping.
        var storeObject = StoreObjectIdentifier.Table(tableName, entityType.GetSchema());

        // Apply scalars first so foreign-key reads see final values.
        foreach (var property in entityType.GetProperties()
            .Where(it => !it.IsShadowProperty()))
        {
            if (!TryGetRowValue(row, property, storeObject, out var value))
                continue;
            // Properties with no CLR PropertyInfo are skipped by the null-conditional call.
            property.PropertyInfo?.SetValue(entity, value);
        }

        // Only non-ownership foreign keys with exactly one column on each side are wired to
        // navigations.
        foreach (var foreignKey in entityType.GetForeignKeys()
            .Where(it => it is {
                IsOwnership: false,
                Properties: { Count: 1 },
                PrincipalKey.Properties: { Count: 1 }
            }))
        {
            var navigation = foreignKey.DependentToPrincipal?.PropertyInfo;
            var principalKeyProperty = foreignKey.PrincipalKey.Properties[0];
            if (navigation == null ||
                principalKeyProperty.PropertyInfo == null ||
                !TryGetRowValue(row, foreignKey.Properties[0], storeObject, out var foreignKeyValue) ||
                !TryConvertToEntityId(foreignKeyValue, out var oldPrincipalEntityId))
            {
                continue;
            }

            // If the principal entity already existed at snapshot time, preserve its identity. If it
            // was created while recording the snapshot, resolve it to the corresponding entity
            // created during this rollback attempt.
            if (replacementEntityIds.TryGetValue(
                    (foreignKey.PrincipalEntityType.ClrType, oldPrincipalEntityId),
                    out var replacementPrincipalEntityId))
            {
                foreignKeyValue = ConvertToPropertyType(
                    replacementPrincipalEntityId,
                    principalKeyProperty.ClrType);
            }

            // FindAsync checks tracked entities before the database. Principals referenced through
            // an alternate key always go to the in-memory stub path.
            var principal = foreignKey.PrincipalKey.IsPrimaryKey()
                ? await dc.FindAsync(
                      foreignKey.PrincipalEntityType.ClrType,
                      [ConvertToPropertyType(
                          Convert.ToInt64(foreignKeyValue, CultureInfo.InvariantCulture),
                          principalKeyProperty.ClrType)],
                      ct) as DataEntity
                : null;

            if (principal == null)
            {
                // A principal that cannot be found is built in memory with only its key set. This
                // is just enough for CompositeKey to read its identity.
                var createdPrincipal = Activator.CreateInstance(foreignKey.PrincipalEntityType.ClrType) as DataEntity;
                if (createdPrincipal == null)
                    continue;

                principalKeyProperty.PropertyInfo.SetValue(
                    createdPrincipal,
                    ConvertToPropertyType(
                        Convert.ToInt64(foreignKeyValue, CultureInfo.InvariantCulture),
                        principalKeyProperty.ClrType));
                principal = createdPrincipal;
            }

            navigation.SetValue(entity, principal);
        }

        return hasCompositeKey.CompositeKey;
    }

    /// <summary>
    /// Returns false when the property has no column in this table or the row lacks that column.
    /// Otherwise the provider value is converted to the model's CLR form.
    /// </summary>
    private static bool TryGetRowValue(
        DataRow row,
        IProperty property,
        StoreObjectIdentifier storeObject,
        out object? value)
    {
        var columnName = property.GetColumnName(storeObject);
        if (columnName != null && row.TryGetValue(columnName, out var providerValue))
        {
            value = ConvertFromProviderValue(property, providerValue);
            return true;
        }

        value = null;
        return false;
    }

    /// <summary>
    /// Splits the written properties into connected groups. Two properties are linked when both
    /// belong to the same unique index, alternate key or foreign key. For example, written A, B, C,
    /// D with a unique index (A, B) and a foreign key (B, C) yield [A, B, C] and [D].
    /// </summary>
    private static IReadOnlyCollection<IReadOnlyList<IProperty>> BuildRestorePropertyGroups(
        IEntityType entityType,
        IEnumerable<IProperty> properties)
    {
        // Distinct keeps duplicate inputs from making ToDictionary throw.
        var written = properties.Distinct().ToList();
        var propertyLookup = written.ToDictionary(it => it, _ => new HashSet<IProperty>());

        void LinkRelatedProperties(IEnumerable<IReadOnlyProperty> relatedProperties)
        {
            var relatedWrittenProperties = relatedProperties
                .OfType<IProperty>()
                .Where(propertyLookup.ContainsKey)
                .Distinct()
                .ToArray();
            // A key with fewer than two written members creates no links.
            if (relatedWrittenProperties.Length < 2)
                return;

            foreach (var property in relatedWrittenProperties)
            {
                // Links are added in both directions so traversal finds a group from any member.
                propertyLookup[property].UnionWith(relatedWrittenProperties.Where(it => !ReferenceEquals(it, property)));
            }
        }

        // Composite entities should carry out all of their related property updates in the same query.
        foreach (var index in entityType.GetIndexes().Where(it => it.IsUnique))
        {
            LinkRelatedProperties(index.Properties);
        }
        foreach (var key in entityType.GetKeys().Where(it => !it.IsPrimaryKey()))
        {
            LinkRelatedProperties(key.Properties);
        }
        foreach (var foreignKey in entityType.GetForeignKeys())
        {
            var keyProperties = foreignKey.Properties;
            LinkRelatedProperties(keyProperties);
        }

        var assignedProperties = new HashSet<IProperty>();
        var compatibilityGroups = new List<IReadOnlyList<IProperty>>();
        foreach (var property in written)
        {
            // Each property lands in exactly one group; those already reached from an earlier
            // start are skipped.
            if (!assignedProperties.Add(property))
                continue;

            // A stack makes the traversal depth-first, so a group's order is the visit order
            // starting from its first written member.
            var queue = new Stack<IProperty>();
            var group = new List<IProperty>();
            queue.Push(property);
            while (queue.Count > 0)
            {
                var current = queue.Pop();
                group.Add(current);
                foreach (var related in propertyLookup[current])
                {
                    if (!assignedProperties.Add(related))
                        continue;
                    queue.Push(related);
                }
            }

            compatibilityGroups.Add(group);
        }

        return compatibilityGroups;
    }
}
