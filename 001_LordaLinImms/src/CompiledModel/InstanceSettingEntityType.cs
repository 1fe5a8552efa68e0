/*
 * Builds Entity Framework Core's precompiled runtime metadata for the InstanceSetting entity, so
 * the model is not discovered by reflection at startup. Create registers the entity type on the
 * supplied RuntimeModel, adds its sixteen scalar properties, makes Id the primary key and puts a
 * unique index on SyncId. CreateAnnotations then takes the entity type that Create returned and
 * attaches the relational mapping, so Create must run first. Every property is bound to a named
 * backing field and uses field access, so EF reads and writes those fields directly instead of
 * calling the property getters and setters.
 */
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Marks the class as EF Core infrastructure: application code is not meant to call it, and the
    /// model-building code uses it instead.
    /// </summary>
    [EntityFrameworkInternal]
    public class InstanceSettingEntityType
    {
        /// <summary>
        /// The entity type's properties come from two CLR types: Id, SyncId and SyncStatus are
        /// declared on DataEntity, and the rest are declared on InstanceSetting itself. Passing a
        /// null baseEntityType registers InstanceSetting as a root type in the EF model.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // With this strategy, EF relies on the entity raising property-changing and
            // property-changed notifications instead of comparing snapshots, and it still records
            // original values. The propertyCount of 16 matches the sixteen AddProperty calls
            // below, and unnamedIndexCount 1 matches the single SyncId index.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.InstanceSetting",
                typeof(LordaLin.Imms.Data.Entities.InstanceSetting),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyCount: 16,
                navigationCount: 6,
                keyCount: 1,
                foreignKeyCount: 0,
                unnamedIndexCount: 1,
                namedIndexCount: 0,
                servicePropertyCount: 0);

            // Id is looked up on DataEntity because DeclaredOnly ignores inherited members, so the
            // lookup would find nothing on InstanceSetting. The sentinel 0L marks a key as unset.
            // A new entity with Id 0 is inserted without a key, and the database-generated value
            // is read back. A new entity with Id 5 is inserted with 5. Because of Throw, changing
            // Id after the row is saved raises an exception.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // For this and the other bool flags, the sentinel false is the CLR default, so EF
            // treats a flag that is still false as not explicitly set. The reflection lookups
            // depend on the exact backing-field name, here _AllowGeolocation. If that field is
            // renamed in the entity class without updating this name, the lookup fails.
            var allowGeolocation = runtimeEntityType.AddProperty(
                "AllowGeolocation",
                typeof(bool),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.InstanceSetting).GetProperty("AllowGeolocation", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.InstanceSetting).GetField("_AllowGeolocation", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            var allowJobNumbers = runtimeEntityType.AddProperty(
                "AllowJobNumbers",
                typeof(bool),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.InstanceSetting).GetProperty("AllowJobNumbers", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.InstanceSetting).GetField("_AllowJobNumbers", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            var allowSrDescription = runtimeEntityType.AddProperty(
                "AllowSrDescription",
                typeof(bool),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.InstanceSetting).GetProperty("AllowSrDescription", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.InstanceSetting).GetField("_AllowSrDescription", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            // Nullable int with no sentinel: null is already the unset value and is stored as a
            // database NULL.
            var assetModelLifetimeServiceHours = runtimeEntityType.AddProperty(
                "AssetModelLifetimeServiceHours",
                typeof(int?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.InstanceSetting).GetProperty("AssetModelLifetimeServiceHours", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.InstanceSetting).GetField("_AssetModelLifetimeServiceHours", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var assetModelLifetimeUsefulHours = runtimeEntityType.AddProperty(
                "AssetModelLifetimeUsefulHours",
                typeof(int?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.InstanceSetting).GetProperty("AssetModelLifetimeUsefulHours", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.InstanceSetting).GetField("_AssetModelLifetimeUsefulHours", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // String properties here are nullable and have no length limit configured in this
            // metadata, so the provider's default string column type applies.
            var autodeskClientId = runtimeEntityType.AddProperty(
                "AutodeskClientId",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.InstanceSetting).GetProperty("AutodeskClientId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.InstanceSetting).GetField("_AutodeskClientId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var lotoSrCategories = runtimeEntityType.AddProperty(
                "LotoSrCategories",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.InstanceSetting).GetProperty("LotoSrCategories", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.InstanceSetting).GetField("_LotoSrCategories", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var microsoftClientId = runtimeEntityType.AddProperty(
                "MicrosoftClientId",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.InstanceSetting).GetProperty("MicrosoftClientId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.InstanceSetting).GetField("_MicrosoftClientId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var microsoftTenant = runtimeEntityType.AddProperty(
                "MicrosoftTenant",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.InstanceSetting).GetProperty("MicrosoftTenant", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.InstanceSetting).GetField("_MicrosoftTenant", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var preloadServerUrl = runtimeEntityType.AddProperty(
                "PreloadServerUrl",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.InstanceSetting).GetProperty("PreloadServerUrl", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.InstanceSetting).GetField("_PreloadServerUrl", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var requireTaskStatusReason = runtimeEntityType.AddProperty(
                "RequireTaskStatusReason",
                typeof(bool),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.InstanceSetting).GetProperty("RequireTaskStatusReason", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.InstanceSetting).GetField("_RequireTaskStatusReason", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            var showPerCategoryCaseScreens = runtimeEntityType.AddProperty(
                "ShowPerCategoryCaseScreens",
                typeof(bool),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.InstanceSetting).GetProperty("ShowPerCategoryCaseScreens", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.InstanceSetting).GetField("_ShowPerCategoryCaseScreens", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            // SyncId comes from DataEntity's syncId field. It is nullable and is the only column
            // of the unique index added below.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Enum-typed property with no sentinel argument in this call. Its sentinel is set on
            // the next line instead.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is given in the database's form. It is converted back through the
            // property's value converter to the DataSyncStatus value that corresponds to a stored
            // 0.
            syncStatus.SetSentinelFromProviderValue(0);

            var useNewSrCreate = runtimeEntityType.AddProperty(
                "UseNewSrCreate",
                typeof(bool),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.InstanceSetting).GetProperty("UseNewSrCreate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.InstanceSetting).GetField("_UseNewSrCreate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            // The key has the single column Id. The key must be added to the entity type before
            // SetPrimaryKey can promote it.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Promoting this key makes Id the identity EF uses to track entities and to generate
            // UPDATE and DELETE statements.
            runtimeEntityType.SetPrimaryKey(key);

            // An unnamed unique index on SyncId, so the database rejects two InstanceSetting rows
            // with the same non-null SyncId. With name null, the index name is derived by
            // convention.
            runtimeEntityType.AddIndex(
                new[] { syncId },
                name: null,
                unique: true);

            // The returned entity type is the one CreateAnnotations expects, which is why Create
            // must be called first.
            return runtimeEntityType;
        }

        /// <summary>
        /// Adds the relational annotations that decide how the entity maps to the database. It must
        /// run after Create, on the entity type Create returned.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // A null function name means the entity is not mapped to a database function.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the provider's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            // A null SQL query means the entity is not sourced from a raw SQL query, so queries
            // read the table directly.
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is the one value set explicitly here. Queries and saves for this
            // entity target the InstanceSetting table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "InstanceSetting");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            // With both view annotations null, the entity is not mapped to a view, and reads and
            // writes both go through the table.
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
