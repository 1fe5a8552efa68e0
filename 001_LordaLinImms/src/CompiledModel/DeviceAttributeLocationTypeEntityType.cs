/*
 * Builds the Entity Framework Core runtime metadata for DeviceAttributeLocationType, which joins
 * an attribute to a location type. Create registers the entity with six scalar properties, a
 * primary key on Id and one index per foreign-key column. CreateForeignKey1 and CreateForeignKey2
 * then attach the relationships and their navigations. CreateAnnotations maps the entity to its
 * table. The foreign-key methods find properties and keys by name, so Create must already have run
 * for both the dependent and the principal entity types.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class DeviceAttributeLocationTypeEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts pre-size the entity and match what this class adds: six properties, two
            // foreign keys, two indexes, one key, and the Attribute and LocationType navigations
            // declared on this type. The notification strategy relies on the entity raising
            // property-changing and property-changed events rather than on snapshot comparison.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DeviceAttributeLocationType",
                typeof(DeviceAttributeLocationType),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyCount: 6,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id lives on the DataEntity base and is read through its private field. An Id of 0L
            // counts as unset, so the store generates the value on insert. Changing Id after it
            // has been saved makes EF throw.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // AttributeId comes from the EavAttributeCondition base. Because it is nullable, the
            // link to an attribute is optional.
            var attributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(EavAttributeCondition).GetProperty("AttributeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavAttributeCondition).GetField("<AttributeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var locationTypeId = runtimeEntityType.AddProperty(
                "LocationTypeId",
                typeof(long?),
                propertyInfo: typeof(DeviceAttributeLocationType).GetProperty("LocationTypeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceAttributeLocationType).GetField("<LocationTypeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The enum value that converts to 0 in the store becomes the sentinel, so EF treats
            // that status as not explicitly set.
            syncStatus.SetSentinelFromProviderValue(0);

            // WidgetOrder is read and written through the _widgetOrder field, bypassing the
            // property accessors. A value of 0 is its unset sentinel.
            var widgetOrder = runtimeEntityType.AddProperty(
                "WidgetOrder",
                typeof(int),
                propertyInfo: typeof(EavAttributeCondition).GetProperty("WidgetOrder", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavAttributeCondition).GetField("_widgetOrder", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0);

            // The single-column key on Id is the only key this entity has, and the principal side
            // of the foreign-key methods looks up its Id key the same way.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Each foreign-key column gets its own non-unique index, so lookups by attribute or by
            // location type do not scan the table.
            var index = runtimeEntityType.AddIndex(
                new[] { attributeId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { locationTypeId });

            return runtimeEntityType;
        }

        /// <summary>
        /// Links AttributeId to the principal's Id key and adds navigations on both ends. Unlike
        /// CreateForeignKey2, no delete behavior is passed here, so the default applies.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // FindProperty and FindKey resolve by name, so both entity types must already hold
            // these properties and the principal its Id key.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { (RuntimeProperty)declaringEntityType.FindProperty("AttributeId") },
                principalEntityType.FindKey(new[] { (RuntimeProperty)principalEntityType.FindProperty("Id") }), principalEntityType);

            // The dependent-side navigation Attribute is typed as EavAttribute and is backed by
            // the _attribute field of the base class.
            var attribute = declaringEntityType.AddNavigation("Attribute", runtimeForeignKey, onDependent: true, typeof(EavAttribute),
                typeof(EavAttributeCondition).GetProperty("Attribute", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(EavAttributeCondition).GetField("_attribute", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // The inverse collection is added to the principal entity type. It is typed as a
            // collection of this entity and is backed by DeviceAttribute's locationTypes field.
            var locationTypes = principalEntityType.AddNavigation("LocationTypes", runtimeForeignKey, onDependent: false, typeof(ICollection<DeviceAttributeLocationType>),
                typeof(DeviceAttribute).GetProperty("LocationTypes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(DeviceAttribute).GetField("locationTypes", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // With Cascade, deleting a location type also deletes every row that refers to it
            // through LocationTypeId.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { (RuntimeProperty)declaringEntityType.FindProperty("LocationTypeId") },
                principalEntityType.FindKey(new[] { (RuntimeProperty)principalEntityType.FindProperty("Id") }), principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // Only the dependent side gets a navigation here. No collection is added on the
            // principal, so a location type cannot navigate back to these rows.
            var locationType = declaringEntityType.AddNavigation("LocationType", runtimeForeignKey, onDependent: true, typeof(LocationType),
                typeof(DeviceAttributeLocationType).GetProperty("LocationType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(DeviceAttributeLocationType).GetField("locationType", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null function, schema, SQL query and view annotations mean the entity is not mapped
            // to a function, view or raw query, and it uses the default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows are stored in the DeviceAttributeLocationType table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "DeviceAttributeLocationType");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
