/*
 * Describes to Entity Framework Core at runtime how DeviceTypeAllowedConnection rows map to the
 * DeviceTypeAllowedConnection table; each row pairs a main device type with a link device type and
 * holds the flags AllowedFrom and AllowedTo. Create adds seven properties, of which Id, SyncId and
 * SyncStatus are declared on the DataEntity base class, plus the primary key and four indexes.
 * CreateForeignKey1 and CreateForeignKey2 then tie LinkTypeId and MainTypeId to the Id key of
 * DeviceType with cascading deletes, and only the MainType relation gets an inverse collection on
 * DeviceType. Both foreign-key methods need Create to have run first, because they look up the
 * properties it added, and CreateAnnotations sets the table mapping.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class DeviceTypeAllowedConnectionEntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // This type declares its own primary key, hence keyCount 1. The counts match the calls
            // below: seven AddProperty calls, the two dependent-side navigations LinkType and
            // MainType, two foreign keys and four AddIndex calls; the AllowedConnections
            // navigation is added to DeviceType and is not counted here. Keep them in step when
            // members change.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DeviceTypeAllowedConnection",
                typeof(global::LordaLin.Imms.Data.Entities.DeviceTypeAllowedConnection),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 7,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id is declared on DataEntity and read through its field id. OnAdd with sentinel 0
            // means an Id of 0 counts as unset, so the database supplies the value on insert;
            // Throw makes saving fail if Id is changed after the row has been saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // A required flag reached through the _allowedFrom field; false, the default of bool,
            // is its sentinel value.
            var allowedFrom = runtimeEntityType.AddProperty(
                "AllowedFrom",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceTypeAllowedConnection).GetProperty("AllowedFrom", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceTypeAllowedConnection).GetField("_allowedFrom", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: false,
                sentinel: false);

            // Mapped the same way as AllowedFrom, through the _allowedTo field.
            var allowedTo = runtimeEntityType.AddProperty(
                "AllowedTo",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceTypeAllowedConnection).GetProperty("AllowedTo", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceTypeAllowedConnection).GetField("_allowedTo", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: false,
                sentinel: false);

            // Nullable, so a row can exist without a link type; the auto-property's backing field
            // is used directly.
            var linkTypeId = runtimeEntityType.AddProperty(
                "LinkTypeId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceTypeAllowedConnection).GetProperty("LinkTypeId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceTypeAllowedConnection).GetField("<LinkTypeId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // Nullable like LinkTypeId; this is the column that the AllowedConnections collection
            // on DeviceType is built from.
            var mainTypeId = runtimeEntityType.AddProperty(
                "MainTypeId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceTypeAllowedConnection).GetProperty("MainTypeId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceTypeAllowedConnection).GetField("<MainTypeId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SyncId and SyncStatus are declared on DataEntity and reached through its fields
            // syncId and syncStatus.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // The sentinel is set from the provider value 0, so whichever DataSyncStatus value
            // converts from 0 counts as unset.
            syncStatus.SetSentinelFromProviderValue(0);

            // AddKey only registers the key; SetPrimaryKey then makes it the primary key, and both
            // steps are needed.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique indexes on each foreign-key column support lookups by either device type.
            var index = runtimeEntityType.AddIndex(
                new[] { linkTypeId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { mainTypeId });

            // No two rows may share the same SyncId value.
            var index1 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // Each ordered pair of device types appears at most once: two rows with MainTypeId 5
            // and LinkTypeId 7 conflict, while (5, 7) and (7, 5) are distinct rows because the two
            // columns have different roles.
            var index2 = runtimeEntityType.AddIndex(
                new[] { mainTypeId, linkTypeId },
                unique: true);

            return runtimeEntityType;
        }

        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Cascade means deleting the DeviceType referenced by LinkTypeId also deletes this
            // row. FindProperty needs Create to have added LinkTypeId, and FindKey needs the
            // principal type's Id key.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LinkTypeId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // Only the dependent side gets a navigation for this relation; DeviceType has no
            // collection of the rows in which it is the link type.
            var linkType = declaringEntityType.AddNavigation("LinkType",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.DeviceType),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceTypeAllowedConnection).GetProperty("LinkType", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceTypeAllowedConnection).GetField("_linkType", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Same principal key as CreateForeignKey1 but through MainTypeId, so deleting one
            // DeviceType cascades to rows that reference it in either role.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("MainTypeId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            var mainType = declaringEntityType.AddNavigation("MainType",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.DeviceType),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceTypeAllowedConnection).GetProperty("MainType", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceTypeAllowedConnection).GetField("_mainType", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // The inverse collection, backed by _allowedConnections, lists only rows where the
            // DeviceType is the main type, not rows where it is the link type. Because this adds a
            // member to principalEntityType, the caller must pass the DeviceType entity type.
            var allowedConnections = principalEntityType.AddNavigation("AllowedConnections",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.DeviceTypeAllowedConnection>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceType).GetProperty("AllowedConnections", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceType).GetField("_allowedConnections", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // The null function, schema, query and view entries leave the type mapped only to the
            // DeviceTypeAllowedConnection table in the default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "DeviceTypeAllowedConnection");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
