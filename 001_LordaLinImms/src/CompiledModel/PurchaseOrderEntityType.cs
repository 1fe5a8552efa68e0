/*
 * Describes the PurchaseOrder entity to Entity Framework Core as prebuilt runtime metadata. Create
 * registers the entity type with its seven scalar properties, its primary key and two indexes.
 * CreateForeignKey1 then ties BomId to the principal type's Id key and adds the Bom navigation.
 * CreateAnnotations maps the type to the PurchaseOrder table. CreateForeignKey1 finds BomId by
 * name, so it works only after Create has added that property, and the principal type must already
 * hold a key on its Id property.
 */
namespace LordaLin.Imms.CompiledModel {
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute()]
    public class PurchaseOrderEntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // The counts size the type's internal collections and match what Create adds here:
            // seven properties, one key, two indexes. The change-tracking strategy requires the
            // entity class to raise property-changing and property-changed notifications; EF Core
            // also keeps original values for each tracked entity.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.PurchaseOrder",
                typeof(global::LordaLin.Imms.Data.Entities.PurchaseOrder),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 7,
                navigationCount: 2,
                foreignKeyCount: 1,
                unnamedIndexCount: 2,
                derivedTypesCount: 0,
                keyCount: 1);

            // Id is declared on the DataEntity base, so it is read through that type's property
            // and its private "id" field. A sentinel of 0 means "not set", so an order added with
            // Id 0 gets a store-generated key on insert. An order added with Id 5 is inserted with
            // 5. The Throw save behavior makes any change to Id after saving raise an exception.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                sentinel: 0L);
            // BomId is bound to the compiler backing field of an auto-property. Null here means
            // the order has no bill of materials, which the optional foreign key below allows.
            var BomId = runtimeEntityType.AddProperty(
                "BomId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PurchaseOrder).GetProperty("BomId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PurchaseOrder).GetField("<BomId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                sentinel: null);
            // Values pass through DateTimeValueConverter on every read and write, so the stored
            // form is whatever that converter produces rather than the raw DateTime.
            var Created = runtimeEntityType.AddProperty(
                "Created",
                typeof(global::System.DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PurchaseOrder).GetProperty("Created", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PurchaseOrder).GetField("_created", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                sentinel: null,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());
            var ExternalId = runtimeEntityType.AddProperty(
                "ExternalId",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PurchaseOrder).GetProperty("ExternalId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PurchaseOrder).GetField("_externalId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                sentinel: null);
            // SyncId also comes from DataEntity. The unique index below stops two purchase orders
            // from sharing one non-null SyncId.
            var SyncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                sentinel: null);
            // SyncStatus is a non-nullable enum from the base class, so it needs an explicit
            // sentinel to tell "unset" apart from a real value.
            var SyncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            // The sentinel is given as the provider value 0 and converted back to the model type.
            // A SyncStatus whose stored value is 0 therefore counts as unset.
            SyncStatus.SetSentinelFromProviderValue(0);
            var Updated = runtimeEntityType.AddProperty(
                "Updated",
                typeof(global::System.DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PurchaseOrder).GetProperty("Updated", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PurchaseOrder).GetField("_updated", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                sentinel: null,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());
            // The primary key is Id alone, and every other key lookup in this file resolves
            // against it.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            // This non-unique index on BomId lets many orders point at one bill of materials while
            // speeding up lookups by that column.
            var index = runtimeEntityType.AddIndex(
                new[] { BomId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { SyncId },
                unique: true);

            // The returned type is the one later passed to CreateForeignKey1 and
            // CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// The null-forgiving lookups assume BomId exists on the declaring type and an Id-based key
        /// exists on the principal type. If either is missing, the call fails with a null
        /// reference. With required false, an order may have no BOM. With unique false, one BOM may
        /// have many orders. Cascade means deleting a BOM deletes the orders that reference it.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("BomId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false,
                unique: false);
            // onDependent true places the Bom navigation on PurchaseOrder, the side that holds
            // BomId. It is bound to the public Bom property and its private _bom field.
            var Bom = declaringEntityType.AddNavigation("Bom",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.BillOfMaterial),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PurchaseOrder).GetProperty("Bom", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PurchaseOrder).GetField("_bom", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // The foreign key is returned so the caller can attach it further, for example an
            // inverse navigation on the principal.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Only the table name is set. The null schema, function, SQL query and view annotations
        /// leave the entity mapped to the PurchaseOrder table in the default schema, with no view
        /// or raw query mapping.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "PurchaseOrder");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
