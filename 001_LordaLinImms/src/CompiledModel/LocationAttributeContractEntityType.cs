/*
 * Describes to Entity Framework Core, at run time, how the LocationAttributeContract entity maps
 * to its table, linking one LocationAttribute row to one Contract row. Create builds the entity
 * type with its five properties, primary key and three indexes. The two foreign-key methods then
 * look those properties up by name, so Create must run before them, and each principal entity type
 * must already expose a key on "Id". CreateForeignKey1 and CreateForeignKey2 wire the attribute
 * and contract relationships with their navigations, and CreateAnnotations sets the relational
 * table mapping.
 */
namespace LordaLin.Imms.CompiledModel
{
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class LocationAttributeContractEntityType
    {
        /// <summary>
        /// Passing no base entity type registers this as a root type, so it gets its own key rather
        /// than inheriting one.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The counts must match what is added below: five properties, two navigations over two
            // foreign keys, three unnamed indexes and one key. This change-tracking strategy
            // relies on the entity raising property-changing and property-changed notifications
            // instead of being snapshot-compared.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.LocationAttributeContract",
                typeof(global::LordaLin.Imms.Data.Entities.LocationAttributeContract),
                baseEntityType,
                changeTrackingStrategy: Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id lives on the DataEntity base with a private "id" field. Because lookups use
            // DeclaredOnly, they must name the declaring type. Field access bypasses the property
            // setter. A value of 0 tells EF the key is unset and must be generated on insert, and
            // changing Id after saving throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                sentinel: 0L);

            // AttributeId and Contract's members are declared on the generic EavAttributeContract
            // base closed over LocationAttribute, so reflection targets that type and its
            // auto-property backing fields. The value is nullable, never generated, and null is
            // its unset sentinel.
            var attributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavAttributeContract<global::LordaLin.Imms.Data.Entities.LocationAttribute>).GetProperty("AttributeId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavAttributeContract<global::LordaLin.Imms.Data.Entities.LocationAttribute>).GetField("<AttributeId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: default(long?),
                nullable: true);

            var contractId = runtimeEntityType.AddProperty(
                "ContractId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavAttributeContract<global::LordaLin.Imms.Data.Entities.LocationAttribute>).GetProperty("ContractId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavAttributeContract<global::LordaLin.Imms.Data.Entities.LocationAttribute>).GetField("<ContractId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: default(long?),
                nullable: true);

            // SyncId is nullable and, through the unique index further down, distinct among rows
            // that carry a value.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: default(long?),
                nullable: true);

            // SyncStatus is an enum declared on DataEntity and read and written through its
            // "syncStatus" field.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // The sentinel is given as provider value 0 and converted back to the enum, so
            // whatever DataSyncStatus member maps to 0 counts as "not set".
            syncStatus.SetSentinelFromProviderValue(0);

            // The primary key is the single Id column.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // A non-unique index on ContractId alone, for finding every row that belongs to one
            // contract.
            var index = runtimeEntityType.AddIndex(
                new[] { contractId });

            // Each non-null SyncId may appear on at most one row.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // Each attribute may be linked to a given contract only once. Because the index leads
            // with AttributeId, it also serves lookups by AttributeId alone, which is why only
            // ContractId needs the separate index above.
            var index1 = runtimeEntityType.AddIndex(
                new[] { attributeId, contractId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Relates each row to its LocationAttribute through AttributeId, adding navigations on
        /// both ends. This must run after Create on this type and after the principal has its "Id"
        /// key.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // FindKey returns the principal's key on Id. Cascade means deleting a
            // LocationAttribute also deletes every contract link that points to it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // The dependent-side reference is stored in the base class field "_attribute" and
            // filled from the loaded principal.
            var attribute = declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                clrType: typeof(global::LordaLin.Imms.Data.Entities.LocationAttribute),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavAttributeContract<global::LordaLin.Imms.Data.Entities.LocationAttribute>).GetProperty("Attribute", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavAttributeContract<global::LordaLin.Imms.Data.Entities.LocationAttribute>).GetField("_attribute", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            // The inverse collection on LocationAttribute is kept in its "contracts" field.
            // Registering it here lets EF fix up both sides when either end is loaded or changed.
            var attributeContractsInverse = principalEntityType.AddNavigation("Contracts",
                runtimeForeignKey,
                onDependent: false,
                clrType: typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.LocationAttributeContract>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.LocationAttribute).GetProperty("Contracts", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.LocationAttribute).GetField("contracts", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Relates each row to its Contract through ContractId, with a navigation only on this
        /// side, so Contract has no collection of these links.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Restrict means EF will not delete dependents automatically, so removing a Contract
            // while links still point at it fails instead of cascading.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ContractId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

            // The reference is held in the base class field "_contract" and, like the others,
            // accessed directly through the field.
            var contract = declaringEntityType.AddNavigation("Contract",
                runtimeForeignKey,
                onDependent: true,
                clrType: typeof(global::LordaLin.Imms.Data.Entities.Contract),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavAttributeContract<global::LordaLin.Imms.Data.Entities.LocationAttribute>).GetProperty("Contract", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavAttributeContract<global::LordaLin.Imms.Data.Entities.LocationAttribute>).GetField("_contract", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Adds the relational mapping settings, to be applied once the entity type exists.
        /// </summary>
        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // The null function, schema, SQL query, view and view schema leave this entity mapped
            // only to a table in the default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows are stored in the table "LocationAttributeContract", whatever the DbSet or
            // class is called.
            runtimeEntityType.AddAnnotation("Relational:TableName", "LocationAttributeContract");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
