#pragma warning disable 219, 612, 618
#nullable disable

using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// EF Core's analyzers warn when code outside EF Core uses a member carrying this attribute.
    /// </summary>
    [EntityFrameworkInternal]
    public class AssetModelEntityType
    {
        /// <summary>
        /// Adds the entity type to the model, then its properties, key and indexes, and returns it
        /// so the caller can pass it to the foreign-key and annotation methods below. With the
        /// default null for baseEntityType the type is added with no EF base type. Members declared
        /// on DataEntity and SKU are therefore mapped directly as properties of this type.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts give the expected sizes of the type's collections and correspond to what
            // follows: 28 AddProperty calls, 9 AddIndex calls, 1 key, and the 4 foreign keys made
            // by CreateForeignKey1 through CreateForeignKey4, so they should be kept in step when
            // members are added or removed. This change-tracking strategy makes EF rely on the
            // entity raising INotifyPropertyChanging and INotifyPropertyChanged rather than on
            // snapshot comparison, while still keeping original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetModel",
                typeof(global::LordaLin.Imms.Data.Entities.AssetModel),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 28,
                navigationCount: 18,
                complexPropertyCount: 0,
                foreignKeyCount: 4,
                unnamedIndexCount: 9,
                keyCount: 1);

            // Id is declared on DataEntity and read through that class's private field id. With
            // ValueGenerated.OnAdd and a sentinel of 0L, an entity added with Id 0 gets its key
            // from the store on insert, while a non-zero Id is sent as given.
            // PropertySaveBehavior.Throw makes SaveChanges throw if Id is changed after the row
            // has been saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // The field name is that of the auto-property's backing field, so renaming the
            // ClearName property changes both strings here. PropertyAccessMode.Field makes EF read
            // and write the field directly, so any logic in the property's getter or setter is
            // bypassed when entities are loaded or saved; the same holds for every property below.
            var clearName = runtimeEntityType.AddProperty(
                "ClearName",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetProperty("ClearName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetField("<ClearName>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Created and the other DateTime? properties here (EndOfSales, EndOfSupport,
            // LastModified, Since and Updated) each get their own DateTimeValueConverter instance,
            // so whatever that converter does to values on their way to and from the column
            // applies to all six alike.
            var createdUTC = runtimeEntityType.AddProperty(
                "Created",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetProperty("Created", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetField("<Created>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // CreatedById is the column CreateForeignKey1 finds by this exact name. It is
            // nullable, which fits the optional relationship and the SetNull delete behaviour set
            // there, and it has its own non-unique index below.
            var createdById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetProperty("CreatedById", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetField("<CreatedById>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Description and Uuid are the only string properties here that are given a maximum
            // length; the others have none set.
            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetProperty("Description", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetField("<Description>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                maxLength: 8000,
                nullable: true);

            // Disabled is a non-nullable bool whose sentinel is false, so false is the value EF
            // treats as not set. This only changes insert behaviour when a database default
            // applies to the column.
            var disabled = runtimeEntityType.AddProperty(
                "Disabled",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetProperty("Disabled", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetField("<Disabled>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            var endOfSalesUTC = runtimeEntityType.AddProperty(
                "EndOfSales",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetProperty("EndOfSales", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetField("<EndOfSales>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            var endOfSupportUTC = runtimeEntityType.AddProperty(
                "EndOfSupport",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetProperty("EndOfSupport", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetField("<EndOfSupport>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            var lastModifiedUTC = runtimeEntityType.AddProperty(
                "LastModified",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetProperty("LastModified", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetField("<LastModified>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // ManufacturerId is the foreign key for CreateForeignKey2 and the leading column of
            // the three composite unique indexes below, so it is kept in a local.
            var manufacturerId = runtimeEntityType.AddProperty(
                "ManufacturerId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetProperty("ManufacturerId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetField("<ManufacturerId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Name is the second column of the unique index on (ManufacturerId, Name).
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetField("<Name>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // PerSKUAmount is declared on SKU, not on AssetModel. Because DeclaredOnly limits
            // GetProperty and GetField to the exact type named, these lookups must name SKU;
            // asking AssetModel would find nothing. The result is not stored since no key, index
            // or foreign key uses it.
            runtimeEntityType.AddProperty(
                "PerSKUAmount",
                typeof(decimal?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SKU).GetProperty("PerSKUAmount", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SKU).GetField("_perSKUAmount", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // providerPropertyType string means the column holds a string form of the MeasureUnit
            // value rather than its number, and the null sentinel marks an absent unit as not set.
            runtimeEntityType.AddProperty(
                "PerSKUUnits",
                typeof(global::LordaLin.Imms.Client.MeasureUnit?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SKU).GetProperty("PerSKUUnits", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SKU).GetField("_perSKUUnits", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string),
                sentinel: null);

            runtimeEntityType.AddProperty(
                "ServiceLifetime",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetProperty("ServiceLifetime", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetField("<ServiceLifetime>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var sinceUTC = runtimeEntityType.AddProperty(
                "Since",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetProperty("Since", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetField("<Since>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // SkuMeasureCategory, like SkuType below, is an enum stored as a string in its column,
            // so changing how those enums are written as text changes what is read back from
            // existing rows.
            runtimeEntityType.AddProperty(
                "SkuMeasureCategory",
                typeof(global::LordaLin.Imms.Client.MeasureCategory?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SKU).GetProperty("SkuMeasureCategory", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SKU).GetField("_skuMeasureCategory", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // SkuNumber is kept in a local because it is the second column of the unique index on
            // (ManufacturerId, SkuNumber).
            var skuNumber = runtimeEntityType.AddProperty(
                "SkuNumber",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SKU).GetProperty("SkuNumber", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SKU).GetField("_skuNumber", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            runtimeEntityType.AddProperty(
                "SkuType",
                typeof(global::LordaLin.Imms.Client.SKUType?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SKU).GetProperty("SkuType", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SKU).GetField("_skuType", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // SyncId comes from DataEntity's private field syncId. It is nullable and has a unique
            // index below.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // SyncStatus is the only non-nullable enum here, and unlike the enums above it is
            // given no provider type in this call.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is given as the provider value 0 and converted back through the
            // property's mapping, so whichever DataSyncStatus value is stored as 0 counts as not
            // set. This call must follow AddProperty because it works on the returned property.
            syncStatus.SetSentinelFromProviderValue((object)0);

            // TypeId is the foreign key for CreateForeignKey3 and has its own non-unique index.
            var typeId = runtimeEntityType.AddProperty(
                "TypeId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetProperty("TypeId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetField("<TypeId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Upc is the second column of the unique index on (ManufacturerId, Upc).
            var upc = runtimeEntityType.AddProperty(
                "Upc",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SKU).GetProperty("Upc", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SKU).GetField("_upc", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // UpdateNotes has no maximum length and no index, and the returned property is not
            // kept.
            runtimeEntityType.AddProperty(
                "UpdateNotes",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetProperty("UpdateNotes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetField("<UpdateNotes>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var updatedUTC = runtimeEntityType.AddProperty(
                "Updated",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetProperty("Updated", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetField("<Updated>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // UpdatedById is the foreign key for CreateForeignKey4 and has its own non-unique
            // index.
            var updatedById = runtimeEntityType.AddProperty(
                "UpdatedById",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetProperty("UpdatedById", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetField("<UpdatedById>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            runtimeEntityType.AddProperty(
                "UsefulLifetime",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetProperty("UsefulLifetime", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetField("<UsefulLifetime>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Uuid has a maximum length of 36 and a unique index of its own that does not involve
            // ManufacturerId, so two rows may not share a Uuid value even under different
            // manufacturers.
            var uuId = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetProperty("Uuid", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetField("<Uuid>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                maxLength: 36,
                nullable: true);

            runtimeEntityType.AddProperty(
                "Warranty",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetProperty("Warranty", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetField("<Warranty>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The key covers Id alone. AddKey creates it and SetPrimaryKey makes it the primary
            // key; the foreign-key methods below locate their principal types' keys the same way,
            // through FindKey on an "Id" property.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The indexes on ClearName, CreatedById, TypeId and UpdatedById are not unique, so
            // repeated values are allowed in those columns.
            var index = runtimeEntityType.AddIndex(
                new[] { clearName });

            var index0 = runtimeEntityType.AddIndex(
                new[] { createdById });

            // No two AssetModel rows may share a SyncId value.
            var index1 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index2 = runtimeEntityType.AddIndex(
                new[] { typeId });

            var index3 = runtimeEntityType.AddIndex(
                new[] { updatedById });

            var index4 = runtimeEntityType.AddIndex(
                new[] { uuId },
                unique: true);

            // Only the pair has to be unique. For example, ManufacturerId 5 with Name "A" and
            // ManufacturerId 6 with Name "A" can both exist, but a second row with 5 and "A"
            // violates the index. The two indexes that follow apply the same rule to SkuNumber and
            // to Upc.
            var index5 = runtimeEntityType.AddIndex(
                new[] { manufacturerId, name },
                unique: true);

            var index6 = runtimeEntityType.AddIndex(
                new[] { manufacturerId, skuNumber },
                unique: true);

            var index7 = runtimeEntityType.AddIndex(
                new[] { manufacturerId, upc },
                unique: true);

            // The returned type is what the CreateForeignKey methods receive as
            // declaringEntityType and what CreateAnnotations receives.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links CreatedById to the principal type's Id key. With unique false, many AssetModel
        /// rows can point at one principal; with required false, CreatedById may be null.
        /// DeleteBehavior.SetNull makes deleting the principal clear CreatedById on dependent rows
        /// instead of deleting them.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: false,
                required: false);

            // The navigation is added only on the dependent side and is typed User. This method
            // adds no navigation on the principal side, so the principal has no collection tied to
            // this key.
            declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetProperty("CreatedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetField("<CreatedBy>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// ManufacturerId is optional, yet DeleteBehavior.Cascade means deleting the principal also
        /// deletes the AssetModel rows that point at it; rows with a null ManufacturerId are not
        /// affected.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ManufacturerId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false,
                required: false);

            declaringEntityType.AddNavigation("Manufacturer",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Organization),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetProperty("Manufacturer", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetField("<Manufacturer>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // Both navigations share runtimeForeignKey, so EF's relationship fixup keeps
            // Manufacturer on the model and the AssetModels collection on the Organization in
            // step. The collection is accessed through Organization's private field assetModels.
            principalEntityType.AddNavigation("AssetModels",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<global::LordaLin.Imms.Data.Entities.AssetModel>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Organization).GetProperty("AssetModels", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Organization).GetField("assetModels", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// TypeId links to the principal's Id key with DeleteBehavior.Cascade, so deleting the
        /// principal deletes the AssetModel rows that reference it. Only the dependent-side Type
        /// navigation, typed AssetType, is added here.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TypeId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false,
                required: false);

            declaringEntityType.AddNavigation("Type",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.AssetType),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetProperty("Type", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetField("<Type>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// UpdatedById mirrors CreateForeignKey1: optional, many rows per principal, SetNull on
        /// delete, with only the dependent-side UpdatedBy navigation typed User.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdatedById") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: false,
                required: false);

            declaringEntityType.AddNavigation("UpdatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetProperty("UpdatedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetField("<UpdatedBy>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the type to the table named AssetModel. Null schema values leave the provider's
        /// default schema in effect, and null function, SQL query and view entries mean the type is
        /// mapped to that table only.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssetModel");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
