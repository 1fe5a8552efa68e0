/*
 * Describes to EF Core, at run time, how the Purchase entity is stored as an owned part of an
 * asset. Create registers the type, its six properties, its primary key and an index on the vendor
 * id. CreateForeignKey1 ties each Purchase to its owning asset, and CreateForeignKey2 ties it to
 * an optional vendor organization. CreateAnnotations maps the type to the AssetHistory table. Both
 * foreign-key methods look up properties and keys by name, so Create must run on this type, and
 * the principal types must already have an "Id" key, before either of them is called.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.Infrastructure.Internal;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage.Json;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class Purchase0EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The name with a "#" suffix and sharedClrType: true register the Purchase CLR class
            // under its own entity name rather than as the class itself. The chosen
            // change-tracking strategy relies on the entity raising property-changing and
            // property-changed notifications, while EF still keeps original values. propertyCount
            // 6 matches the six AddProperty calls below.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetHistory.Purchase#Purchase",
                typeof(global::LordaLin.Imms.Data.Entities.Purchase),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 6,
                complexPropertyCount: 0,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 1,
                keyCount: 1,
                triggerCount: 0);

            // This has no CLR property or field, so EF holds the value itself as a shadow
            // property. It is both the primary key and the foreign key to the owner, which makes
            // the link one-to-one. A sentinel of 0 marks it as not yet set, and changing it after
            // a save throws.
            var assetHistoryId = runtimeEntityType.AddProperty(
                "AssetHistoryId",
                typeof(long),
                propertyInfo: null,
                fieldInfo: null,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // With field access mode, EF reads and writes _defined directly and does not call the
            // property setter. A sentinel of false means false counts as the unset value.
            var defined = runtimeEntityType.AddProperty(
                "Defined",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Purchase).GetProperty("Defined", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Purchase).GetField("_defined", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false,
                sentinel: false);

            // The value passes through DateTimeValueConverter between the nullable DateTime in the
            // model and the stored value.
            var purchaseDate = runtimeEntityType.AddProperty(
                "PurchaseDate",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Purchase).GetProperty("PurchaseDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Purchase).GetField("_purchaseDate", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter()
                );

            var purchaseNotes = runtimeEntityType.AddProperty(
                "PurchaseNotes",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Purchase).GetProperty("PurchaseNotes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Purchase).GetField("_purchaseNotes", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var purchaseOrder = runtimeEntityType.AddProperty(
                "PurchaseOrder",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Purchase).GetProperty("PurchaseOrder", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Purchase).GetField("_purchaseOrder", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The backing field here is the auto-property's hidden field. Because the type is
            // nullable long, a purchase can have no vendor, which matches required: false in
            // CreateForeignKey2.
            var purchaseVendorId = runtimeEntityType.AddProperty(
                "PurchaseVendorId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Purchase).GetProperty("PurchaseVendorId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Purchase).GetField("<PurchaseVendorId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The key uses only the shadow AssetHistoryId, so a Purchase has no identity apart
            // from its owner.
            var key = runtimeEntityType.AddKey(
                new[] { assetHistoryId });
            runtimeEntityType.SetPrimaryKey(key);

            // The index is unnamed and not unique, so many purchases can point to the same vendor,
            // and it backs lookups on the vendor foreign key.
            var index = runtimeEntityType.AddIndex(
                new[] { purchaseVendorId },
                name: null,
                unique: false);

            return runtimeEntityType;
        }

        /// <summary>
        /// The principal (owning) type must have an "Id" property with a key on it. unique: true
        /// together with the shared key allows at most one Purchase per owner. ownership: true
        /// makes Purchase owned, and Cascade deletes it along with its owner.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetHistoryId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation is added on the principal side (onDependent: false) as
            // AssetBase.Purchase, backed by the field "purchase". With eagerLoaded: true, the
            // purchase is loaded whenever its owner is queried.
            var purchase = principalEntityType.AddNavigation("Purchase",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::LordaLin.Imms.Data.Entities.Purchase),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetBase).GetProperty("Purchase", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetBase).GetField("purchase", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // This relation is optional (required: false) and many-to-one (unique: false). Even
            // so, Cascade deletes a purchase when the vendor organization it points to is deleted.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PurchaseVendorId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false,
                required: false);

            // The navigation sits on the dependent Purchase and points to an Organization through
            // the _purchaseVendor field.
            var purchaseVendor = declaringEntityType.AddNavigation("PurchaseVendor",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Organization),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Purchase).GetProperty("PurchaseVendor", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Purchase).GetField("_purchaseVendor", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // A null function name, schema, SQL query, view name and view schema leave the type
            // mapped only to a table in the default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssetHistory");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
