/*
 * Builds the EF Core runtime metadata for the ContractFormTemplate entity: six properties, a
 * primary key on Id, three indexes, two foreign keys with their navigations, and its relational
 * table mapping. Create must run before either foreign key method, because those methods look up
 * ContractId and FileMetaDataId by name on the entity type it registers. They also expect the
 * principal types to already have a key on Id. CreateForeignKey1 ties each template to a required
 * Contract and wires navigations on both sides. CreateForeignKey2 ties it to an optional
 * FileMetaData, with a navigation on the template side only.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ValueGeneration;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Marked as EF-internal metadata; edits must keep the counts, names and reflection lookups in
    /// step with the entity classes.
    /// </summary>
    [EntityFrameworkInternal]
    public class ContractFormTemplateEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The declared counts must match what is added below: six properties, two navigations
            // (Contract, FileMetaData), two foreign keys, three unnamed indexes and one key. This
            // change-tracking strategy requires the entity to raise both property-changing and
            // property-changed notifications.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.ContractFormTemplate",
                typeof(ContractFormTemplate),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 6,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id is declared on the DataEntity base, so DeclaredOnly reflection has to target
            // DataEntity rather than ContractFormTemplate. Changing it after saving throws, and a
            // value of 0 marks it as not yet generated, so the database assigns it on insert.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: 0L);

            // Non-nullable and backed by the compiler's auto-property field; 0 is the unset
            // sentinel.
            var contractId = runtimeEntityType.AddProperty(
                "ContractId",
                typeof(long),
                propertyInfo: typeof(ContractFormTemplate).GetProperty("ContractId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ContractFormTemplate).GetField("<ContractId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: 0L);

            // Nullable, so a template can exist without linked file metadata.
            var fileMetaDataId = runtimeEntityType.AddProperty(
                "FileMetaDataId",
                typeof(long?),
                propertyInfo: typeof(ContractFormTemplate).GetProperty("FileMetaDataId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ContractFormTemplate).GetField("<FileMetaDataId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                afterSaveBehavior: PropertySaveBehavior.Save);

            // Stored through the private fileName field and capped at 255 characters.
            var fileName = runtimeEntityType.AddProperty(
                "FileName",
                typeof(string),
                propertyInfo: typeof(ContractFormTemplate).GetProperty("FileName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ContractFormTemplate).GetField("fileName", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 255,
                afterSaveBehavior: PropertySaveBehavior.Save);

            // Like Id, this and SyncStatus live on DataEntity, so reflection targets the base
            // type.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                afterSaveBehavior: PropertySaveBehavior.Save);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            // An enum value whose stored value is 0 counts as unset, matching the default of
            // DataSyncStatus.
            syncStatus.SetSentinelFromProviderValue(0);

            // The single key is Id alone, and it becomes the primary key that the foreign keys of
            // dependents resolve against.
            var key = runtimeEntityType.AddKey(new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            runtimeEntityType.AddIndex(new[] { contractId }, name: null, unique: false);
            runtimeEntityType.AddIndex(new[] { fileMetaDataId }, name: null, unique: false);
            // Unlike the two foreign-key indexes, this one is unique, so no two templates may
            // share a SyncId value.
            runtimeEntityType.AddIndex(new[] { syncId }, name: null, unique: true);
            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Required with cascade delete: ContractId must point at an existing Contract, and
            // deleting that Contract deletes its templates.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(
                new[] { declaringEntityType.FindProperty("ContractId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            // Dependent-side navigation, reached through the private contract field.
            declaringEntityType.AddNavigation("Contract",
                runtimeForeignKey,
                onDependent: true,
                typeof(Contract),
                propertyInfo: typeof(ContractFormTemplate).GetProperty("Contract", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ContractFormTemplate).GetField("contract", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            // Inverse collection on Contract, so loading or fixing up either side keeps both in
            // sync.
            principalEntityType.AddNavigation("ContractFormTemplates",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<ContractFormTemplate>),
                propertyInfo: typeof(Contract).GetProperty("ContractFormTemplates", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Contract).GetField("contractFormTemplates", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Not marked required, so a null FileMetaDataId is allowed; when a referenced
            // FileMetaData row is deleted, the template is deleted with it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(
                new[] { declaringEntityType.FindProperty("FileMetaDataId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // Only the template side gets a navigation; FileMetaData exposes no collection of
            // templates.
            declaringEntityType.AddNavigation("FileMetaData",
                runtimeForeignKey,
                onDependent: true,
                typeof(FileMetaData),
                propertyInfo: typeof(ContractFormTemplate).GetProperty("FileMetaData", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ContractFormTemplate).GetField("fileMetaData", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null function, schema, SQL query and view entries state explicitly that the entity
            // maps to a plain table only.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Table name used for queries and saves against this entity.
            runtimeEntityType.AddAnnotation("Relational:TableName", "ContractFormTemplate");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
