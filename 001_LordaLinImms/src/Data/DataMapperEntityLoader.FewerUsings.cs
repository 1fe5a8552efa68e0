/*
 * Resolves a DataMapper key to a tracked database entity, in the shape DataMapper.EntityLoader
 * calls. Load queries the root type of the requested EF Core hierarchy once into an indexed Cache,
 * then looks the key up by SyncId, Uuid or composite key. A reference found under another subclass
 * is re-typed in the database and replaced by a new instance. Reset drops all caches.
 */
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data
{
    public sealed class DataMapperEntityLoader(DataContext dc) : IDataMapperEntityLoader
    {
        private readonly DataContext dc = dc ?? throw new ArgumentNullException(nameof(dc));
        /// <summary>
        /// Keyed by root query type, so every subclass in a hierarchy shares one cache.
        /// </summary>
        private readonly IDictionary<Type, Cache> entityCache = new Dictionary<Type, Cache>();

        public DataEntity Load(DataMapper mapper, TypePair types, object id)
        {
            if (types == default) throw new ArgumentNullException(nameof(types));
            if (types.InputType == null) throw new ArgumentNullException(nameof(types.InputType));
            if (types.OutputType == null) throw new ArgumentNullException(nameof(types.OutputType));
            if (!typeof(DataEntity).IsAssignableFrom(types.OutputType))
                throw new ArgumentException(nameof(types.OutputType));
            if (id == null) throw new ArgumentNullException(nameof(id));

            var inputType = types.InputType;
            var outputType = types.OutputType;
            var entityType = dc.Model.FindEntityType(outputType);
            // Climbing to the root makes a request for any subclass search the rows of the whole
            // hierarchy; a type missing from the model is queried as itself.
            while (entityType?.BaseType != null)
                entityType = entityType.BaseType;
            var queryType = entityType?.ClrType ?? outputType;

            var cache = entityCache.GetOrAdd(queryType, Init);

            DataEntity entity = null;
            // Lookups stop at the first hit. SyncId needs an input type with an Id and a boxed
            // long key, Uuid needs a non-empty string key, and the composite key needs an output
            // type that has one. An int 42 never matches SyncId 42, since the pattern requires
            // long.
            if (typeof(IHasId).IsAssignableFrom(inputType) && id is long syncId)
                entity = cache.EntityBySyncId.GetOrDefault(syncId);
            if (entity == null && typeof(IHasUUID).IsAssignableFrom(inputType) && id is string uuid &&
                !string.IsNullOrEmpty(uuid))
                entity = cache.EntityByUuid.GetOrDefault(uuid);
            if (entity == null && typeof(IHasCompositeKey).IsAssignableFrom(outputType))
                entity = cache.EntityByCompositeKey.GetOrDefault(id);

            // Only a reference stored as a different subclass is upgraded; any other hit is
            // returned unchanged.
            if (entity != null && entity.SyncStatus.HasFlag(DataSyncStatus.IsReference) &&
                !outputType.IsInstanceOfType(entity))
            {
                var tableName = dc.Model.FindEntityType(queryType).GetTableName();
                // The row's discriminator becomes the requested type's simple name, matched by
                // SyncId.
                dc.Database.ExecuteSqlRaw(
                    $"UPDATE {tableName} SET {DataEntity.DiscriminatorColumn} = {{0}} WHERE {nameof(DataEntity.SyncId)} = {{1}}",
                    outputType.Name, entity.SyncId);

                // Only Id, SyncId and SyncStatus carry over, so IsReference stays set on the new
                // instance.
                var newEntity = (DataEntity)Activator.CreateInstance(outputType);
                newEntity.Id = entity.Id;
                newEntity.SyncId = entity.SyncId;
                newEntity.SyncStatus = entity.SyncStatus;

                DataEntityRefHelper.UpgradeRefs(dc, mapper, entity, newEntity);

                // Detach the old entity and attach the new one to the context
                dc.Entry(entity).State = EntityState.Detached;
                dc.Attach(newEntity);
                // Later Loads with the same keys now return the new instance, not the detached
                // one.
                cache.Replace(entity, newEntity);
                entity = newEntity;
            }

            return entity;
        }

        public void Reset()
        {
            entityCache.Clear();
        }

        [RequiresUnreferencedCode("Uses Activator.CreateInstance and reflection for entity loading")]
        private Cache Init(
            [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor |
                                        DynamicallyAccessedMemberTypes.PublicMethods)]
            Type type)
        {
            // The Activator instances only extend the query with includes, so these types need a
            // public parameterless constructor. ToHashSet then materializes every row at once.
            var entities = dc.Query(type);
            if (typeof(IHasCompositeKey).IsAssignableFrom(type))
                entities = ((IHasCompositeKey)Activator.CreateInstance(type)).IncludeCompositeKey(entities);
            if (typeof(IDataMapperEntity).IsAssignableFrom(type))
                entities = ((IDataMapperEntity)Activator.CreateInstance(type)).IncludeReferences(entities);
            return new Cache(entities.ToHashSet());
        }

        private sealed class Cache
        {
            public ISet<DataEntity> Entities { get; }
            public IDictionary<long, DataEntity> EntityBySyncId { get; }
            public IDictionary<string, DataEntity> EntityByUuid { get; }
            public IDictionary<object, DataEntity> EntityByCompositeKey { get; }

            public Cache(ISet<DataEntity> entities)
            {
                Entities = entities;
                // Missing SyncIds, empty Uuids and null composite keys are left out of their
                // index; duplicate keys make ToDictionary throw.
                EntityBySyncId = entities.Where(it => it.SyncId.HasValue)
                    .ToDictionary(it => it.SyncId.Value);
                EntityByUuid = entities.Where(it => it is IHasUUID { Uuid: { Length: > 0 } })
                    .ToDictionary(it => ((IHasUUID)it).Uuid);
                EntityByCompositeKey = entities.Where(it => it is IHasCompositeKey { CompositeKey: not null })
                    .ToDictionary(it => ((IHasCompositeKey)it).CompositeKey);
            }

            /// <summary>
            /// Keys are read from the old entity, because the new instance was given no Uuid or
            /// composite key here.
            /// </summary>
            public void Replace(DataEntity oldEntity, DataEntity newEntity)
            {
                Entities.Remove(oldEntity);
                Entities.Add(newEntity);

                if (oldEntity.SyncId.HasValue)
                    EntityBySyncId[oldEntity.SyncId.Value] = newEntity;
                if (oldEntity is IHasUUID uuidValue && !string.IsNullOrEmpty(uuidValue.Uuid))
                    EntityByUuid[uuidValue.Uuid] = newEntity;
                if (oldEntity is IHasCompositeKey ckValue && ckValue.CompositeKey != null)
                    EntityByCompositeKey[ckValue.CompositeKey] = newEntity;
            }
        }
    }
}
