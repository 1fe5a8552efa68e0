/*
 * Builds the precompiled Entity Framework Core metadata for the LocationAttributeDouble entity, so
 * EF loads a ready runtime model for it. Create registers the entity with seven scalar properties,
 * a primary key and four indexes. CreateForeignKey1 and CreateForeignKey2 then add the Attribute
 * and Location relationships, and CreateAnnotations maps the entity to its table. The foreign-key
 * methods look properties up by name, so Create must already have run for the declaring type, and
 * each principal type must already have an Id key. The properties are declared on DataEntity,
 * EavValue<double>, EavDouble and the entity class itself, and each is read and written through
 * its backing field.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class LocationAttributeDoubleEntityType
    {
        /// <summary>
        /// The optional baseEntityType is passed straight to AddEntityType, so the caller decides
        /// where this type sits in an inheritance hierarchy.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts size the collections for the members added afterwards: two navigations,
            // Attribute and Location, both added by the foreign-key methods, and four indexes.
            // With this strategy EF relies on the entity's changing and changed notifications
            // rather than scanning for changes, and it still records original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.LocationAttributeDouble",
                typeof(global::LordaLin.Imms.Data.Entities.LocationAttributeDouble),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 7,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id comes from DataEntity through its private id field. A value of 0L is the
            // sentinel, so an entity whose Id is still 0 is treated as new and receives a
            // store-generated key on insert. Changing Id after it has been saved throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // AttributeId is nullable and never generated, so the value in the backing field is
            // written on both insert and update. It feeds the Attribute foreign key and leads the
            // composite index.
            var attributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<double>).GetProperty("AttributeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<double>).GetField("<AttributeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);

            // Unlike the inherited members, LocationId is declared on the entity class itself. It
            // is the column behind the Location foreign key and the single-column index below.
            var locationId = runtimeEntityType.AddProperty(
                "LocationId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.LocationAttributeDouble).GetProperty("LocationId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.LocationAttributeDouble).GetField("<LocationId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);

            // SyncId uses DataEntity's private syncId field and is saved as assigned. Its unique
            // index appears below.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);

            // No save behaviors are given for SyncStatus, so EF's default behaviors apply to it.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is given as the provider-side value 0 and converted back through the
            // property's mapping, so the DataSyncStatus value that is stored as 0 counts as unset.
            syncStatus.SetSentinelFromProviderValue(0);

            // Uuid is stored in a column of at most 36 characters. It is also covered by a unique
            // index below.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<double>).GetProperty("Uuid", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<double>).GetField("_uuid", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                maxLength: 36,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);

            // Value comes from EavDouble's _value field. Its sentinel 0.0 is the default of
            // double.
            var value = runtimeEntityType.AddProperty(
                "Value",
                typeof(double),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavDouble).GetProperty("Value", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavDouble).GetField("_value", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: 0.0);

            var key = runtimeEntityType.AddKey(
                new[] { id });
            // The key is on Id alone, and Id cannot change after save, so an entity's key never
            // moves once stored.
            runtimeEntityType.SetPrimaryKey(key);

            // This index is non-unique because many double values can point at one location.
            var index = runtimeEntityType.AddIndex(
                new[] { locationId });

            // Because this index is unique, a save that would give two rows the same SyncId is
            // rejected by the database.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index1 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // The index columns are ordered AttributeId then Value. It can serve lookups by
            // attribute, or by attribute and value together, but not by value alone.
            var index2 = runtimeEntityType.AddIndex(
                new[] { attributeId, value });

            // At this point the type has no foreign keys or navigations. CreateForeignKey1 and
            // CreateForeignKey2 add them later.
            return runtimeEntityType;
        }

        /// <summary>
        /// This links AttributeId to the principal's Id key with cascade delete, so deleting an
        /// attribute also deletes the double values that reference it.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // Only the dependent-side Attribute navigation is added here. No collection on the
            // attribute side points back to these values.
            var attribute = declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.EavAttribute),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<double>).GetProperty("Attribute", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<double>).GetField("_attribute", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        /// <summary>
        /// This links LocationId to the Location Id key with cascade delete, so removing a location
        /// removes its double values.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LocationId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            var location = declaringEntityType.AddNavigation("Location",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Location),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.LocationAttributeDouble).GetProperty("Location", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.LocationAttributeDouble).GetField("location", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // This relationship is two-way: the principal gets the DoubleFields collection, backed
            // by its doubleFields field, as the inverse of Location.
            var doubleFields = principalEntityType.AddNavigation("DoubleFields",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.LocationAttributeDouble>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Location).GetProperty("DoubleFields", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Location).GetField("doubleFields", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        /// <summary>
        /// The table name is LocationAttributeDouble, and the null schema leaves it in the default
        /// schema. Function, SQL query and view mappings stay null, so the entity maps only to that
        /// table.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "LocationAttributeDouble");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
