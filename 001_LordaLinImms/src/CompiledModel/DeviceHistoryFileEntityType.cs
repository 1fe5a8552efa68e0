/*
 * Describes the DeviceHistoryFile entity to an EF Core RuntimeModel, mapped to table EavFile and
 * told apart from sibling rows by the discriminator column DTYPE with value "DeviceHistoryFile".
 * Create must run first: it adds the entity type, its one own property HistoryId and five indexes.
 * CreateForeignKey1 and CreateForeignKey2 then find properties on that type by name and link it to
 * its Attribute and History principals, adding a navigation on each side. The principal types must
 * already have an Id key for FindKey to match. CreateAnnotations adds the relational table
 * mapping.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class DeviceHistoryFileEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts size the type's member storage and match what this class adds: one
            // property, two foreign keys, two dependent-side navigations and five unnamed indexes.
            // With keyCount 0 the type has no key of its own. This tracking strategy requires the
            // entity class to raise both property-changing and property-changed notifications.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DeviceHistoryFile",
                typeof(DeviceHistoryFile),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyBag: false,
                discriminatorProperty: "DTYPE",
                discriminatorValue: "DeviceHistoryFile",
                derivedTypesCount: 0,
                propertyCount: 1,
                complexPropertyCount: 0,
                navigationCount: 2,
                skipNavigationCount: 0,
                servicePropertyCount: 0,
                foreignKeyCount: 2,
                unnamedIndexCount: 5,
                namedIndexCount: 0,
                keyCount: 0,
                triggerCount: 0);

            // Access mode Field makes EF read and write the auto-property's backing field
            // directly, bypassing the setter.
            var historyId = runtimeEntityType.AddProperty(
                "HistoryId",
                typeof(long?),
                propertyInfo: typeof(DeviceHistoryFile).GetProperty("HistoryId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceHistoryFile).GetField("<HistoryId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // The property name and the column name differ, so queries select DeviceHistoryId for
            // HistoryId.
            historyId.AddAnnotation("Relational:ColumnName", "DeviceHistoryId");

            // AttributeId, DTYPE, SyncId and Uuid are looked up here but never added, so they must
            // come from the baseEntityType passed in. The propertyCount of 1 covers HistoryId
            // alone.
            runtimeEntityType.AddIndex(
                new[] { runtimeEntityType.FindProperty("AttributeId") });

            runtimeEntityType.AddIndex(
                new[] { runtimeEntityType.FindProperty("DTYPE") });

            runtimeEntityType.AddIndex(
                new[] { historyId });

            // SyncId and Uuid are unique, so saving two rows with the same value fails in the
            // database.
            runtimeEntityType.AddIndex(
                new[] { runtimeEntityType.FindProperty("SyncId") },
                unique: true);

            runtimeEntityType.AddIndex(
                new[] { runtimeEntityType.FindProperty("Uuid") },
                unique: true);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Deleting the principal row deletes every file row whose AttributeId points at its
            // Id, because the delete behavior is Cascade.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // The Attribute property is looked up on EavValue<FileMetaData>, not on
            // DeviceHistoryFile. A DeclaredOnly lookup only finds members declared on the type it
            // searches.
            var attribute = declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(EavAttribute),
                propertyInfo: typeof(EavValue<FileMetaData>).GetProperty("Attribute", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavValue<FileMetaData>).GetField("_attribute", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // The inverse collection on DeviceAttribute is filled through its historyFiles field
            // when related rows load.
            var historyFiles = principalEntityType.AddNavigation("HistoryFiles",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<DeviceHistoryFile>),
                propertyInfo: typeof(DeviceAttribute).GetProperty("HistoryFiles", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceAttribute).GetField("historyFiles", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // HistoryId is nullable, so this relationship is optional: a file row may have no
            // history. When one is set, deleting that history cascades to the file row.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("HistoryId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            var history = declaringEntityType.AddNavigation("History",
                runtimeForeignKey,
                onDependent: true,
                typeof(DeviceHistory),
                propertyInfo: typeof(DeviceHistoryFile).GetProperty("History", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceHistoryFile).GetField("history", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // FileFields on DeviceHistory is the inverse collection and is populated through its
            // fileFields field.
            var fileFields = principalEntityType.AddNavigation("FileFields",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<DeviceHistoryFile>),
                propertyInfo: typeof(DeviceHistory).GetProperty("FileFields", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceHistory).GetField("fileFields", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null function, SQL query and view entries mean the type maps only to a table. The
            // null schema leaves EavFile in the database's default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "EavFile");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
