/*
 * Describes UserPermissionContract, a row pairing one UserPermission with one Contract, to the EF
 * Core runtime model. Create adds the five properties (three inherited from DataEntity), the Id
 * key and three indexes. CreateForeignKey1 links ContractId to a Contract and CreateForeignKey2
 * links UserPermissionId to a UserPermission, whose Contracts collection lists these rows. Both
 * foreign-key methods look up properties by name, so Create must run first, and each principal
 * must already have its Id key. CreateAnnotations maps the type to its table.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel {
    [EntityFrameworkInternal]
    public class UserPermissionContractEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // Counts are capacity hints matching what is added: five properties, the two
            // navigations declared on this type, two foreign keys, three indexes and one key. The
            // strategy requires change notifications from the entity.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.UserPermissionContract",
                typeof(global::LordaLin.Imms.Data.Entities.UserPermissionContract),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id, SyncId and SyncStatus are declared on DataEntity, and DeclaredOnly lookups find
            // members only on their declaring type, so reflection must target DataEntity rather
            // than this class. ValueGenerated.OnAdd with sentinel 0 means an Id of 0 is left for
            // the database to assign on insert, and changing it after a save throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // The field is the auto-property's backing field, so Field access writes it without
            // calling the setter. Sentinel 0 marks the foreign key as not yet set.
            var contractId = runtimeEntityType.AddProperty(
                "ContractId",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.UserPermissionContract).GetProperty("ContractId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.UserPermissionContract).GetField("<ContractId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            // SyncId is the only nullable property here, so it may stay null.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The enum's sentinel is given as the store value 0 and converted to the enum, so an
            // enum whose store value is 0 counts as unset.
            syncStatus.SetSentinelFromProviderValue(0);

            var userPermissionId = runtimeEntityType.AddProperty(
                "UserPermissionId",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.UserPermissionContract).GetProperty("UserPermissionId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.UserPermissionContract).GetField("<UserPermissionId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // This non-unique index on ContractId supports lookups from a contract to its rows.
            var index = runtimeEntityType.AddIndex(
                new[] { contractId });

            // Unique, so no two rows may share a SyncId value.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // This unique pair lets each contract appear once per permission: a second row (5, 9)
            // for permission 5 and contract 9 fails. It also serves lookups by UserPermissionId,
            // so no separate index on that column is added.
            var index1 = runtimeEntityType.AddIndex(
                new[] { userPermissionId, contractId },
                unique: true);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The required link means a row cannot exist without its Contract, and Cascade deletes
            // the rows when the Contract is deleted. Ownership is false, so the row is a normal
            // entity.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ContractId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true,
                ownership: false);

            // Only the dependent side gets a navigation here; Contract gets no inverse collection
            // from this relationship.
            var contract = declaringEntityType.AddNavigation("Contract",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Contract),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.UserPermissionContract).GetProperty("Contract", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.UserPermissionContract).GetField("contract", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // This is the same cascade, required and non-owned setup, this time toward
            // UserPermission, so deleting a permission removes its contract rows.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UserPermissionId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true,
                ownership: false);

            // Contract is read through the contract field on the row, because access mode is
            // Field.
            var userPermission = declaringEntityType.AddNavigation("UserPermission",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.UserPermission),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.UserPermissionContract).GetProperty("UserPermission", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.UserPermissionContract).GetField("userPermission", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // The inverse collection on UserPermission is typed ICollection and backed by its
            // contracts field. It lets the permission's rows be loaded or fixed up from either
            // end.
            var contracts = principalEntityType.AddNavigation("Contracts",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<global::LordaLin.Imms.Data.Entities.UserPermissionContract>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.UserPermission).GetProperty("Contracts", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.UserPermission).GetField("contracts", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Only TableName gets a value, so the entity maps to table UserPermissionContract in
            // the default schema; the nulls mean no function, raw SQL or view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "UserPermissionContract");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
