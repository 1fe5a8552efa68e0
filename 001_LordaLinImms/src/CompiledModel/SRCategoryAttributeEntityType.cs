/*
 * Builds the EF Core runtime metadata for the SRCategoryAttribute entity. Create registers the
 * entity type with its fifteen scalar properties, its primary key and its eight indexes. Each of
 * the six CreateForeignKeyN methods adds one foreign key from a nullable Id column to a
 * principal's Id key, along with the navigation on this entity. CreateAnnotations maps the type to
 * its table. Create must run first, because the foreign key methods look up the properties it
 * added by name, and each principal type must already carry an Id key. Properties come from three
 * CLR types: DataEntity (Id and the sync fields), EavAssociation (the shared attribute-association
 * fields) and SRCategoryAttribute itself (category, contract and symptom condition).
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    ///     Represents the entity type 'LordaLin.Imms.Data.Entities.SRCategoryAttribute'.
    /// </summary>
    [EntityFrameworkInternal]
    public class SRCategoryAttributeEntityType
    {
        /// <summary>
        /// Returns the registered type so the caller can pass it to the foreign key and annotation
        /// methods. The count arguments match the members added below: 15 AddProperty calls, one
        /// key, six foreign keys from the CreateForeignKeyN methods, and eight AddIndex calls.
        /// Change them together with those members.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // ChangingAndChangedNotificationsWithOriginalValues tells EF that SRCategoryAttribute
            // instances raise property-changing and property-changed notifications. EF still keeps
            // a snapshot of original values for detecting updates.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRCategoryAttribute",
                typeof(SRCategoryAttribute),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyCount: 15,
                navigationCount: 8,
                complexPropertyCount: 0,
                propertyBag: false,
                keyCount: 1,
                foreignKeyCount: 6,
                unnamedIndexCount: 8);

            // Id is declared on the DataEntity base, and EF reads and writes its private field
            // "id" directly instead of going through the property. With ValueGenerated.OnAdd and a
            // sentinel of 0L, an entity whose Id is still 0 has its key generated on insert. After
            // saving, any change to Id throws.
            var Id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // AttributeId maps to the auto-property's backing field on EavAssociation. It is
            // nullable, which lets the foreign key in CreateForeignKey1 be optional.
            var AttributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(EavAssociation).GetProperty("AttributeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(EavAssociation).GetField("<AttributeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Behavior is a nullable FieldBehavior enum whose provider type is string. The column
            // therefore holds the enum as text instead of a number, and null stays null.
            var Behavior = runtimeEntityType.AddProperty(
                "Behavior",
                typeof(FieldBehavior?),
                propertyInfo: typeof(EavAssociation).GetProperty("Behavior", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(EavAssociation).GetField("behavior", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // CategoryId is declared on SRCategoryAttribute itself, not on the shared
            // EavAssociation base. It is the leading column of the composite unique index below.
            var CategoryId = runtimeEntityType.AddProperty(
                "CategoryId",
                typeof(long?),
                propertyInfo: typeof(SRCategoryAttribute).GetProperty("CategoryId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(SRCategoryAttribute).GetField("<CategoryId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Optional reference to a default choice. CreateForeignKey3 clears it to null when
            // that choice is deleted.
            var ChoiceDefaultValueId = runtimeEntityType.AddProperty(
                "ChoiceDefaultValueId",
                typeof(long?),
                propertyInfo: typeof(EavAssociation).GetProperty("ChoiceDefaultValueId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(EavAssociation).GetField("<ChoiceDefaultValueId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // ContractId comes from SRCategoryAttribute. It appears in both its own index and the
            // composite unique index.
            var ContractId = runtimeEntityType.AddProperty(
                "ContractId",
                typeof(long?),
                propertyInfo: typeof(SRCategoryAttribute).GetProperty("ContractId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(SRCategoryAttribute).GetField("<ContractId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Optional reference to a default file. CreateForeignKey5 clears it to null when that
            // file is deleted.
            var DefaultFileId = runtimeEntityType.AddProperty(
                "DefaultFileId",
                typeof(long?),
                propertyInfo: typeof(EavAssociation).GetProperty("DefaultFileId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(EavAssociation).GetField("<DefaultFileId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The maxLength of 10485760 is 10 × 1024 × 1024 characters, so a default value can be
            // far larger than a Formula.
            var DefaultValue = runtimeEntityType.AddProperty(
                "DefaultValue",
                typeof(string),
                propertyInfo: typeof(EavAssociation).GetProperty("DefaultValue", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(EavAssociation).GetField("defaultValue", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 10485760);

            // Formula is capped at 8000 characters. Values longer than that may be rejected or cut
            // off by the database provider.
            var Formula = runtimeEntityType.AddProperty(
                "Formula",
                typeof(string),
                propertyInfo: typeof(EavAssociation).GetProperty("Formula", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(EavAssociation).GetField("formula", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 8000);

            // Nullable int with no default or generation. EF stores null when the association sets
            // no maximum.
            var InstanceCountMax = runtimeEntityType.AddProperty(
                "InstanceCountMax",
                typeof(int?),
                propertyInfo: typeof(EavAssociation).GetProperty("InstanceCountMax", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(EavAssociation).GetField("instanceCountMax", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Every LastModified value passes through DateTimeValueConverter when written to and
            // read from the database. The value stored can therefore differ from the in-memory
            // DateTime.
            var LastModified = runtimeEntityType.AddProperty(
                "LastModified",
                typeof(DateTime?),
                propertyInfo: typeof(EavAssociation).GetProperty("LastModified", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(EavAssociation).GetField("lastModified", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // SymptomConditionId is the only foreign key column declared on SRCategoryAttribute
            // whose deletion rule is SetNull rather than Cascade.
            var SymptomConditionId = runtimeEntityType.AddProperty(
                "SymptomConditionId",
                typeof(long?),
                propertyInfo: typeof(SRCategoryAttribute).GetProperty("SymptomConditionId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(SRCategoryAttribute).GetField("<SymptomConditionId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // SyncId is nullable, yet the unique index below means two rows can never share the
            // same non-null SyncId.
            var SyncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // SyncStatus is a non-nullable enum from DataEntity. EF always writes a value for it.
            var SyncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false);
            // The sentinel is given in provider terms. The enum value whose stored form is 0
            // counts as "not set" when EF decides on insert whether the property was assigned.
            SyncStatus.SetSentinelFromProviderValue(0);

            // Uuid is limited to 36 characters and has a unique index below, so each row's Uuid
            // must be distinct when present.
            var Uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(EavAssociation).GetProperty("Uuid", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(EavAssociation).GetField("uuid", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);

            // The single-column key on Id is the key that other entities' foreign keys target.
            // This file's foreign key methods look up the same shape of key on each principal.
            var key = runtimeEntityType.AddKey(
                new[] { Id });
            runtimeEntityType.SetPrimaryKey(key);

            // Each foreign key column except CategoryId gets its own non-unique index. This speeds
            // joins and the cascade or set-null work done when a principal row is deleted.
            var index = runtimeEntityType.AddIndex(
                new[] { AttributeId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { ChoiceDefaultValueId });

            var index1 = runtimeEntityType.AddIndex(
                new[] { ContractId });

            var index2 = runtimeEntityType.AddIndex(
                new[] { DefaultFileId });

            var index3 = runtimeEntityType.AddIndex(
                new[] { SymptomConditionId });

            // Unique index: a second row with the same non-null SyncId fails on save.
            var index4 = runtimeEntityType.AddIndex(
                new[] { SyncId },
                unique: true);

            // Unique index: a second row with the same non-null Uuid fails on save.
            var index5 = runtimeEntityType.AddIndex(
                new[] { Uuid },
                unique: true);

            // A given attribute can appear only once per category and contract pair. For example,
            // a second row with CategoryId 5, ContractId 7 and AttributeId 12 is rejected. Because
            // CategoryId leads this index, lookups by CategoryId can use it, which is why
            // CategoryId has no separate index.
            var index6 = runtimeEntityType.AddIndex(
                new[] { CategoryId, ContractId, AttributeId },
                unique: true);

            // Navigations and foreign keys are not attached here. The CreateForeignKeyN methods
            // add them later, using this returned type.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links AttributeId to the principal's Id key. The ! operators assume Create has already
        /// added AttributeId and the principal has an Id key. Cascade deletes these association
        /// rows when their attribute is deleted. Because required is false, a row with a null
        /// AttributeId is allowed.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false);

            // The navigation's property is looked up on the closed generic
            // EavAssociation<SRAttribute>, which exposes it typed as SRAttribute. Its backing
            // field "attribute" is on the non-generic EavAssociation, so EF reads and writes that
            // shared field.
            var Attribute = declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(SRAttribute),
                propertyInfo: typeof(EavAssociation<SRAttribute>).GetProperty("Attribute", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(EavAssociation).GetField("attribute", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links CategoryId to the category's Id. Deleting a category cascades to its attribute
        /// associations. Because required is false, CategoryId may stay null.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CategoryId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false);

            // Category is backed by the private field categoryValue on SRCategoryAttribute. With
            // field access, EF populates it without running the property setter.
            var Category = declaringEntityType.AddNavigation("Category",
                runtimeForeignKey,
                onDependent: true,
                typeof(SRCategory),
                propertyInfo: typeof(SRCategoryAttribute).GetProperty("Category", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(SRCategoryAttribute).GetField("categoryValue", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links ChoiceDefaultValueId to the choice's Id. SetNull means deleting the choice keeps
        /// this row and only clears the column, which works because the column is nullable.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ChoiceDefaultValueId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // The navigation type is written as Data.Entities.AttributeChoice, a qualified name
            // rather than the short AttributeChoice. Its property and field both come from the
            // EavAssociation base.
            var ChoiceDefaultValue = declaringEntityType.AddNavigation("ChoiceDefaultValue",
                runtimeForeignKey,
                onDependent: true,
                typeof(Data.Entities.AttributeChoice),
                propertyInfo: typeof(EavAssociation).GetProperty("ChoiceDefaultValue", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(EavAssociation).GetField("choiceDefaultValue", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links ContractId to the contract's Id. Deleting a contract cascades to these association
        /// rows. Because required is false, rows without a contract are allowed.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ContractId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false);

            // Contract is backed by the private field contractValue on SRCategoryAttribute.
            var Contract = declaringEntityType.AddNavigation("Contract",
                runtimeForeignKey,
                onDependent: true,
                typeof(Contract),
                propertyInfo: typeof(SRCategoryAttribute).GetProperty("Contract", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(SRCategoryAttribute).GetField("contractValue", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links DefaultFileId to the FileMetaData principal's Id. Deleting the file keeps this row
        /// and sets DefaultFileId to null.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey5(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DefaultFileId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // DefaultFile comes from the EavAssociation base, so it is mapped through that type's
            // property and its private defaultFile field.
            var DefaultFile = declaringEntityType.AddNavigation("DefaultFile",
                runtimeForeignKey,
                onDependent: true,
                typeof(FileMetaData),
                propertyInfo: typeof(EavAssociation).GetProperty("DefaultFile", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(EavAssociation).GetField("defaultFile", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links SymptomConditionId to the symptom condition's Id. Deleting the condition sets the
        /// column to null instead of deleting the association.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey6(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SymptomConditionId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // SymptomCondition is backed by the private field symptomConditionValue on
            // SRCategoryAttribute.
            var SymptomCondition = declaringEntityType.AddNavigation("SymptomCondition",
                runtimeForeignKey,
                onDependent: true,
                typeof(SRCategoryAttributeSymptomCondition),
                propertyInfo: typeof(SRCategoryAttribute).GetProperty("SymptomCondition", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(SRCategoryAttribute).GetField("symptomConditionValue", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to the table SRCategoryAttribute. The null schema, view, function and
        /// SQL query annotations mean it is read from and written to that table in the provider's
        /// default schema, not a view, function or raw SQL query.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "SRCategoryAttribute");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
