/*
 * Builds Entity Framework Core runtime metadata that maps the DeviceAttributeContract entity,
 * which links a DeviceAttribute to a Contract, to the DeviceAttributeContract table. Create
 * registers the entity type with its five properties, its primary key and three indexes.
 * CreateForeignKey1 and CreateForeignKey2 then find the AttributeId and ContractId properties by
 * name, so they only work after Create has run on the same entity type and after the principal
 * types have a key on Id. CreateAnnotations attaches the relational table mapping.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class DeviceAttributeContractEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts size the metadata collections and must match what this class adds. There
            // are five properties and two navigations declared on this type, since Contracts
            // belongs to the principal, plus two foreign keys, three indexes and one key.
            // ChangingAndChangedNotificationsWithOriginalValues makes EF Core rely on the entity
            // raising property changing and changed notifications instead of snapshot comparison,
            // while it still keeps original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DeviceAttributeContract",
                typeof(LordaLin.Imms.Data.Entities.DeviceAttributeContract),
                baseEntityType,
                false,
                ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id and the sync fields come from the DataEntity base class, and AttributeId and
            // ContractId come from the generic EavAttributeContract base. Field access makes EF
            // read and write the backing fields directly, bypassing the property accessors. The
            // sentinel 0L marks an unset key, so an Id of 0 gets a generated value on add while an
            // Id of 42 is kept. Throw rejects any change to Id after the entity has been saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Nullable, so a row may exist without an attribute. This column is the foreign key
            // used by CreateForeignKey1.
            var AttributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EavAttributeContract<LordaLin.Imms.Data.Entities.DeviceAttribute>).GetProperty("AttributeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EavAttributeContract<LordaLin.Imms.Data.Entities.DeviceAttribute>).GetField("<AttributeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Nullable foreign key to Contract, looked up by name in CreateForeignKey2.
            var ContractId = runtimeEntityType.AddProperty(
                "ContractId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EavAttributeContract<LordaLin.Imms.Data.Entities.DeviceAttribute>).GetProperty("ContractId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EavAttributeContract<LordaLin.Imms.Data.Entities.DeviceAttribute>).GetField("<ContractId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var SyncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var SyncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // Converts provider value 0 into the model's DataSyncStatus value and uses that value
            // as the property's "not set" sentinel.
            SyncStatus.SetSentinelFromProviderValue(0);

            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // This index on ContractId alone is non-unique, so many rows may share one contract.
            var unique = runtimeEntityType.AddIndex(
                new[] { ContractId },
                unique: false);

            // Unique, so two rows cannot share the same SyncId value.
            var unique0 = runtimeEntityType.AddIndex(
                new[] { SyncId },
                unique: true);

            // Unique over the pair, so AttributeId 5 with ContractId 7 may appear once, while
            // AttributeId 5 with ContractId 8 is a separate allowed row.
            var composite = runtimeEntityType.AddIndex(
                new[] { AttributeId, ContractId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links AttributeId to the principal's Id key. Cascade means deleting a DeviceAttribute
        /// also deletes its contract rows. The relationship is optional because AttributeId is
        /// nullable.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false,
                required: false,
                requiredDependent: false,
                ownership: false);

            // Dependent-side reference stored in the _attribute field of the generic base. Lazy
            // loading is enabled, so it loads on first access instead of with the query.
            var attribute = declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.DeviceAttribute),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EavAttributeContract<LordaLin.Imms.Data.Entities.DeviceAttribute>).GetProperty("Attribute", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EavAttributeContract<LordaLin.Imms.Data.Entities.DeviceAttribute>).GetField("_attribute", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                PropertyAccessMode.Field,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            // Inverse collection on DeviceAttribute, backed by its contracts field. It is
            // registered on the same foreign key, which lets EF keep both sides in sync.
            var contracts = principalEntityType.AddNavigation("Contracts",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<LordaLin.Imms.Data.Entities.DeviceAttributeContract>),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeviceAttribute).GetProperty("Contracts", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceAttribute).GetField("contracts", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                PropertyAccessMode.Field,
                eagerLoaded: false,
                lazyLoadingEnabled: true);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links ContractId to Contract.Id. Restrict means EF will not cascade a Contract delete to
        /// these rows, so deleting a contract that is still referenced fails rather than removing
        /// the links.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ContractId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Restrict,
                unique: false,
                required: false,
                requiredDependent: false,
                ownership: false);

            // Only the dependent side gets a navigation here, and no inverse collection is added
            // on Contract.
            var contract = declaringEntityType.AddNavigation("Contract",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.Contract),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EavAttributeContract<LordaLin.Imms.Data.Entities.DeviceAttribute>).GetProperty("Contract", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EavAttributeContract<LordaLin.Imms.Data.Entities.DeviceAttribute>).GetField("_contract", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                PropertyAccessMode.Field,
                eagerLoaded: false,
                lazyLoadingEnabled: true);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Null schema, view, function and SQL query values leave the type mapped only to the named
        /// table in the default schema.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "DeviceAttributeContract");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
