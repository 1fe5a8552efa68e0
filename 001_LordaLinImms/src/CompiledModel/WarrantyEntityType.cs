/*
 * Describes, for Entity Framework Core's runtime model, how a warranty is stored as an owned,
 * one-to-one part of an asset, with its columns mapped to the "Asset" table. Create registers the
 * type with its seven properties, its key and its index. CreateForeignKey1 links it to its owning
 * asset, and CreateForeignKey2 links it to an optional vendor organization. CreateAnnotations sets
 * the relational mapping. The foreign-key methods look up properties by name, so Create must run
 * first on the same RuntimeEntityType.
 */
namespace LordaLin.Imms.CompiledModel
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Immutable;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq.Expressions;
    using System.Numerics;
    using System.Reflection;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Storage;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
    using Microsoft.EntityFrameworkCore.ChangeTracking;
    using Microsoft.EntityFrameworkCore.ValueGeneration;
    [EntityFrameworkInternal]
    public class WarrantyEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The type is registered under a named shared-type entry, so the same Warranty CLR
            // type could also be used by other entries under different names. The propertyCount of
            // 7 matches the seven AddProperty calls below.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Asset.Warranty#Warranty",
                typeof(global::LordaLin.Imms.Data.Entities.Warranty),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyBag: false,
                derivedTypesCount: 0,
                propertyCount: 7,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 1,
                keyCount: 1);

            // AssetId has no CLR property or field, so EF keeps it only in the change tracker as a
            // shadow property. A value of 0 counts as not yet set. Because it is the key, changing
            // it after a save throws.
            var assetId = runtimeEntityType.AddProperty(
                "AssetId",
                typeof(long),
                propertyInfo: null,
                fieldInfo: null,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // A sentinel of false means EF cannot tell an explicit false from an unset value when
            // deciding whether to apply a database default.
            var defined = runtimeEntityType.AddProperty(
                "Defined",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Warranty).GetProperty("Defined", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Warranty).GetField("defined", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: false);

            // Reads and writes go through DateTimeValueConverter, so the stored column value can
            // differ from the CLR DateTime held in the warrantyEnd field.
            var warrantyEnd = runtimeEntityType.AddProperty(
                "WarrantyEnd",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Warranty).GetProperty("WarrantyEnd", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Warranty).GetField("warrantyEnd", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                nullable: true,
                afterSaveBehavior: PropertySaveBehavior.Save,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            var warrantyNotes = runtimeEntityType.AddProperty(
                "WarrantyNotes",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Warranty).GetProperty("WarrantyNotes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Warranty).GetField("warrantyNotes", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                afterSaveBehavior: PropertySaveBehavior.Save,
                nullable: true);

            // The CLR property is WarrantyRMA, but its backing field is warrantyRma. The
            // reflection lookup is case-sensitive, so renaming either member breaks this mapping.
            var warrantyRMA = runtimeEntityType.AddProperty(
                "WarrantyRMA",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Warranty).GetProperty("WarrantyRMA", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Warranty).GetField("warrantyRma", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                afterSaveBehavior: PropertySaveBehavior.Save,
                nullable: true);

            // Uses the same converter as WarrantyEnd, so the start and end dates are stored in the
            // same way.
            var warrantyStart = runtimeEntityType.AddProperty(
                "WarrantyStart",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Warranty).GetProperty("WarrantyStart", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Warranty).GetField("warrantyStart", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                nullable: true,
                afterSaveBehavior: PropertySaveBehavior.Save,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // This is an auto-property, so EF binds to the backing field that the C# compiler
            // creates for it. A null value means the warranty has no vendor.
            var warrantyVendorId = runtimeEntityType.AddProperty(
                "WarrantyVendorId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Warranty).GetProperty("WarrantyVendorId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Warranty).GetField("<WarrantyVendorId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                afterSaveBehavior: PropertySaveBehavior.Save,
                nullable: true);

            // The primary key is the shadow AssetId alone, so each asset row can hold at most one
            // warranty.
            var key = runtimeEntityType.AddKey(
                new[] { assetId });
            runtimeEntityType.SetPrimaryKey(key);

            // The unnamed index on WarrantyVendorId supports the vendor foreign key that
            // CreateForeignKey2 adds.
            var index = runtimeEntityType.AddIndex(
                new[] { warrantyVendorId });

            return runtimeEntityType;
        }

        /// <summary>
        /// Builds the ownership relationship: AssetId must match the principal's Id key, one
        /// warranty per asset, and the warranty is required. Deleting an asset also deletes its
        /// warranty.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // FindProperty and FindKey are followed by the null-forgiving operator, so they assume
            // the AssetId property already exists and the principal has a key on Id.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation is declared on the principal (AssetBase), not on Warranty. With
            // PreferField, EF reads and writes the private warranty field directly. Because
            // eagerLoaded is true, the warranty is loaded whenever its asset is queried.
            principalEntityType.AddNavigation("Warranty",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::LordaLin.Imms.Data.Entities.Warranty),
                typeof(global::LordaLin.Imms.Data.Entities.AssetBase).GetProperty("Warranty", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(global::LordaLin.Imms.Data.Entities.AssetBase).GetField("warranty", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                PropertyAccessMode.PreferField,
                eagerLoaded: true,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Builds an optional many-to-one link from the warranty to an Organization through
        /// WarrantyVendorId. With SetNull, deleting the organization sets the key to null instead
        /// of deleting the warranty.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("WarrantyVendorId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // This navigation sits on the dependent Warranty and is not eager-loaded. The vendor
            // is loaded only when it is included explicitly or reached through lazy loading.
            declaringEntityType.AddNavigation("WarrantyVendor",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Organization),
                typeof(global::LordaLin.Imms.Data.Entities.Warranty).GetProperty("WarrantyVendor", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(global::LordaLin.Imms.Data.Entities.Warranty).GetField("warrantyVendor", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                PropertyAccessMode.PreferField,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Only TableName is given a value. FunctionName, Schema, SqlQuery, ViewName and ViewSchema
        /// are set explicitly to null, so none of those mappings apply.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The warranty's columns live in the "Asset" table, so they are read and written as
            // part of the asset's row.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Asset");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
