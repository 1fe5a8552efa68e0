/*
 * Describes the ContractJobNumber link entity for an Entity Framework Core compiled model, which
 * ties a Contract row to a JobNumber row. Create registers the entity type with five properties,
 * an Id primary key and three indexes. CreateForeignKey1 and CreateForeignKey2 then add the two
 * foreign keys and the navigations on both ends, finding columns by name, so Create has to run on
 * the declaring type first. CreateAnnotations maps the type to its table.
 */
using System.Reflection;
using System.Collections.Generic;
using System.Text.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Holds only static factory methods and no state; each call adds metadata to the RuntimeModel
    /// or RuntimeEntityType it is given.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class ContractJobNumberEntityType
    {
        /// <summary>
        /// A null baseEntityType registers the type with no base type.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts passed here match what is added below: five properties, three indexes,
            // one key, and two foreign keys with the two navigations declared on this type. The
            // change tracking strategy expects the entity to raise both changing and changed
            // notifications, with original values kept.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.ContractJobNumber",
                typeof(global::LordaLin.Imms.Data.Entities.ContractJobNumber),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id belongs to the DataEntity base class and is read and written through its "id"
            // field. The sentinel 0L means an Id of 0 counts as unset, so a value is generated on
            // add, and changing Id after a save throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // ContractId is stored in the auto-property's compiler-generated backing field, and
            // field access skips any logic in the property accessors.
            var contractId = runtimeEntityType.AddProperty(
                "ContractId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ContractJobNumber).GetProperty("ContractId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ContractJobNumber).GetField("<ContractId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            var jobNumberId = runtimeEntityType.AddProperty(
                "JobNumberId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ContractJobNumber).GetProperty("JobNumberId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ContractJobNumber).GetField("<JobNumberId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // SyncId comes from DataEntity and is the only property here marked nullable; it also
            // has the unique index added below.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // SyncStatus is the DataSyncStatus enum from DataEntity, accessed through its
            // "syncStatus" field.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is set to the enum value whose provider value is 0 and is given in
            // provider terms.
            syncStatus.SetSentinelFromProviderValue(0);

            // The single-column key on Id becomes the primary key that the principal side of other
            // foreign keys would look up with FindKey.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique indexes on the two foreign key columns, so many link rows can share a
            // contract or a job number.
            var index = runtimeEntityType.AddIndex(
                new[] { contractId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { jobNumberId });

            // This unique index means no two link rows may hold the same SyncId value.
            var index1 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links ContractId to the principal's "Id" key. The principal is expected to be the
        /// Contract type, because the JobNumbers navigation below reflects on Contract. Cascade
        /// delete removes link rows when their contract is deleted, and unique false allows many
        /// links per contract.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ContractId")! }, 
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType, 
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false,
                required: true,
                requiredDependent: false);

            // Adds a reference from the link entity to its Contract. FieldDuringConstruction
            // writes the "contract" field while an entity is being materialized and goes through
            // the property at other times.
            var contract = declaringEntityType.AddNavigation("Contract",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Contract),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ContractJobNumber).GetProperty("Contract", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ContractJobNumber).GetField("contract", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.FieldDuringConstruction);

            // Contract.JobNumbers holds the link entities, not JobNumber objects, so reaching job
            // numbers from a contract takes two hops.
            var jobNumbers = principalEntityType.AddNavigation("JobNumbers",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.ContractJobNumber>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Contract).GetProperty("JobNumbers", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Contract).GetField("jobNumbers", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.FieldDuringConstruction);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same shape as CreateForeignKey1, but it ties JobNumberId to the "Id" key of the
        /// JobNumber type, again with cascade delete and many links per job number.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("JobNumberId")! }, 
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType, 
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false,
                required: true,
                requiredDependent: false);

            // Reference from the link entity to its JobNumber, backed by the "jobNumber" field.
            var jobNumber = declaringEntityType.AddNavigation("JobNumber",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.JobNumber),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ContractJobNumber).GetProperty("JobNumber", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ContractJobNumber).GetField("jobNumber", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.FieldDuringConstruction);

            // JobNumber.Contracts is an auto-property, so its compiler-generated backing field is
            // used while entities are materialized.
            var contracts = principalEntityType.AddNavigation("Contracts",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.ContractJobNumber>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.JobNumber).GetProperty("Contracts", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.JobNumber).GetField("<Contracts>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.FieldDuringConstruction);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Only the table name is set. Function, schema, SQL query, view and view schema are null,
        /// so the type maps to the ContractJobNumber table in the default schema and not to a view,
        /// function or query.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "ContractJobNumber");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
