/*
 * Builds Entity Framework Core runtime metadata for the TaskTemplateType entity. Create registers
 * the entity with its twelve mapped properties, primary key and four indexes, and returns the
 * type. CreateForeignKey1 and CreateForeignKey2 then look up the CreatedById and UpdatedById
 * properties by name, so they must run after Create on the same entity type. Each of the two links
 * a User navigation to the principal's Id key. CreateAnnotations maps the entity to the
 * TaskTemplateType table.
 */
using System;
using System.Reflection;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Static factory class holding the metadata setup for one entity; it keeps no state, and each
    /// method works only on the model objects passed in.
    /// </summary>
    [EntityFrameworkInternal]
    public class TaskTemplateTypeEntityType
    {
        /// <summary>
        /// A null baseEntityType, the default, registers TaskTemplateType as a root type with no
        /// parent in the model.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts presize the entity's collections and match what the methods below add:
            // twelve AddProperty calls, one key, four unnamed indexes and two foreign keys. The
            // change-tracking strategy requires the entity class to raise both property-changing
            // and property-changed notifications.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.TaskTemplateType",
                typeof(TaskTemplateType),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 12,
                navigationCount: 3,
                skipNavigationCount: 0,
                servicePropertyCount: 0,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id is read from the DataEntity base class, so DeclaredOnly lookups must target the
            // class that actually declares each member. Otherwise GetProperty or GetField returns
            // null. With sentinel 0L and OnAdd, an entity whose id field still holds 0 is treated
            // as new and gets a store-generated key on insert. Throw makes any change to Id after
            // saving an error.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: 0L);
            // Field access means reads and writes go straight to _created and bypass the
            // property's accessors. The DateTimeValueConverter is applied between this value and
            // the database column.
            runtimeEntityType.AddProperty(
                "Created",
                typeof(DateTime?),
                propertyInfo: typeof(EntityType).GetProperty("Created", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EntityType).GetField("_created", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            // The field name is the hidden backing field of an auto-property. Turning CreatedById
            // into a property with an explicit field would make this lookup fail. The variable is
            // kept for the index below.
            var createdById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                propertyInfo: typeof(EntityType).GetProperty("CreatedById", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EntityType).GetField("<CreatedById>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // Description is nullable text capped at 8000 characters in the mapped column.
            runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(EntityType).GetProperty("Description", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EntityType).GetField("_description", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 8000);

            // Disabled is non-nullable. A false value is the sentinel, meaning the property is
            // considered unset.
            runtimeEntityType.AddProperty(
                "Disabled",
                typeof(bool),
                propertyInfo: typeof(EntityType).GetProperty("Disabled", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EntityType).GetField("_disabled", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);
            runtimeEntityType.AddProperty(
                "LastModified",
                typeof(DateTime?),
                propertyInfo: typeof(EntityType).GetProperty("LastModified", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EntityType).GetField("_lastModified", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            // Name is captured so the unique index further down can reference it.
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(EntityType).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EntityType).GetField("_name", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // SyncId, like Id and SyncStatus, comes from DataEntity and its lower-case private
            // field, not from EntityType.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // SyncStatus is an enum-typed property with no nullable flag, so the column is
            // required.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is given as the provider value 0 rather than as an enum member. Entity
            // Framework converts it to the matching DataSyncStatus value before comparing.
            syncStatus.SetSentinelFromProviderValue(0);
            runtimeEntityType.AddProperty(
                "Updated",
                typeof(DateTime?),
                propertyInfo: typeof(EntityType).GetProperty("Updated", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EntityType).GetField("_updated", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            // Same backing-field lookup as CreatedById. The variable feeds the last index.
            var updatedById = runtimeEntityType.AddProperty(
                "UpdatedById",
                typeof(long?),
                propertyInfo: typeof(EntityType).GetProperty("UpdatedById", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EntityType).GetField("<UpdatedById>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // Uuid is nullable string data limited to 36 characters.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(EntityType).GetProperty("Uuid", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EntityType).GetField("_uuid", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);

            // The key is built only from id, so Id alone identifies a row. Both foreign key
            // methods later look up this key on the principal side by its Id property.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Registering the key does not make it primary. This call marks it as the primary key.
            runtimeEntityType.SetPrimaryKey(key);

            // A non-unique lookup index on the creator column, which backs the first foreign key.
            var index = runtimeEntityType.AddIndex(
                new[] { createdById });

            // Unique index: two TaskTemplateType rows cannot share the same Name.
            var index0 = runtimeEntityType.AddIndex(
                new[] { name },
                unique: true);

            // Unique index on SyncId, so each row carries a distinct sync identifier.
            var index1 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // A non-unique index on UpdatedById, which backs the second foreign key.
            var index2 = runtimeEntityType.AddIndex(
                new[] { updatedById });

            return runtimeEntityType;
        }

        /// <summary>
        /// Links CreatedById to the principal's Id key. FindProperty and FindKey resolve by name,
        /// so the principal must already have an Id property with a registered key.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SetNull lets deleting the referenced user clear CreatedById instead of deleting the
            // template. This works because CreatedById is a nullable long.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // onDependent places the CreatedBy navigation on the TaskTemplateType side. It is set
            // through the _createdBy field, again bypassing the property.
            var createdBy = declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(EntityType).GetProperty("CreatedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EntityType).GetField("_createdBy", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Mirrors CreateForeignKey1 for the updater column. It must also run after Create, since
        /// it looks up UpdatedById by name.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Deleting the referenced user nulls UpdatedById and leaves the template row in place.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdatedById") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // The UpdatedBy navigation is backed by _updatedBy and typed as User, matching the
            // principal passed in.
            var updatedBy = declaringEntityType.AddNavigation("UpdatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(EntityType).GetProperty("UpdatedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EntityType).GetField("_updatedBy", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// The null function, schema, SQL query and view annotations leave the entity mapped only
        /// to a table, with no explicit schema. The table name is set explicitly to
        /// TaskTemplateType.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "TaskTemplateType");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
