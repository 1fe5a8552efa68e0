/*
 * Describes the ServerUpdateRollbackRefresh entity to Entity Framework Core as a prebuilt runtime
 * model, so its mapping is read from here rather than worked out by convention. Create registers
 * the entity, its eight scalar properties, the primary key and two unique indexes.
 * CreateForeignKey1 then links JobId to the Id key of ServerUpdateJob and adds the Job navigation.
 * CreateAnnotations maps the type to its table. The calls depend on each other: CreateForeignKey1
 * looks up JobId by name, so Create must already have run for this type, and the principal type
 * must already have its Id property and key.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.ValueGeneration;

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Holds only static builders that take the model or entity type to fill in as arguments, so
    /// the class keeps no state of its own.
    /// </summary>
    [EntityFrameworkInternal]
    public class ServerUpdateRollbackRefreshEntityType
    {
        /// <summary>
        /// Builds the type and its key and indexes but no relationships. Those are added later by
        /// CreateForeignKey1, once every entity type in the model exists.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // Change tracking relies on change and changed notifications with original values, so
            // the entity class must raise those notifications for EF Core to see edits.
            var runtimeEntityType = model.AddEntityType((string)"LordaLin.Imms.Data.Entities.ServerUpdateRollbackRefresh", typeof(LordaLin.Imms.Data.Entities.ServerUpdateRollbackRefresh), baseEntityType, false, ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues, (PropertyInfo?)null, false, (string?)null, (object?)null, 0, 8, 0, 1, 0, 0, 1, 2, 0, 1, 0);
            // Id and SyncId are declared on DataEntity, so both the property and its field are
            // found on that base type. DeclaredOnly would not find them on the derived class. The
            // value is generated on add, and the Throw after-save behaviour makes changing a saved
            // Id an error. The sentinel 0L marks an unset key, so a new entity with Id 0 gets a
            // generated value.
            var id = runtimeEntityType.AddProperty((string)"Id", (Type)typeof(long), (PropertyInfo?)typeof(LordaLin.Imms.Data.DataEntity).GetProperty((string)"Id", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public), (FieldInfo?)typeof(LordaLin.Imms.Data.DataEntity).GetField((string)"id", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic), PropertyAccessMode.Field, false, false, ValueGenerated.OnAdd, PropertySaveBehavior.Save, PropertySaveBehavior.Throw, (int?)null, (bool?)null, (int?)null, (int?)null, (Type?)null, (Func<IProperty, ITypeBase, ValueGenerator>?)null, (ValueConverter?)null, (ValueComparer?)null, (ValueComparer?)null, (ValueComparer?)null, (JsonValueReaderWriter?)null, (CoreTypeMapping?)null, 0L);
            // PropertyAccessMode.Field makes EF Core read and write the _entitySyncId field
            // directly, bypassing any logic in the property setter.
            runtimeEntityType.AddProperty((string)"EntitySyncId", (Type)typeof(long), (PropertyInfo?)typeof(LordaLin.Imms.Data.Entities.ServerUpdateRollbackRefresh).GetProperty((string)"EntitySyncId", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public), (FieldInfo?)typeof(LordaLin.Imms.Data.Entities.ServerUpdateRollbackRefresh).GetField((string)"_entitySyncId", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic), PropertyAccessMode.Field, false, false, ValueGenerated.Never, PropertySaveBehavior.Save, PropertySaveBehavior.Save, (int?)null, (bool?)null, (int?)null, (int?)null, (Type?)null, (Func<IProperty, ITypeBase, ValueGenerator>?)null, (ValueConverter?)null, (ValueComparer?)null, (ValueComparer?)null, (ValueComparer?)null, (JsonValueReaderWriter?)null, (CoreTypeMapping?)null, 0L);
            // A string column with a maximum length of 256. EntityType and Kind share this limit,
            // and values longer than it may be refused by the database.
            runtimeEntityType.AddProperty((string)"EntityType", (Type)typeof(string), (PropertyInfo?)typeof(LordaLin.Imms.Data.Entities.ServerUpdateRollbackRefresh).GetProperty((string)"EntityType", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public), (FieldInfo?)typeof(LordaLin.Imms.Data.Entities.ServerUpdateRollbackRefresh).GetField((string)"_entityType", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic), PropertyAccessMode.Field, false, false, ValueGenerated.Never, PropertySaveBehavior.Save, PropertySaveBehavior.Save, (int?)256, (bool?)null, (int?)null, (int?)null, (Type?)null, (Func<IProperty, ITypeBase, ValueGenerator>?)null, (ValueConverter?)null, (ValueComparer?)null, (ValueComparer?)null, (ValueComparer?)null, (JsonValueReaderWriter?)null, (CoreTypeMapping?)null);
            // JobId is kept in a variable because the unique index below needs it. It is read
            // through the auto-property's backing field, so the property must stay an
            // auto-property or this lookup finds no field.
            var jobId = runtimeEntityType.AddProperty((string)"JobId", (Type)typeof(long), (PropertyInfo?)typeof(LordaLin.Imms.Data.Entities.ServerUpdateRollbackRefresh).GetProperty((string)"JobId", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public), (FieldInfo?)typeof(LordaLin.Imms.Data.Entities.ServerUpdateRollbackRefresh).GetField((string)"<JobId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic), PropertyAccessMode.Field, false, false, ValueGenerated.Never, PropertySaveBehavior.Save, PropertySaveBehavior.Save, (int?)null, (bool?)null, (int?)null, (int?)null, (Type?)null, (Func<IProperty, ITypeBase, ValueGenerator>?)null, (ValueConverter?)null, (ValueComparer?)null, (ValueComparer?)null, (ValueComparer?)null, (JsonValueReaderWriter?)null, (CoreTypeMapping?)null, 0L);
            runtimeEntityType.AddProperty((string)"Kind", (Type)typeof(string), (PropertyInfo?)typeof(LordaLin.Imms.Data.Entities.ServerUpdateRollbackRefresh).GetProperty((string)"Kind", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public), (FieldInfo?)typeof(LordaLin.Imms.Data.Entities.ServerUpdateRollbackRefresh).GetField((string)"_kind", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic), PropertyAccessMode.Field, false, false, ValueGenerated.Never, PropertySaveBehavior.Save, PropertySaveBehavior.Save, (int?)256, (bool?)null, (int?)null, (int?)null, (Type?)null, (Func<IProperty, ITypeBase, ValueGenerator>?)null, (ValueConverter?)null, (ValueComparer?)null, (ValueComparer?)null, (ValueComparer?)null, (JsonValueReaderWriter?)null, (CoreTypeMapping?)null);
            // Stored as a single string of up to 8192 characters. Any list of ids is held in its
            // serialized form, not as separate rows.
            runtimeEntityType.AddProperty((string)"ProtectedTaskSyncIds", (Type)typeof(string), (PropertyInfo?)typeof(LordaLin.Imms.Data.Entities.ServerUpdateRollbackRefresh).GetProperty((string)"ProtectedTaskSyncIds", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public), (FieldInfo?)typeof(LordaLin.Imms.Data.Entities.ServerUpdateRollbackRefresh).GetField((string)"_protectedTaskSyncIds", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic), PropertyAccessMode.Field, false, false, ValueGenerated.Never, PropertySaveBehavior.Save, PropertySaveBehavior.Save, (int?)8192, (bool?)null, (int?)null, (int?)null, (Type?)null, (Func<IProperty, ITypeBase, ValueGenerator>?)null, (ValueConverter?)null, (ValueComparer?)null, (ValueComparer?)null, (ValueComparer?)null, (JsonValueReaderWriter?)null, (CoreTypeMapping?)null);
            // The only nullable property here. Its sentinel is null, so a missing SyncId counts as
            // unset rather than as zero.
            var syncId = runtimeEntityType.AddProperty((string)"SyncId", (Type)typeof(long?), (PropertyInfo?)typeof(LordaLin.Imms.Data.DataEntity).GetProperty((string)"SyncId", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public), (FieldInfo?)typeof(LordaLin.Imms.Data.DataEntity).GetField((string)"syncId", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic), PropertyAccessMode.Field, true, false, ValueGenerated.Never, PropertySaveBehavior.Save, PropertySaveBehavior.Save, (int?)null, (bool?)null, (int?)null, (int?)null, (Type?)null, (Func<IProperty, ITypeBase, ValueGenerator>?)null, (ValueConverter?)null, (ValueComparer?)null, (ValueComparer?)null, (ValueComparer?)null, (JsonValueReaderWriter?)null, (CoreTypeMapping?)null, (object?)null);
            // The sentinel is set from the provider value 0. An enum value that converts to 0 is
            // then treated as the default, unset status.
            runtimeEntityType.AddProperty((string)"SyncStatus", (Type)typeof(LordaLin.Imms.Data.DataSyncStatus), (PropertyInfo?)typeof(LordaLin.Imms.Data.DataEntity).GetProperty((string)"SyncStatus", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public), (FieldInfo?)typeof(LordaLin.Imms.Data.DataEntity).GetField((string)"syncStatus", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic), PropertyAccessMode.Field, false, false, ValueGenerated.Never, PropertySaveBehavior.Save, PropertySaveBehavior.Save, (int?)null, (bool?)null, (int?)null, (int?)null, (Type?)null, (Func<IProperty, ITypeBase, ValueGenerator>?)null, (ValueConverter?)null, (ValueComparer?)null, (ValueComparer?)null, (ValueComparer?)null, (JsonValueReaderWriter?)null, (CoreTypeMapping?)null).SetSentinelFromProviderValue((object?)0);
            // The primary key is the single Id column.
            var key = runtimeEntityType.AddKey((IReadOnlyList<RuntimeProperty>)new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            // The index on JobId is unique, so at most one row can point at any one job. This
            // makes the Job relationship one-to-one rather than one-to-many.
            runtimeEntityType.AddIndex((IReadOnlyList<RuntimeProperty>)new[] { jobId }, (string?)null, true);
            // SyncId also gets a unique index, so two rows cannot share the same non-null sync id.
            runtimeEntityType.AddIndex((IReadOnlyList<RuntimeProperty>)new[] { syncId }, (string?)null, true);
            return runtimeEntityType;
        }

        /// <summary>
        /// Must run after both entity types are built. It finds JobId and the principal's Id by
        /// name, and those lookups need the properties to exist already.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The key is unique and required, matching the unique JobId index, and uses cascade
            // delete. Deleting a ServerUpdateJob therefore also deletes its rollback refresh row.
            var runtimeForeignKey = declaringEntityType.AddForeignKey((IReadOnlyList<RuntimeProperty>)new[] { ((RuntimeTypeBase)declaringEntityType).FindProperty((string)"JobId") }, principalEntityType.FindKey((IReadOnlyList<RuntimeProperty>)new[] { ((RuntimeTypeBase)principalEntityType).FindProperty((string)"Id") }), principalEntityType, DeleteBehavior.Cascade, true, true, false);
            // The navigation sits on the dependent side and is reached through the _job field. No
            // inverse navigation is added here, so ServerUpdateJob gets no property pointing back
            // at this entity.
            declaringEntityType.AddNavigation((string)"Job", runtimeForeignKey, true, (Type?)typeof(LordaLin.Imms.Data.Entities.ServerUpdateJob), (PropertyInfo?)typeof(LordaLin.Imms.Data.Entities.ServerUpdateRollbackRefresh).GetProperty((string)"Job", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public), (FieldInfo?)typeof(LordaLin.Imms.Data.Entities.ServerUpdateRollbackRefresh).GetField((string)"_job", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic), PropertyAccessMode.Field, false, true);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Adds the relational mapping for the entity. It is kept apart from Create so the
        /// annotations can be applied once the type is already in the model.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null function, SQL query, view and view schema values mean the entity maps only to a
            // table, not to a function, raw query or view.
            runtimeEntityType.AddAnnotation((string)"Relational:FunctionName", (object?)null);
            // A null schema leaves the table in the database provider's default schema.
            runtimeEntityType.AddAnnotation((string)"Relational:Schema", (object?)null);
            runtimeEntityType.AddAnnotation((string)"Relational:SqlQuery", (object?)null);
            // The table name equals the entity name. Renaming the class does not rename the table
            // unless this value changes too.
            runtimeEntityType.AddAnnotation((string)"Relational:TableName", (object?)"ServerUpdateRollbackRefresh");
            runtimeEntityType.AddAnnotation((string)"Relational:ViewName", (object?)null);
            runtimeEntityType.AddAnnotation((string)"Relational:ViewSchema", (object?)null);
        }
    }
}
