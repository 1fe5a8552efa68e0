/*
 * Describes how EF Core should map the Warranty type at runtime, as an owned part of an asset
 * history row stored in the AssetHistory table. Create must run first, because both foreign key
 * methods look up the AssetHistoryId and WarrantyVendorId properties it adds by name.
 * CreateForeignKey1 ties each warranty to exactly one owner and puts the Warranty navigation on
 * that owner. CreateForeignKey2 adds an optional link to a vendor Organization. CreateAnnotations
 * then maps the type to the AssetHistory table.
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
    public class Warranty0EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The name after '#' marks this as a shared-type entry, so Warranty is identified by
            // this path rather than by its CLR type alone. The counts given here match what the
            // rest of the file adds: seven AddProperty calls, two foreign keys, one index and one
            // key.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetHistory.Warranty#Warranty",
                typeof(LordaLin.Imms.Data.Entities.Warranty),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                derivedTypesCount: 0,
                propertyCount: 7,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 1,
                keyCount: 1);

            // No property or field info is given, so this key exists only in EF's model and has no
            // member on Warranty. Throw makes EF reject a change to this value once the row is
            // saved. The 0L sentinel is the value EF reads as "not yet set".
            var assetHistoryId = runtimeEntityType.AddProperty(
                "AssetHistoryId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);
            // Field access means EF reads and writes the private defined field directly and skips
            // the public property's accessors.
            var defined = runtimeEntityType.AddProperty(
                "Defined",
                typeof(bool),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.Warranty).GetProperty("Defined", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.Warranty).GetField("defined", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);
            // DateTimeValueConverter sits between the entity value and the stored column value,
            // and is applied to both directions of every read and write.
            var warrantyEnd = runtimeEntityType.AddProperty(
                "WarrantyEnd",
                typeof(DateTime?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.Warranty).GetProperty("WarrantyEnd", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.Warranty).GetField("warrantyEnd", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new LordaLin.Imms.Data.DateTimeValueConverter());
            var warrantyNotes = runtimeEntityType.AddProperty(
                "WarrantyNotes",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.Warranty).GetProperty("WarrantyNotes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.Warranty).GetField("warrantyNotes", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // The backing field is warrantyRma, which differs in casing from the property name, so
            // the reflection lookup must use that exact spelling.
            var warrantyRMA = runtimeEntityType.AddProperty(
                "WarrantyRMA",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.Warranty).GetProperty("WarrantyRMA", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.Warranty).GetField("warrantyRma", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            var warrantyStart = runtimeEntityType.AddProperty(
                "WarrantyStart",
                typeof(DateTime?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.Warranty).GetProperty("WarrantyStart", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.Warranty).GetField("warrantyStart", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new LordaLin.Imms.Data.DateTimeValueConverter());
            // Nullable long, so a warranty can exist with no vendor. Its backing field is the
            // compiler-named auto-property field, since the property has no hand-written field.
            var warrantyVendorId = runtimeEntityType.AddProperty(
                "WarrantyVendorId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.Warranty).GetProperty("WarrantyVendorId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.Warranty).GetField("<WarrantyVendorId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The primary key is the same AssetHistoryId that CreateForeignKey1 points at the
            // owner's Id, which makes the warranty share the owner's identity.
            var key = runtimeEntityType.AddKey(
                new[] { assetHistoryId });
            runtimeEntityType.SetPrimaryKey(key);

            // A non-unique index on the vendor id, so lookups by WarrantyVendorId need not scan
            // the table.
            var index = runtimeEntityType.AddIndex(
                new[] { warrantyVendorId },
                unique: false);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The principal entity's Id key must already exist, or FindKey returns nothing. unique
            // plus required gives at most one warranty per owner, and every warranty has one.
            // ownership marks Warranty as owned, and Cascade removes it together with its owner.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetHistoryId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // onDependent false places the navigation on the principal side, through
            // AssetBase.Warranty and its warranty field. eagerLoaded makes EF load the warranty
            // whenever the owner is queried.
            var warranty = principalEntityType.AddNavigation("Warranty",
                runtimeForeignKey,
                onDependent: false,
                typeof(LordaLin.Imms.Data.Entities.Warranty),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetBase).GetProperty("Warranty", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetBase).GetField("warranty", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // This key is not marked required, so a null WarrantyVendorId means no vendor. Cascade
            // still applies when a referenced Organization is deleted.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("WarrantyVendorId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // onDependent true puts the WarrantyVendor navigation on Warranty itself, typed as
            // Organization.
            var warrantyVendor = declaringEntityType.AddNavigation("WarrantyVendor",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.Organization),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.Warranty).GetProperty("WarrantyVendor", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.Warranty).GetField("warrantyVendor", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null function, SQL query, view and view schema values mean the type reads and writes
            // only through a table.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Same table name as the owner's history rows, so warranty columns live in the
            // AssetHistory rows. A null schema leaves the provider's default in place.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssetHistory");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
