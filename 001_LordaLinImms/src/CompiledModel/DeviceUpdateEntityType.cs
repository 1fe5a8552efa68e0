/*
 * Builds the runtime Entity Framework Core metadata for the DeviceUpdate entity: its scalar
 * properties, indexes, foreign keys, navigations and relational table mapping. Create must run
 * first, because each CreateForeignKeyN method looks up a property that Create added to the same
 * RuntimeEntityType. The principal passed to each CreateForeignKeyN must already have a key on its
 * "Id" property. CreateAnnotations then sets the table mapping on that same entity type.
 * DeviceUpdate is registered with a discriminator, so its rows can share one table with the other
 * types that use the "DTYPE" column.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ValueGeneration;
using LordaLin.Imms.Data.Entities;
using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class DeviceUpdateEntityType
    {
        /// <summary>
        /// Registers DeviceUpdate in the model, optionally as a derived type of baseEntityType, and
        /// returns the entity type that the foreign-key and annotation methods below take as their
        /// declaringEntityType.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The four counts match what this class declares for DeviceUpdate: four properties and
            // four indexes here, plus four foreign keys and four dependent-side navigations in
            // CreateForeignKey1 to CreateForeignKey4. With this strategy, entity instances must
            // raise both property-changing and property-changed notifications, and original values
            // are still kept. Each row carries "DeviceUpdate" in its DTYPE column.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DeviceUpdate",
                typeof(DeviceUpdate),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                discriminatorProperty: "DTYPE",
                discriminatorValue: "DeviceUpdate",
                propertyCount: 4,
                navigationCount: 4,
                foreignKeyCount: 4,
                unnamedIndexCount: 4);

            // Each property binds both the public property and its auto-property backing field, so
            // values can be read and written without going through the property accessors.
            // nullable: true lets the row exist without the related entity.
            var deviceIssueId = runtimeEntityType.AddProperty(
                "DeviceIssueId",
                typeof(long?),
                propertyInfo: typeof(DeviceUpdate).GetProperty("DeviceIssueId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(DeviceUpdate).GetField("<DeviceIssueId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true);

            var historyId = runtimeEntityType.AddProperty(
                "HistoryId",
                typeof(long?),
                propertyInfo: typeof(DeviceUpdate).GetProperty("HistoryId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(DeviceUpdate).GetField("<HistoryId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true);
            // Only this property has an explicit column name: HistoryId is stored in the
            // "DeviceUpdate_HistoryId" column rather than in a column named after the property.
            historyId.AddAnnotation("Relational:ColumnName", "DeviceUpdate_HistoryId");

            var installedAssetId = runtimeEntityType.AddProperty(
                "InstalledAssetId",
                typeof(long?),
                propertyInfo: typeof(DeviceUpdate).GetProperty("InstalledAssetId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(DeviceUpdate).GetField("<InstalledAssetId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true);

            var uninstalledAssetId = runtimeEntityType.AddProperty(
                "UninstalledAssetId",
                typeof(long?),
                propertyInfo: typeof(DeviceUpdate).GetProperty("UninstalledAssetId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(DeviceUpdate).GetField("<UninstalledAssetId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                nullable: true);

            // One unnamed single-column index for each foreign-key property, in the same order the
            // properties were added.
            runtimeEntityType.AddIndex(new[] { deviceIssueId });

            runtimeEntityType.AddIndex(new[] { historyId });

            runtimeEntityType.AddIndex(new[] { installedAssetId });

            runtimeEntityType.AddIndex(new[] { uninstalledAssetId });

            return runtimeEntityType;
        }

        /// <summary>
        /// Links DeviceIssueId to the principal's "Id" key. With SetNull, deleting a DeviceIssue
        /// clears DeviceIssueId on its updates and does not delete them. This is the only
        /// relationship here that also gets an inverse navigation on the principal.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceIssueId") }, principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }), principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("DeviceIssue",
                runtimeForeignKey,
                onDependent: true,
                typeof(DeviceIssue),
                propertyInfo: typeof(DeviceUpdate).GetProperty("DeviceIssue", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(DeviceUpdate).GetField("_deviceIssue", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance));
            // Inverse collection on DeviceIssue, bound through its _deviceUpdates field, so the
            // relationship can be traversed from either end.
            principalEntityType.AddNavigation("DeviceUpdates",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<DeviceUpdate>),
                propertyInfo: typeof(DeviceIssue).GetProperty("DeviceUpdates", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(DeviceIssue).GetField("_deviceUpdates", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        /// <summary>
        /// HistoryId to DeviceHistory. Only the dependent-side History navigation is added, so
        /// DeviceHistory gets no collection of updates from this relationship. Deleting the
        /// principal nulls HistoryId.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("HistoryId") }, principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }), principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("History",
                runtimeForeignKey,
                onDependent: true,
                typeof(DeviceHistory),
                propertyInfo: typeof(DeviceUpdate).GetProperty("History", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(DeviceUpdate).GetField("_history", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        /// <summary>
        /// InstalledAssetId to Asset, with a navigation only on DeviceUpdate. Because
        /// CreateForeignKey4 also targets Asset, the two relationships stay separate by their
        /// distinct foreign-key properties.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("InstalledAssetId") }, principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }), principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("InstalledAsset",
                runtimeForeignKey,
                onDependent: true,
                typeof(Asset),
                propertyInfo: typeof(DeviceUpdate).GetProperty("InstalledAsset", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(DeviceUpdate).GetField("_installedAsset", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        /// <summary>
        /// UninstalledAssetId to Asset. Like the installed-asset link, it has no inverse
        /// navigation, and deleting the Asset nulls the column.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UninstalledAssetId") }, principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }), principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("UninstalledAsset",
                runtimeForeignKey,
                onDependent: true,
                typeof(Asset),
                propertyInfo: typeof(DeviceUpdate).GetProperty("UninstalledAsset", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(DeviceUpdate).GetField("_uninstalledAsset", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping once the entity type exists.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null function, schema, SQL query, view and view schema leave the entity mapped to a
            // plain table in the default schema rather than to a function, raw query or view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // DeviceUpdate rows go in the "EntityUpdate" table, told apart from other types in
            // that table by the DTYPE discriminator set in Create.
            runtimeEntityType.AddAnnotation("Relational:TableName", "EntityUpdate");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
