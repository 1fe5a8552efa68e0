/*
 * Describes the LocationAttributeString entity to Entity Framework Core's prebuilt runtime model,
 * so its mapping is read from this code at startup instead of being worked out by convention.
 * Create must run first: it registers the seven scalar properties, the Id primary key and four
 * indexes. CreateForeignKey1 and CreateForeignKey2 can run only after that, and only once the
 * principal entity types already have their Id keys, because they look up AttributeId, LocationId
 * and Id by name. CreateAnnotations then maps the type to its table. Each property and navigation
 * is read and written through a named backing field.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.ChangeTracking;
namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Holds static builders that a model-building routine calls in order: entity type, then
    /// foreign keys, then annotations.
    /// </summary>
    [EntityFrameworkInternal]
    public class LocationAttributeStringEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts size the runtime type's member storage in advance and must match the Add
            // calls below: seven properties, two navigations on this side (StringFields belongs to
            // Location), two foreign keys, four indexes and one key. The change tracking strategy
            // makes EF Core depend on the entity raising property-changing and property-changed
            // notifications instead of comparing snapshots.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.LocationAttributeString",
                typeof(global::LordaLin.Imms.Data.Entities.LocationAttributeString),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyCount: 7,
                navigationCount: 2,
                complexPropertyCount: 0,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id is declared on the DataEntity base class. Because DeclaredOnly is used, each
            // lookup must name the class that actually declares the member, which is why the
            // owning type differs from property to property. A value equal to the 0L sentinel
            // counts as unset, so the database generates the key on insert. Changing Id after it
            // has been saved throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Declared on the closed generic base EavValue<string>, so reflection reads the
            // compiler-named auto-property backing field of that base. Null means no attribute is
            // linked.
            var attributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<string>).GetProperty("AttributeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<string>).GetField("<AttributeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The foreign key column for the owning Location, declared on the entity class itself.
            var locationId = runtimeEntityType.AddProperty(
                "LocationId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.LocationAttributeString).GetProperty("LocationId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.LocationAttributeString).GetField("<LocationId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // SyncId gets a unique index further down, so two rows may not share a non-null value.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // Turns the provider value 0 into the CLR sentinel through the property's value
            // mapping. EF Core then treats that status value as not explicitly set.
            syncStatus.SetSentinelFromProviderValue(0);

            // Limited to 36 characters and covered by a unique index below.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<string>).GetProperty("Uuid", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<string>).GetField("_uuid", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);

            // Value comes from EavString, an intermediate class between EavValue<string> and this
            // entity, and is the only column holding the attribute's actual text.
            var value = runtimeEntityType.AddProperty(
                "Value",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavString).GetProperty("Value", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavString).GetField("_value", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 10485760);

            // A single-column key on Id. SetPrimaryKey then makes it the key that inserts, updates
            // and the foreign keys in this file resolve against.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // These two non-unique indexes cover the two foreign key columns, which supports
            // lookups by attribute and by location.
            var index = runtimeEntityType.AddIndex(
                new[] { attributeId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { locationId });

            // The unique indexes on SyncId and Uuid finish the four counted indexes declared in
            // AddEntityType.
            var index1 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index2 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links AttributeId to the principal's Id key. The null-forgiving operators assume Create
        /// has already added AttributeId and that the principal has a key on Id. Because of cascade
        /// delete, removing an attribute removes its string values.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // Only the dependent side gets a navigation, so an attribute exposes no collection of
            // these values in this model.
            var attribute = declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.EavAttribute),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<string>).GetProperty("Attribute", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<string>).GetField("_attribute", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links LocationId to Location's Id with cascade delete, so deleting a location deletes
        /// its string attribute rows.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LocationId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // This is the inverse collection, added to the principal Location type and backed by
            // its stringFields field. When EF Core fixes up a loaded row, it appears both here and
            // in the row's Location reference.
            var locationAttributeStrings = principalEntityType.AddNavigation("StringFields",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<global::LordaLin.Imms.Data.Entities.LocationAttributeString>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Location).GetProperty("StringFields", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Location).GetField("stringFields", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // This reference navigation lives on the dependent side and shares runtimeForeignKey
            // with StringFields, which pairs the two as the two ends of one relationship.
            var location = declaringEntityType.AddNavigation("Location",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Location),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.LocationAttributeString).GetProperty("Location", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.LocationAttributeString).GetField("location", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to the LocationAttributeString table. The null schema, view, function
        /// and SQL query annotations leave it on a plain table in the default schema.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "LocationAttributeString");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
