/*
 * Builds the EF Core runtime metadata for the SRLinkType entity: its sixteen mapped properties,
 * its primary key, five indexes, two optional links to User and its relational table annotations.
 * Create must run first, because CreateForeignKey1 and CreateForeignKey2 look up properties that
 * Create has already added to the declaring type. Those two methods also need the principal type
 * to already carry a key on its own Id property. Property accessors come from reflection over
 * three classes, DataEntity, EntityLinkType and SRLinkType itself, and each class is asked only
 * for members it declares. CreateAnnotations works on the same RuntimeEntityType that Create
 * returns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Diagnostics;
using System;
using System.Reflection;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Holds only static builders and keeps no state, so each method acts only on the model objects
    /// passed in.
    /// </summary>
    [EntityFrameworkInternal]
    public class SRLinkTypeEntityType
    {
        /// <summary>
        /// Registers the entity type in model and fills it. baseEntityType stays null unless a
        /// caller supplies a parent type. The counts given to AddEntityType match the members added
        /// here and in the two foreign-key methods: 16 properties, 2 navigations, 2 foreign keys, 5
        /// indexes and 1 key.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // With this change-tracking strategy, EF Core relies on the entity raising
            // property-changing and property-changed notifications instead of comparing snapshots,
            // and it still keeps original values. sharedClrType false ties the SRLinkType class to
            // this single entity type.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRLinkType",
                typeof(global::LordaLin.Imms.Data.Entities.SRLinkType),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyCount: 16,
                navigationCount: 2,
                complexPropertyCount: 0,
                foreignKeyCount: 2,
                unnamedIndexCount: 5,
                keyCount: 1);

            // Id is declared on DataEntity and read through its private id field. The store
            // generates it on insert, and 0 is the sentinel, so a new entity whose Id is 0 counts
            // as unset and receives a generated key. Throw makes any change to Id after it has
            // been saved an error.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: false,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);
            // Created, LastModified and Updated each pass through a DateTimeValueConverter between
            // the entity and the database.
            var created = runtimeEntityType.AddProperty(
                "Created",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetProperty("Created", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetField("_created", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            // CreatedById and UpdatedById are auto-implemented properties, so their field names
            // are the hidden backing-field names C# gives them. Renaming either property changes
            // the name this lookup needs. Both are nullable because the User links they hold are
            // optional.
            var createdById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetProperty("CreatedById", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetField("<CreatedById>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            // Description is limited to 4000 characters, and Uuid further down is limited to 36.
            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetProperty("Description", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetField("_description", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 4000);
            // Directed and Disabled are non-nullable bools whose sentinel is false, so false is
            // the value EF Core treats as not yet set.
            runtimeEntityType.AddProperty(
                "Directed",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetProperty("Directed", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetField("_directed", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);
            runtimeEntityType.AddProperty(
                "Disabled",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetProperty("Disabled", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetField("_disabled", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);
            runtimeEntityType.AddProperty(
                "FromLabel",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetProperty("FromLabel", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetField("_fromLabel", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            var lastModified = runtimeEntityType.AddProperty(
                "LastModified",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetProperty("LastModified", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetField("_lastModified", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetField("_name", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            // Order is the only property declared on SRLinkType itself, backed by its private
            // order field. The shared link-type columns come from EntityLinkType, and Id, SyncId
            // and SyncStatus come from DataEntity. Every lookup uses DeclaredOnly, so moving a
            // member to another class in the hierarchy makes GetProperty or GetField return null
            // here.
            runtimeEntityType.AddProperty(
                "Order",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRLinkType).GetProperty("Order", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRLinkType).GetField("order", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            // SyncId gets a unique index below, like Name and Uuid.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            // The sentinel for SyncStatus is given as the database-side value 0 and converted to
            // the DataSyncStatus type, instead of being written as an enum member.
            runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)).SetSentinelFromProviderValue(0);
            runtimeEntityType.AddProperty(
                "ToLabel",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetProperty("ToLabel", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetField("_toLabel", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            var updated = runtimeEntityType.AddProperty(
                "Updated",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetProperty("Updated", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetField("_updated", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            var updatedById = runtimeEntityType.AddProperty(
                "UpdatedById",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetProperty("UpdatedById", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetField("<UpdatedById>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetProperty("Uuid", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetField("_uuid", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 36,
                nullable: true);

            // The only key is Id by itself, and it becomes the primary key. The foreign-key
            // methods find the User key the same way, through its Id property.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            // Of the five indexes, CreatedById and UpdatedById are plain lookup indexes for the
            // two User links. Name, SyncId and Uuid are declared unique.
            var index = runtimeEntityType.AddIndex(
                new[] { createdById });

            var index0 = runtimeEntityType.AddIndex(
                new[] { name },
                unique: true);

            var index1 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index2 = runtimeEntityType.AddIndex(
                new[] { updatedById });

            var index3 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links CreatedById to the principal's Id key and adds the CreatedBy navigation on this
        /// side. Both lookups must succeed, because the null-forgiving operators only silence
        /// warnings and a failed lookup would pass null into AddForeignKey. With SetNull and
        /// required false, deleting a User makes EF Core set CreatedById to null on tracked
        /// dependents instead of deleting them. Because unique is false, many link types may share
        /// one creator.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                required: false,
                requiredDependent: false,
                ownership: false,
                unique: false);

            // The navigation is typed as User and read and written through EntityLinkType's
            // CreatedBy property and its _createdBy field. onDependent true places it on this
            // entity rather than on User.
            var createdBy = declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetProperty("CreatedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetField("_createdBy", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        /// <summary>
        /// Follows the same steps as CreateForeignKey1, this time for UpdatedById and the UpdatedBy
        /// navigation backed by _updatedBy. The two foreign keys are separate, so the same User may
        /// appear in both columns of one row.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                required: false,
                requiredDependent: false,
                ownership: false,
                unique: false);

            var updatedBy = declaringEntityType.AddNavigation("UpdatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetProperty("UpdatedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLinkType).GetField("_updatedBy", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to a table named SRLinkType with no explicit schema. The null function,
        /// SQL query and view annotations mean it is not mapped to a database function, a raw SQL
        /// query or a view. Call it with the entity type that Create returned.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "SRLinkType");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
