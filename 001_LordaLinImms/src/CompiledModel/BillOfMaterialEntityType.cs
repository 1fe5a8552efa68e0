/*
 * Describes the BillOfMaterial entity to Entity Framework Core as a prebuilt runtime model, so the
 * mapping is read from this code rather than worked out by convention at startup. Create registers
 * the entity type, its nine scalar properties, its primary key and four indexes. The three
 * CreateForeignKey methods then link the CreatedById, SrId and UpdatedById columns to the Id key
 * of another entity type passed in by the caller. CreateAnnotations maps the type to the
 * BillOfMaterial table. Create must run on this type, and on each principal type, before its
 * foreign keys are added, because those methods look properties and keys up by name.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ValueGeneration;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class BillOfMaterialEntityType
    {
        /// <summary>
        /// Adds the entity type and its columns to the given model and returns it, so the caller
        /// can later pass it to the foreign key and annotation methods.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // This change tracking strategy needs BillOfMaterial to raise property changing and
            // changed notifications, while EF Core still keeps original values. The counts are
            // declared before anything is added; the nine properties, the single key and the four
            // indexes added below match theirs.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.BillOfMaterial",
                typeof(BillOfMaterial),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 9,
                navigationCount: 5,
                foreignKeyCount: 3,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id and the sync columns are declared on the base type DataEntity. With DeclaredOnly,
            // looking them up on BillOfMaterial would return null, so reflection targets
            // DataEntity. With a sentinel of 0L, an entity whose Id is still 0 counts as new, and
            // the database supplies the value on insert. PropertySaveBehavior.Throw makes EF Core
            // throw if a saved Id is changed.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Field access mode makes EF Core read and write the private field directly, bypassing
            // the property accessors. Stored and loaded values pass through
            // DateTimeValueConverter; Updated below uses the same converter.
            var created = runtimeEntityType.AddProperty(
                "Created",
                typeof(DateTime?),
                propertyInfo: typeof(BillOfMaterial).GetProperty("Created", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillOfMaterial).GetField("created", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // This property has no explicit field, so the mapping binds to the auto-property's
            // compiler-named backing field. SrId and UpdatedById are bound the same way.
            var createdById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                propertyInfo: typeof(BillOfMaterial).GetProperty("CreatedById", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillOfMaterial).GetField("<CreatedById>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var srId = runtimeEntityType.AddProperty(
                "SrId",
                typeof(long?),
                propertyInfo: typeof(BillOfMaterial).GetProperty("SrId", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillOfMaterial).GetField("<SrId>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The nullable enum is stored in the database as a string column, per
            // providerPropertyType.
            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(BillOfMaterialStatus?),
                propertyInfo: typeof(BillOfMaterial).GetProperty("Status", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillOfMaterial).GetField("status", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // SyncStatus is the one non-nullable property apart from Id, so EF Core needs an
            // explicit sentinel to tell an unset value from a real one.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is given as the provider value 0, so a SyncStatus equal to the enum
            // value at 0 is treated as not set.
            syncStatus.SetSentinelFromProviderValue(0);

            var updated = runtimeEntityType.AddProperty(
                "Updated",
                typeof(DateTime?),
                propertyInfo: typeof(BillOfMaterial).GetProperty("Updated", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillOfMaterial).GetField("updated", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            var updatedById = runtimeEntityType.AddProperty(
                "UpdatedById",
                typeof(long?),
                propertyInfo: typeof(BillOfMaterial).GetProperty("UpdatedById", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillOfMaterial).GetField("<UpdatedById>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The primary key is Id alone, and it is the key that the foreign keys of other types
            // resolve when they look up Id.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // CreatedById and UpdatedById get plain indexes, so several bills of material may
            // share the same creator or updater.
            var index = runtimeEntityType.AddIndex(
                new[] { createdById });

            // A unique index on SrId means at most one bill of material can refer to a given SR;
            // this supports the one-to-one relationship in CreateForeignKey2.
            var index0 = runtimeEntityType.AddIndex(
                new[] { srId },
                unique: true);

            // A unique index on SyncId stops two bills of material from carrying the same sync
            // identifier.
            var index1 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index2 = runtimeEntityType.AddIndex(
                new[] { updatedById });

            return runtimeEntityType;
        }

        /// <summary>
        /// Links CreatedById to the principal type's Id key. Both the principal's Id property and
        /// its key must already exist, because they are found by name.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The relationship is optional, so a null CreatedById is allowed. NoAction means
            // deleting the referenced row does not touch this column.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.NoAction,
                required: false);

            // The navigation is added only on the dependent side, so the User type gets no
            // collection back to its bills of material.
            var createdBy = declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(BillOfMaterial).GetProperty("CreatedBy", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillOfMaterial).GetField("createdBy", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links SrId to the principal's Id key as a unique relationship, so each SR pairs with at
        /// most one bill of material.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SetNull means that when the referenced SR is deleted, SrId is cleared instead of the
            // bill of material being deleted.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SrId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: true);

            // Unlike the User links, this relationship has navigations on both ends: Sr here and
            // BillOfMaterial on SR.
            var sr = declaringEntityType.AddNavigation("Sr",
                runtimeForeignKey,
                onDependent: true,
                typeof(SR),
                propertyInfo: typeof(BillOfMaterial).GetProperty("Sr", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillOfMaterial).GetField("sr", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // The inverse navigation is registered on the principal type, so principalEntityType
            // must be the SR entity type for this reflection to find its property and field.
            var billOfMaterial = principalEntityType.AddNavigation("BillOfMaterial",
                runtimeForeignKey,
                onDependent: false,
                typeof(BillOfMaterial),
                propertyInfo: typeof(SR).GetProperty("BillOfMaterial", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SR).GetField("billOfMaterial", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Follows the same pattern as CreatedById: optional, no action on delete, and only a
            // dependent-side UpdatedBy navigation.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.NoAction,
                required: false);

            var updatedBy = declaringEntityType.AddNavigation("UpdatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(BillOfMaterial).GetProperty("UpdatedBy", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillOfMaterial).GetField("updatedBy", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping of the entity type.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null function, schema, SQL query and view entries leave the type mapped only to
            // a table in the default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Queries and updates for this type target the BillOfMaterial table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "BillOfMaterial");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
