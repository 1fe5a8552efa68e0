/*
 * Describes to Entity Framework Core, in ready-built form, how the ProductionCellDeviceType entity
 * is stored: its columns, key, indexes, links to a device type and a production cell, and its
 * table. Create must run for this type and for both principal types before CreateForeignKey1 and
 * CreateForeignKey2, because those look up the principal's "Id" key. CreateAnnotations then
 * attaches the relational table mapping. All methods act only on the RuntimeModel and entity types
 * passed in, and keep no state of their own.
 */
namespace LordaLin.Imms.CompiledModel
{
    #pragma warning disable 219, 612, 618
    #nullable disable

    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class ProductionCellDeviceTypeEntityType
    {
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The count arguments size the entity type ahead of time and match what this class
            // adds: five properties, one key and three indexes here, plus two foreign keys and two
            // navigations in the foreign-key methods. Keep them in step when a member is added.
            // The tracking strategy means instances are expected to raise property-changing and
            // property-changed notifications rather than be compared against snapshots.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.ProductionCellDeviceType",
                typeof(global::LordaLin.Imms.Data.Entities.ProductionCellDeviceType),
                baseEntityType,
                changeTrackingStrategy: Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id comes from the shared DataEntity base class and is read and written through its
            // private field "id". Throw after save makes any change to a saved key fail. With
            // OnAdd and a sentinel of 0L, an entity whose Id is still 0 is treated as new, so the
            // store assigns its value.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                sentinel: 0L);
            // Both link columns are nullable longs held in the auto-property backing fields, so a
            // row may have no device type or no production cell.
            var deviceTypeId = runtimeEntityType.AddProperty(
                "DeviceTypeId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ProductionCellDeviceType).GetProperty("DeviceTypeId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ProductionCellDeviceType).GetField("<DeviceTypeId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            var productionCellId = runtimeEntityType.AddProperty(
                "ProductionCellId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ProductionCellDeviceType).GetProperty("ProductionCellId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ProductionCellDeviceType).GetField("<ProductionCellId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            // SyncStatus's sentinel is the value that stored 0 maps to through the property's
            // conversion, so an entity holding that status counts as unset when defaults apply.
            runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly))
                .SetSentinelFromProviderValue(0);

            // The single-column key on Id is the one key counted above and becomes the primary key
            // that other entity types can reference.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique indexes on the two link columns speed up joins and lookups by device type
            // or production cell.
            var index = runtimeEntityType.AddIndex(
                new[] { deviceTypeId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { productionCellId });

            // SyncId is unique across rows, so two entities may not share the same non-null sync
            // identifier.
            var index1 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            return runtimeEntityType;
        }

        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // DeviceTypeId points at the principal's primary key on "Id". Cascade means that
            // deleting a device type deletes the rows linked to it rather than clearing their
            // DeviceTypeId.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceTypeId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // Only the dependent side gets a navigation here: DeviceType on this entity, stored in
            // the private _deviceType field. No collection is added on the principal.
            var deviceType = declaringEntityType.AddNavigation("DeviceType",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.DeviceType),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ProductionCellDeviceType).GetProperty("DeviceType", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ProductionCellDeviceType).GetField("_deviceType", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Same shape as the device-type link, keyed on ProductionCellId. Deleting a production
            // cell cascades to its rows here.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ProductionCellId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // The ProductionCell navigation is read and written through the private
            // _productionCell field, and only the dependent side is set up.
            var productionCell = declaringEntityType.AddNavigation("ProductionCell",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.ProductionCell),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ProductionCellDeviceType).GetProperty("ProductionCell", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ProductionCellDeviceType).GetField("_productionCell", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // Null function, SQL query and view annotations leave the entity mapped only to a
            // table. A null schema leaves the provider's default schema in effect.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name equals the entity's short class name, so renaming the class does not
            // move the table unless this value also changes.
            runtimeEntityType.AddAnnotation("Relational:TableName", "ProductionCellDeviceType");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
