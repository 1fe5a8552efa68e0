/*
 * Describes to Entity Framework Core how the ContractPrintoutTemplate entity maps to its table.
 * Create registers the type under the given model with its scalar properties, primary key and
 * indexes. CreateForeignKey1 and CreateForeignKey2 then link it to Contract and to FileMetaData.
 * They do this by looking up, by name, the properties and principal keys that the Create methods
 * added. Because of that lookup, Create must have run for this type and for both principal types
 * before either foreign-key method is called. CreateAnnotations sets the relational names.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ValueGeneration;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class ContractPrintoutTemplateEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The counts passed here describe everything added for this type across the methods
            // below. That is seven properties, two foreign keys, three unnamed indexes and one
            // key, plus two navigations, and both navigations are added in the foreign-key
            // methods. Adding a property, index or relationship elsewhere in this class means the
            // matching count here changes too.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.ContractPrintoutTemplate",
                typeof(ContractPrintoutTemplate),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 7,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id is declared on the DataEntity base class, so both the property and the private id
            // field are looked up there. PropertyAccessMode.Field makes EF read and write the
            // field directly, skipping any logic in the property. With ValueGenerated.OnAdd and
            // sentinel 0L, a new entity whose Id is still 0 gets its value generated on insert.
            // afterSaveBehavior Throw makes changing Id after it has been saved an error.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: 0L);
            
            // ContractId is an auto-property, so its field is found under the backing-field name
            // form shown. Renaming the property changes that field name as well, and the lookup
            // here must follow.
            var contractId = runtimeEntityType.AddProperty(
                "ContractId",
                typeof(long?),
                propertyInfo: typeof(ContractPrintoutTemplate).GetProperty("ContractId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ContractPrintoutTemplate).GetField("<ContractId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            
            // Entity holds an ImmsEntity value on the object but is stored in the database as a
            // string column. Null is allowed.
            var entity = runtimeEntityType.AddProperty(
                "Entity",
                typeof(ImmsEntity?),
                propertyInfo: typeof(ContractPrintoutTemplate).GetProperty("Entity", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ContractPrintoutTemplate).GetField("entity", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));
            
            var fileMetaDataId = runtimeEntityType.AddProperty(
                "FileMetaDataId",
                typeof(long?),
                propertyInfo: typeof(ContractPrintoutTemplate).GetProperty("FileMetaDataId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ContractPrintoutTemplate).GetField("<FileMetaDataId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(ContractPrintoutTemplate).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ContractPrintoutTemplate).GetField("name", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            
            // SyncId is declared on DataEntity like Id. It is nullable, and the unique index added
            // below keeps two templates from sharing the same SyncId.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The SyncStatus value whose stored form is 0 acts as the "not set" marker. EF
            // compares against it when deciding whether the property has been assigned.
            syncStatus.SetSentinelFromProviderValue(0);

            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // This index on FileMetaDataId is not unique, so several templates may point at the
            // same file record.
            var contractServicesFileTemplateFKey = runtimeEntityType.AddIndex(
                new[] { fileMetaDataId });

            // Unique index: a given SyncId may belong to only one template row.
            var contractServicesFileTemplateSPK = runtimeEntityType.AddIndex(
                new[] { syncId }, unique: true);

            // No two templates may share all four of ContractId, Entity, FileMetaDataId and Name.
            // For example, contract 5 with one Entity value, file 12 and name "Invoice" may appear
            // once, while a row differing in any one of the four is allowed.
            var contractServicesFileTemplateUnique = runtimeEntityType.AddIndex(
                new[] { contractId, entity, fileMetaDataId, name }, unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// FindProperty and FindKey look up what the Create methods registered, and the ! operators
        /// only silence null warnings. Calling this before both entity types exist therefore finds
        /// nothing to link.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // ContractId is linked to the principal's Id key. Cascade delete removes a contract's
            // templates when the contract is deleted. required false lets ContractId be null, so a
            // template can exist without a contract.
            var contractServicesFileTemplateContractServicesFileTemplate1 = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ContractId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false);

            // The same foreign key gets navigations on both ends: a Contract reference on the
            // template and, below, the PrintoutTemplates collection on Contract.
            var contract = declaringEntityType.AddNavigation("Contract",
                foreignKey: contractServicesFileTemplateContractServicesFileTemplate1,
                onDependent: true,
                typeof(Contract),
                propertyInfo: typeof(ContractPrintoutTemplate).GetProperty("Contract", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ContractPrintoutTemplate).GetField("contract", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            principalEntityType.AddNavigation("PrintoutTemplates",
                foreignKey: contractServicesFileTemplateContractServicesFileTemplate1,
                onDependent: false,
                typeof(ICollection<ContractPrintoutTemplate>),
                propertyInfo: typeof(Contract).GetProperty("PrintoutTemplates", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Contract).GetField("printoutTemplates", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return contractServicesFileTemplateContractServicesFileTemplate1;
        }

        /// <summary>
        /// Follows the same pattern as CreateForeignKey1, but for FileMetaDataId, and only the
        /// template side gets a navigation, so FileMetaData has none back to its templates.
        /// Deleting a FileMetaData row cascades to the templates that reference it.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var contractServicesFileTemplateFileMetaData1 = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("FileMetaDataId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false);

            var fileMetaData = declaringEntityType.AddNavigation("FileMetaData",
                foreignKey: contractServicesFileTemplateFileMetaData1,
                onDependent: true,
                typeof(FileMetaData),
                propertyInfo: typeof(ContractPrintoutTemplate).GetProperty("FileMetaData", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ContractPrintoutTemplate).GetField("fileMetaData", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            return contractServicesFileTemplateFileMetaData1;
        }

        /// <summary>
        /// Maps the type to a table named ContractPrintoutTemplate. The null function, SQL query
        /// and view entries mean it is mapped to none of those, and a null schema leaves the schema
        /// to the model default.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "ContractPrintoutTemplate");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
