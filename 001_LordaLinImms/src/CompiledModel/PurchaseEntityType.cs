/*
 * Builds the runtime metadata for the Purchase entity: an owned type stored in the "Asset" table
 * and keyed by its owner's AssetId, with an optional link to a vendor Organization. Create must
 * run first, because both foreign key methods look up properties that it adds, such as AssetId and
 * PurchaseVendorId. CreateForeignKey1 and CreateForeignKey2 also need the principal types already
 * built with an "Id" key. CreateAnnotations then maps the type to its table.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.ValueGeneration;
using Microsoft.EntityFrameworkCore.Infrastructure.Internal;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Metadata.Conventions.Infrastructure;
using Microsoft.EntityFrameworkCore.Query.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Internal;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class PurchaseEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The "#Purchase" name with sharedClrType lets the Purchase CLR type be registered
            // under this owner-specific entity name. The property, foreign key, key and index
            // counts match what is added here and in the two foreign key methods, so keep them in
            // sync when adding members. This change-tracking strategy needs Purchase to raise both
            // property-changing and property-changed notifications, while original values are
            // still snapshotted.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Asset.Purchase#Purchase",
                typeof(Purchase),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 6,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 1,
                keyCount: 1);

            // AssetId has no CLR property or field, so it is a shadow property that exists only in
            // the model. Throw after save means changing it on a saved entity fails, and the
            // sentinel 0L counts as "not set".
            var AssetId = runtimeEntityType.AddProperty(
                "AssetId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.PreferField,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // The flag is never store-generated, and false is its unset sentinel, so an explicit
            // false is treated like a default value.
            var Defined = runtimeEntityType.AddProperty(
                "Defined",
                typeof(bool),
                propertyInfo: typeof(Purchase).GetProperty("Defined", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Purchase).GetField("_defined", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                valueGenerated: ValueGenerated.Never,
                sentinel: false);

            // Nullable date whose values pass through DateTimeValueConverter on every read and
            // write.
            var PurchaseDate = runtimeEntityType.AddProperty(
                "PurchaseDate",
                typeof(DateTime?),
                propertyInfo: typeof(Purchase).GetProperty("PurchaseDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Purchase).GetField("_purchaseDate", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // Free-text notes, backed by the _purchaseNotes field and allowed to be null.
            runtimeEntityType.AddProperty(
                "PurchaseNotes",
                typeof(string),
                propertyInfo: typeof(Purchase).GetProperty("PurchaseNotes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Purchase).GetField("_purchaseNotes", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);

            runtimeEntityType.AddProperty(
                "PurchaseOrder",
                typeof(string),
                propertyInfo: typeof(Purchase).GetProperty("PurchaseOrder", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Purchase).GetField("_purchaseOrder", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);

            // The compiler-generated auto-property backing field is named explicitly so field
            // access works. Null means the purchase has no vendor.
            var PurchaseVendorId = runtimeEntityType.AddProperty(
                "PurchaseVendorId",
                typeof(long?),
                propertyInfo: typeof(Purchase).GetProperty("PurchaseVendorId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Purchase).GetField("<PurchaseVendorId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                nullable: true);

            // The primary key is the same column as the foreign key to the owner, which makes the
            // relationship strictly one-to-one.
            var key = runtimeEntityType.AddKey(
                new[] { AssetId });
            runtimeEntityType.SetPrimaryKey(key);

            // Indexes the vendor foreign key so lookups and SetNull updates on vendor deletion can
            // find matching rows.
            var index = runtimeEntityType.AddIndex(
                new[] { PurchaseVendorId });

            return runtimeEntityType;
        }

        /// <summary>
        /// The ! operators only silence null warnings, so the principal must already define an "Id"
        /// property with a key on it. Cascade, unique, required and ownership together mean each
        /// asset owns at most one purchase, and deleting the asset removes it.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation lives on the owner (onDependent false) through AssetBase's "purchase"
            // field. Being eager loaded, it comes back with every asset query without an Include.
            var purchase = principalEntityType.AddNavigation("Purchase",
                runtimeForeignKey,
                onDependent: false,
                typeof(Purchase),
                propertyInfo: typeof(AssetBase).GetProperty("Purchase", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssetBase).GetField("purchase", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Optional vendor relationship: deleting the Organization sets PurchaseVendorId to null
        /// instead of deleting the purchase.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PurchaseVendorId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // The dependent-side navigation is not eager loaded, so PurchaseVendor stays null
            // unless a query includes it.
            var purchaseVendor = declaringEntityType.AddNavigation("PurchaseVendor",
                runtimeForeignKey,
                onDependent: true,
                typeof(Organization),
                propertyInfo: typeof(Purchase).GetProperty("PurchaseVendor", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Purchase).GetField("_purchaseVendor", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField,
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// The table name "Asset" places purchase columns in the owner's table. The null schema,
        /// view, function and SQL query annotations leave those mappings unset.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "Asset");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
