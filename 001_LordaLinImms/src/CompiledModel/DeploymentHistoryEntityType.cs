/*
 * Builds the Entity Framework Core runtime metadata for the DeploymentHistory entity: its six
 * properties, primary key, three indexes, two optional foreign keys and its table mapping. Create
 * registers the type and its properties on the model and has to run first, because
 * CreateForeignKey1 and CreateForeignKey2 look properties up by name on this type and expect the
 * principal type's Id key to exist already. Each foreign-key method links one nullable column to a
 * principal's Id and attaches the matching navigation on this side. CreateAnnotations then maps
 * the type to the DeploymentHistory table with no schema, view, function or SQL query.
 */
#pragma warning disable 219, 612, 618
#nullable enable

namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class DeploymentHistoryEntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // The counts size the type's member collections up front and should stay in step with
            // the properties, navigations, foreign keys, indexes and keys added for this type. The
            // notification strategy means the entity class reports changes through
            // INotifyPropertyChanging and INotifyPropertyChanged instead of being
            // snapshot-compared, while EF still keeps original values for each property.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DeploymentHistory",
                typeof(global::LordaLin.Imms.Data.Entities.DeploymentHistory),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 6,
                navigationCount: 4,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id, SyncId and SyncStatus are looked up on DataEntity rather than DeploymentHistory
            // because DeclaredOnly finds only members declared on the exact type given. OnAdd with
            // sentinel 0L means an Id of 0 marks a new row whose key the database supplies; Throw
            // makes saving fail if the Id of an already saved row is changed.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);
            // Auto-properties are bound through the <Name>k__BackingField field that C# gives
            // their storage, so turning AssetId into a property with a hand-written field changes
            // the name this lookup must use.
            var assetId = runtimeEntityType.AddProperty(
                "AssetId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeploymentHistory).GetProperty("AssetId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeploymentHistory).GetField("<AssetId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            var deviceId = runtimeEntityType.AddProperty(
                "DeviceId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeploymentHistory).GetProperty("DeviceId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeploymentHistory).GetField("<DeviceId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            // Values pass through DateTimeValueConverter on the way to and from the database, so
            // the stored form is whatever that converter produces rather than the raw DateTime.
            var lastActionDate = runtimeEntityType.AddProperty(
                "LastActionDate",
                typeof(global::System.DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeploymentHistory).GetProperty("LastActionDate", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeploymentHistory).GetField("lastActionDate", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            // The sentinel comes from converting the provider value 0 back to DataSyncStatus, so
            // the enum member stored as 0 counts as the not-yet-set value.
            syncStatus.SetSentinelFromProviderValue(0);

            // Single-column primary key on Id; CreateForeignKey1 and CreateForeignKey2 in
            // DeploymentUpdateEntityType find this key when DeploymentHistory is their principal,
            // so it must exist before they run.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique indexes on AssetId and DeviceId, so many history rows may point at the
            // same asset or device.
            var index = runtimeEntityType.AddIndex(
                new[] { assetId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { deviceId });

            // Unique, so no two DeploymentHistory rows may share a SyncId value.
            var index1 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Makes AssetId an optional reference to the principal's Id key. With Cascade, deleting
        /// the principal Asset also deletes its DeploymentHistory rows, and required false lets
        /// AssetId stay null for a row tied to no asset.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // onDependent true places the Asset navigation on DeploymentHistory, the side holding
            // the foreign key, and EF reads and writes it through the asset field.
            declaringEntityType.AddNavigation("Asset",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Asset),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeploymentHistory).GetProperty("Asset", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeploymentHistory).GetField("asset", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        /// <summary>
        /// Same shape as CreateForeignKey1 but for DeviceId: optional, and the rows are deleted
        /// along with the principal Device.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            declaringEntityType.AddNavigation("Device",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Device),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeploymentHistory).GetProperty("Device", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeploymentHistory).GetField("device", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // The null entries record that no function, schema, SQL query or view mapping applies,
            // so only the table name takes effect.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "DeploymentHistory");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
