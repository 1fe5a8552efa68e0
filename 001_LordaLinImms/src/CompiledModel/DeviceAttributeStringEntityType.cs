/*
 * Describes the DeviceAttributeString entity to Entity Framework Core at run time, as a string
 * value row of an attribute-value scheme that belongs to a device. Create registers the entity
 * type with its seven scalar properties, primary key and four indexes. CreateForeignKey1 and
 * CreateForeignKey2 then link AttributeId to an attribute's Id and DeviceId to a device's Id. They
 * look up properties by name, so Create must already have run on the declaring type, and each
 * principal type must already have a key on Id. CreateAnnotations maps the type to its table and
 * calls the Customize hook last.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public partial class DeviceAttributeStringEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts match what this class adds: seven properties, two navigations (Attribute
            // and Device), two foreign keys, four indexes and one key. With this tracking strategy
            // the entity must raise changing and changed notifications, and EF Core also keeps
            // original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DeviceAttributeString",
                typeof(global::LordaLin.Imms.Data.Entities.DeviceAttributeString),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 7,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id is declared on the base DataEntity, and EF Core reads and writes its private
            // field id directly. Because the sentinel is 0L, a new entity with Id 0 counts as
            // unset and gets its value from the store on insert. Changing Id after a save throws.
            var Id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // AttributeId comes from the generic base EavValue<string> through its auto-property
            // backing field. It is nullable, so a row may exist with no attribute linked.
            var AttributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<string>).GetProperty("AttributeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<string>).GetField("<AttributeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                nullable: true);

            // DeviceId is declared on DeviceAttributeString itself, unlike the inherited keys
            // above.
            var DeviceId = runtimeEntityType.AddProperty(
                "DeviceId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceAttributeString).GetProperty("DeviceId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceAttributeString).GetField("<DeviceId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                nullable: true);

            // SyncId is nullable and gets a unique index further down. How several NULLs count
            // against that index depends on the database.
            var SyncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                nullable: true);

            var SyncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!);
            // The sentinel is given as the stored provider value 0, not as an enum member. A
            // SyncStatus that stores as 0 is treated as not set when defaults are applied.
            SyncStatus.SetSentinelFromProviderValue(0);

            // A maximum of 36 characters fits the hyphenated text form of a UUID: 32 hex digits
            // plus four hyphens.
            var Uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<string>).GetProperty("Uuid", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<string>).GetField("_uuid", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                nullable: true,
                maxLength: 36);

            // Value is declared on EavString. Its limit of 10485760 is 10 × 1024 × 1024
            // characters.
            var Value = runtimeEntityType.AddProperty(
                "Value",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavString).GetProperty("Value", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavString).GetField("_value", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                nullable: true,
                maxLength: 10485760);

            var key = runtimeEntityType.AddKey(
                new[] { Id });
            // The primary key is only Id. Both foreign keys below look this key up on their
            // principal types by the same property name.
            runtimeEntityType.SetPrimaryKey(key);
            // This index and the next one are not unique, so many string values may share one
            // attribute or one device.
            runtimeEntityType.AddIndex(
                new[] { AttributeId });

            runtimeEntityType.AddIndex(
                new[] { DeviceId });

            // A unique index on SyncId allows at most one row per synchronisation id.
            runtimeEntityType.AddIndex(
                new[] { SyncId },
                unique: true);

            // A unique index on Uuid allows no two rows with the same non-null Uuid.
            runtimeEntityType.AddIndex(
                new[] { Uuid },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links AttributeId to the principal's Id key and adds only the dependent-side Attribute
        /// navigation. The null-forgiving operators suppress only warnings: if Create has not run,
        /// or the principal has no Id key, the lookups yield null. With Cascade, deleting an
        /// attribute also deletes its string values.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false);

            var Attribute = declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.EavAttribute),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<string>).GetProperty("Attribute", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<string>).GetField("_attribute", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links DeviceId to the principal's Id key in the same way. It also adds navigations on
        /// both ends, so a device and its string values can reach each other. With Cascade,
        /// deleting a device deletes its rows here.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false);

            var Device = declaringEntityType.AddNavigation("Device",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Device),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceAttributeString).GetProperty("Device", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceAttributeString).GetField("device", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!);

            // The inverse collection on Device is backed by its field stringFields. It is added to
            // the principal type, so calling this method changes both entity types.
            var StringFields = principalEntityType.AddNavigation("StringFields",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<global::LordaLin.Imms.Data.Entities.DeviceAttributeString>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Device).GetProperty("StringFields", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Device).GetField("stringFields", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Null schema, view, function and SQL query annotations leave the type mapped to the table
        /// DeviceAttributeString alone, in the default schema.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "DeviceAttributeString");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

            // Customize runs after every annotation is set, so an implementation can override any
            // of them.
            Customize(runtimeEntityType);
        }

        /// <summary>
        /// If no other part of this partial class implements Customize, the language drops the call
        /// above at compile time.
        /// </summary>
        static partial void Customize(RuntimeEntityType runtimeEntityType);
    }
}
