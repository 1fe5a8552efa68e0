/*
 * Builds the Entity Framework Core runtime metadata for AssetAttributeContract, a row that links
 * an AssetAttribute to a Contract. Create registers the entity type with its five properties, its
 * primary key and three indexes. CreateForeignKey1 and CreateForeignKey2 then take this type and a
 * principal type and add the Attribute and Contract relationships with their navigations.
 * CreateAnnotations maps the type to its table. Create must run before the foreign key methods,
 * because they look up AttributeId, ContractId and Id by name and expect those properties to exist
 * already.
 */
using System.Collections.Generic;
using System.Reflection;
using LordaLin.Imms;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class AssetAttributeContractEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts declared here agree with what this file adds to the type: five
            // properties, one key, three indexes, and two foreign keys with their two navigations.
            // The change tracking strategy requires the entity class to raise both
            // property-changing and property-changed notifications, so original values come from
            // those events rather than from snapshots.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetAttributeContract",
                typeof(AssetAttributeContract),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id is inherited from DataEntity and read and written through the private id field.
            // The sentinel 0L means an Id of 0 counts as unset, so the store generates a value on
            // insert. Changing Id after the entity is saved throws.
            var Id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // AttributeId and ContractId are declared on the generic base
            // EavAttributeContract<AssetAttribute> and reached through their auto-property backing
            // fields. They are nullable, so a row may exist without either link.
            var AttributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(EavAttributeContract<AssetAttribute>).GetProperty("AttributeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavAttributeContract<AssetAttribute>).GetField("<AttributeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var ContractId = runtimeEntityType.AddProperty(
                "ContractId",
                typeof(long?),
                propertyInfo: typeof(EavAttributeContract<AssetAttribute>).GetProperty("ContractId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavAttributeContract<AssetAttribute>).GetField("<ContractId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // SyncId is nullable and gets a unique index below, so no two rows may share a
            // non-null SyncId.
            var SyncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var SyncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is given as the provider value 0, so a SyncStatus that is stored as 0
            // is treated as not set.
            SyncStatus.SetSentinelFromProviderValue(0);

            var key = runtimeEntityType.AddKey(
                new[] { Id });
            runtimeEntityType.SetPrimaryKey(key);

            // The composite index at the end leads with AttributeId, so it cannot serve lookups by
            // ContractId alone. This separate index covers those lookups.
            var index = runtimeEntityType.AddIndex(
                new[] { ContractId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { SyncId },
                unique: true);

            // This unique pair stops the same attribute from being linked to the same contract
            // twice. For example, a second row with AttributeId 5 and ContractId 9 would be
            // rejected.
            var index1 = runtimeEntityType.AddIndex(
                new[] { AttributeId, ContractId },
                unique: true);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The principal must already have a key on its Id property. Cascade means deleting an
            // AssetAttribute also deletes its rows here.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            var Attribute = declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(AssetAttribute),
                propertyInfo: typeof(EavAttributeContract<AssetAttribute>).GetProperty("Attribute", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavAttributeContract<AssetAttribute>).GetField("_attribute", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // This is the inverse collection on AssetAttribute, backed by its contracts field. It
            // lets an attribute reach all of its contract rows.
            var Contracts = principalEntityType.AddNavigation("Contracts",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<AssetAttributeContract>),
                propertyInfo: typeof(AssetAttribute).GetProperty("Contracts", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssetAttribute).GetField("contracts", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Restrict blocks deleting a Contract while any row here still references it. Unlike
            // the attribute side, these rows are not removed along with their principal.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ContractId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Restrict);

            var Contract = declaringEntityType.AddNavigation("Contract",
                runtimeForeignKey,
                onDependent: true,
                typeof(Contract),
                propertyInfo: typeof(EavAttributeContract<AssetAttribute>).GetProperty("Contract", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavAttributeContract<AssetAttribute>).GetField("_contract", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null annotations leave the type unmapped to any function, schema, SQL query or
            // view. Only the table name carries a value.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssetAttributeContract");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
