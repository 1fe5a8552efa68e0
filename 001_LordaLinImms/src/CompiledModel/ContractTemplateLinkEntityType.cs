/*
 * Describes the ContractTemplateLink entity to Entity Framework Core as runtime metadata: its
 * columns, keys, indexes, its two links to Contract and its table mapping. Create registers the
 * entity type, its eight properties, its primary key and its three indexes. CreateForeignKey1 and
 * CreateForeignKey2 then attach the ContractId and TemplateId relationships to Contract.
 * CreateAnnotations sets the relational mapping. Create must run before either foreign key method,
 * because they look up ContractId and TemplateId by name on the type it built, and the principal
 * type must already have its Id key.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class ContractTemplateLinkEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts match what follows and must change with it: eight AddProperty calls, two
            // dependent-side navigations (Contract and Template), two foreign keys, three indexes
            // and one key. This change-tracking strategy requires the entity to raise property
            // changing and changed notifications.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.ContractTemplateLink",
                typeof(ContractTemplateLink),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 8,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id, SyncId and SyncStatus are looked up on DataEntity with DeclaredOnly, so they
            // must be declared there rather than on ContractTemplateLink. Id is generated by the
            // store on insert, 0 marks it as not yet assigned, and modifying it after saving
            // throws.
            var idProperty = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // ContractId and TemplateId map to auto-property backing fields. Field access mode
            // means EF reads and writes the field directly and skips any property accessor logic.
            var contractId = runtimeEntityType.AddProperty(
                "ContractId",
                typeof(long?),
                propertyInfo: typeof(ContractTemplateLink).GetProperty("ContractId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ContractTemplateLink).GetField("<ContractId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: default);

            runtimeEntityType.AddProperty(
                "Inactive",
                typeof(bool),
                propertyInfo: typeof(ContractTemplateLink).GetProperty("Inactive", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ContractTemplateLink).GetField("inactive", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            // LastApplied passes through DateTimeValueConverter both when it is written to the
            // store and when it is read back.
            runtimeEntityType.AddProperty(
                "LastApplied",
                typeof(DateTime?),
                propertyInfo: typeof(ContractTemplateLink).GetProperty("LastApplied", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ContractTemplateLink).GetField("lastApplied", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // Section is a nullable ContractSection enum held as a string in the store column.
            var section = runtimeEntityType.AddProperty(
                "Section",
                typeof(ContractSection?),
                propertyInfo: typeof(ContractTemplateLink).GetProperty("Section", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ContractTemplateLink).GetField("section", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: default);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is given as the store value 0 rather than as an enum member. EF treats
            // a SyncStatus equal to it as "not set".
            syncStatus.SetSentinelFromProviderValue(0);

            var templateId = runtimeEntityType.AddProperty(
                "TemplateId",
                typeof(long?),
                propertyInfo: typeof(ContractTemplateLink).GetProperty("TemplateId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ContractTemplateLink).GetField("<TemplateId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: default);

            // The primary key is Id alone. Both foreign keys below target the principal's Id key,
            // so that key must exist on the principal type too.
            var key = runtimeEntityType.AddKey(
                new[] { idProperty });
            runtimeEntityType.SetPrimaryKey(key);

            // Unique index: at most one link row can carry a given SyncId.
            var index = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // Non-unique index on TemplateId, so many links can point at the same template.
            var index0 = runtimeEntityType.AddIndex(
                new[] { templateId });

            // Unique on the pair, so a contract has at most one link per section. For example, a
            // second row with ContractId 5 and the same Section as an existing row for contract 5
            // is rejected by the store.
            var index1 = runtimeEntityType.AddIndex(
                new[] { contractId, section },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Relates ContractId to the principal's Id with cascade delete, so deleting a contract
        /// deletes its link rows. The relationship is navigable both ways: Contract on the link and
        /// the TemplateLinks collection on Contract.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ContractId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false);

            var contract = declaringEntityType.AddNavigation("Contract",
                runtimeForeignKey,
                onDependent: true,
                typeof(Contract),
                propertyInfo: typeof(ContractTemplateLink).GetProperty("Contract", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ContractTemplateLink).GetField("contract", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // TemplateLinks is backed by the templateLinks field on Contract, so EF fills that
            // field directly.
            var templateLinks = principalEntityType.AddNavigation("TemplateLinks",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<ContractTemplateLink>),
                propertyInfo: typeof(Contract).GetProperty("TemplateLinks", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Contract).GetField("templateLinks", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Relates TemplateId to the principal's Id, also with cascade delete. Template is typed as
        /// Contract, so a template is itself a Contract row. This side has no inverse collection,
        /// so from a Contract the links naming it as template are reachable only by query.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TemplateId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false);

            var template = declaringEntityType.AddNavigation("Template",
                runtimeForeignKey,
                onDependent: true,
                typeof(Contract),
                propertyInfo: typeof(ContractTemplateLink).GetProperty("Template", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ContractTemplateLink).GetField("template", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// The null entries leave schema, view, function and SQL query unset. The entity therefore
        /// maps to a plain table named ContractTemplateLink.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "ContractTemplateLink");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
