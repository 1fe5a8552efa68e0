/*
 * Builds the Entity Framework Core runtime description of the TaskStatusReason entity by hand.
 * Create adds the entity type to a RuntimeModel with its eleven scalar properties, primary key and
 * four indexes. CreateForeignKey1 and CreateForeignKey2 then tie CreatedById and UpdatedById to a
 * principal entity type and add the CreatedBy and UpdatedBy navigations of type User.
 * CreateAnnotations maps the type to its table. The foreign-key methods look properties up by
 * name, so Create must have run on the declaring type first, and the principal must already have
 * its Id key.
 */
using System;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// The class has only static methods and no state, so every call changes just the model or
    /// entity type passed in.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class TaskStatusReasonEntityType
    {
        /// <summary>
        /// The counts given to AddEntityType size the type up front and agree with what is added
        /// later: 11 properties and 1 key and 4 unnamed indexes here, plus 2 foreign keys and 2
        /// navigations from the two foreign-key methods. Keep them in step when a property, index
        /// or relation is added or removed.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // With this strategy the change tracker relies on the entity raising property-changing
            // and property-changed notifications instead of comparing snapshots, while still
            // keeping original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.TaskStatusReason",
                typeof(TaskStatusReason),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 11,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                namedIndexCount: 0,
                keyCount: 1,
                triggerCount: 0);

            // Id and its field id live on DataEntity, so the DeclaredOnly lookups target the base
            // type and not TaskStatusReason. The store assigns the value on insert, 0 is the
            // sentinel meaning not yet assigned, and changing Id after it has been saved throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Created, LastModified and Updated all pass through a DateTimeValueConverter between
            // the entity and the store, so any change to that converter affects all three columns.
            var created = runtimeEntityType.AddProperty(
                "Created",
                typeof(DateTime?),
                propertyInfo: typeof(TaskStatusReason).GetProperty("Created", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(TaskStatusReason).GetField("created", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // Unlike Created, this property is bound to the auto-property backing field named
            // <CreatedById>k__BackingField. It is the foreign-key column that CreateForeignKey1
            // links to the principal's Id.
            var createdById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                propertyInfo: typeof(TaskStatusReason).GetProperty("CreatedById", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(TaskStatusReason).GetField("<CreatedById>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Disabled is not nullable, and false is its sentinel, the value EF treats as not set.
            var disabled = runtimeEntityType.AddProperty(
                "Disabled",
                typeof(bool),
                propertyInfo: typeof(TaskStatusReason).GetProperty("Disabled", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(TaskStatusReason).GetField("disabled", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            var lastModified = runtimeEntityType.AddProperty(
                "LastModified",
                typeof(DateTime?),
                propertyInfo: typeof(TaskStatusReason).GetProperty("LastModified", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(TaskStatusReason).GetField("lastModified", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // Name is nullable at the column level. It is the only column of the unique index0
            // added below.
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(TaskStatusReason).GetProperty("Name", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(TaskStatusReason).GetField("name", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The CLR type is the nullable TaskStatus enum, but the provider type is string, so
            // the status is stored as text. Renaming an enum member therefore changes what is
            // written and how existing rows are read back.
            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(global::LordaLin.Imms.Client.TaskStatus?),
                propertyInfo: typeof(TaskStatusReason).GetProperty("Status", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(TaskStatusReason).GetField("status", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // SyncId, like Id and SyncStatus, is declared on DataEntity. It is the column of the
            // unique index1 below.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is set from the store-side value 0 instead of a CLR value. Whichever
            // DataSyncStatus value converts to 0 counts as not set.
            syncStatus.SetSentinelFromProviderValue(0);

            var updated = runtimeEntityType.AddProperty(
                "Updated",
                typeof(DateTime?),
                propertyInfo: typeof(TaskStatusReason).GetProperty("Updated", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(TaskStatusReason).GetField("updated", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            var updatedById = runtimeEntityType.AddProperty(
                "UpdatedById",
                typeof(long?),
                propertyInfo: typeof(TaskStatusReason).GetProperty("UpdatedById", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(TaskStatusReason).GetField("<UpdatedById>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The primary key is the single Id column. Both foreign-key methods find the
            // principal's key the same way, through its Id property.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // A non-unique index on CreatedById, the column of the CreatedBy relation; index2 does
            // the same for UpdatedById.
            var index = runtimeEntityType.AddIndex(
                new[] { createdById });

            var index0 = runtimeEntityType.AddIndex(
                new[] { name },
                unique: true);

            // SyncId gets a unique index, so no two rows may carry the same non-null SyncId.
            var index1 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index2 = runtimeEntityType.AddIndex(
                new[] { updatedById });

            return runtimeEntityType;
        }

        /// <summary>
        /// Links CreatedById to the principal's Id key. The ! operators require FindProperty and
        /// FindKey to succeed, which holds only after Create has added CreatedById and the
        /// principal has its Id key. With SetNull, deleting the referenced row clears CreatedById
        /// instead of deleting this row, and required false lets the column stay null.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById")! }, principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                required: false);

            // onDependent true places the CreatedBy reference on this entity, the side that holds
            // the foreign key. No inverse navigation is added on the principal. The navigation is
            // read and written through the createdBy field.
            var createdBy = declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(TaskStatusReason).GetProperty("CreatedBy", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(TaskStatusReason).GetField("createdBy", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Mirrors CreateForeignKey1 for UpdatedById and the UpdatedBy navigation, with the same
        /// SetNull delete rule and optional relation.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdatedById")! }, principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                required: false);

            var updatedBy = declaringEntityType.AddNavigation("UpdatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(TaskStatusReason).GetProperty("UpdatedBy", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(TaskStatusReason).GetField("updatedBy", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to the table TaskStatusReason with no schema. Function, SQL query and
        /// view mappings are set to null, so the type is mapped to that table alone.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "TaskStatusReason");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
