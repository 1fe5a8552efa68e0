/*
 * Describes to Entity Framework Core how a Lease is mapped: an entity owned by an asset and stored
 * in the same "Asset" table. Create registers the named shared-type entity with its seven
 * properties, a primary key on AssetId and an index on LeaseVendorId. CreateForeignKey1 links the
 * lease to its owning asset, CreateForeignKey2 links it to a vendor organization, and
 * CreateAnnotations fixes the relational mapping. The foreign-key methods look up properties by
 * name, so Create must already have run for the declaring type, and each principal type must have
 * a key on its "Id" property.
 */
namespace LordaLin.Imms.CompiledModel
{
    using LordaLin.Imms.Client;
    using LordaLin.Imms.Data;
    using LordaLin.Imms.Data.Entities;
    using System;
    using System.Collections.Immutable;
    using System.Linq.Expressions;
    using System.Numerics;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Metadata.Internal;
    using Microsoft.EntityFrameworkCore.Query;
    using Microsoft.EntityFrameworkCore.Storage;
    using Microsoft.EntityFrameworkCore.Storage.Json;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
    using Microsoft.EntityFrameworkCore.Update;

    [EntityFrameworkInternal]
    public class LeaseEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The "#Lease" suffix and sharedClrType let the Lease class back this named entity
            // type. The counts match what the method adds below: seven properties, one key and one
            // unnamed index, plus the two foreign keys and two navigations added by the
            // foreign-key methods.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Asset.Lease#Lease",
                typeof(Lease),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 7,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 1,
                keyCount: 1);

            // AssetId has no property or field info, so it is a shadow property whose value lives
            // only in the change tracker. Sentinel 0 marks it as unset, and Throw makes any change
            // after saving an error, which keeps the owner link fixed.
            var assetId = runtimeEntityType.AddProperty(
                "AssetId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.Never,
                sentinel: 0L);

            // Field access makes EF read and write each auto-property's backing field directly
            // rather than calling its getter and setter. Sentinel false means false is the unset
            // value for this non-nullable flag.
            runtimeEntityType.AddProperty(
                "Defined",
                typeof(bool),
                propertyInfo: typeof(Lease).GetProperty("Defined", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Lease).GetField("<Defined>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.Never,
                sentinel: false);

            // The nullable enum is stored in a string-typed provider column.
            runtimeEntityType.AddProperty(
                "LeaseCycle",
                typeof(MeasurePeriod?),
                propertyInfo: typeof(Lease).GetProperty("LeaseCycle", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Lease).GetField("<LeaseCycle>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // Values pass through DateTimeValueConverter on the way to and from the database;
            // LeaseStart uses the same converter, so both ends of the period are stored alike.
            runtimeEntityType.AddProperty(
                "LeaseEnd",
                typeof(DateTime?),
                propertyInfo: typeof(Lease).GetProperty("LeaseEnd", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Lease).GetField("<LeaseEnd>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            runtimeEntityType.AddProperty(
                "LeaseNotes",
                typeof(string),
                propertyInfo: typeof(Lease).GetProperty("LeaseNotes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Lease).GetField("<LeaseNotes>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            runtimeEntityType.AddProperty(
                "LeaseStart",
                typeof(DateTime?),
                propertyInfo: typeof(Lease).GetProperty("LeaseStart", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Lease).GetField("<LeaseStart>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            var leaseVendorId = runtimeEntityType.AddProperty(
                "LeaseVendorId",
                typeof(long?),
                propertyInfo: typeof(Lease).GetProperty("LeaseVendorId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Lease).GetField("<LeaseVendorId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // AssetId alone is the key, so each asset row holds at most one lease.
            var key = runtimeEntityType.AddKey(
                new[] { assetId });
            runtimeEntityType.SetPrimaryKey(key);

            // Indexes the vendor column that CreateForeignKey2 uses as its foreign key.
            var index = runtimeEntityType.AddIndex(
                new[] { leaseVendorId });

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Unique, required and ownership together make the lease an owned one-to-one dependent
            // whose key is also its foreign key. For example, a lease with AssetId 5 belongs to
            // the asset with Id 5, and Cascade removes it when that asset is deleted.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation is placed on the principal side and resolved through AssetBase's
            // Lease property and its "lease" field, so the principal passed in must be the
            // AssetBase entity type or one that declares those members. Because eagerLoaded is
            // set, queries for assets load the lease without an explicit Include.
            var leaseNavigation = principalEntityType.AddNavigation("Lease",
                runtimeForeignKey,
                onDependent: false,
                typeof(Lease),
                typeof(AssetBase).GetProperty("Lease", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(AssetBase).GetField("lease", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The vendor link is optional: SetNull means deleting the organization clears
            // LeaseVendorId instead of deleting the lease.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LeaseVendorId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                required: false);

            // Only the dependent side gets a navigation here, so Lease can reach its vendor but
            // Organization gains no lease collection from this method.
            var leaseVendorNavigation = declaringEntityType.AddNavigation("LeaseVendor",
                runtimeForeignKey,
                onDependent: true,
                typeof(Organization),
                typeof(Lease).GetProperty("LeaseVendor", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(Lease).GetField("<LeaseVendor>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null function, query, view and schema entries leave the entity mapped to a table
            // only, using the default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Naming the owner's "Asset" table puts the lease columns in the same rows as the
            // asset they belong to.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Asset");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
