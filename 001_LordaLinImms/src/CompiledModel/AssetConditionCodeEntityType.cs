/*
 * Describes how Entity Framework Core maps the AssetConditionCode entity: its columns, primary
 * key, indexes, four optional links and table mapping. Create builds the entity type inside a
 * RuntimeModel with sixteen properties, the Id key and seven indexes. The CreateForeignKey methods
 * must run after Create, and after each principal type has its Id key, because they look up
 * properties and keys by name. Each one attaches a foreign key and its dependent-side navigation.
 * CreateAnnotations then adds the relational annotations that bind the type to the
 * AssetConditionCode table.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ValueGeneration;

#pragma warning disable 219, 612, 618
#nullable enable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Marks the type as EF Core internal surface, so its shape follows the EF runtime model API
    /// rather than application conventions.
    /// </summary>
    [EntityFrameworkInternal]
    public class AssetConditionCodeEntityType
    {
        /// <summary>
        /// Registers the entity type and returns it so the caller can later pass it to the
        /// foreign-key and annotation methods; baseEntityType is forwarded unchanged and defaults
        /// to no base type.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The counts passed here size the type's storage up front and must match what is added
            // below: sixteen AddProperty calls, four foreign keys with navigations, seven indexes
            // and one key. The change-tracking strategy means the entity is expected to raise
            // property changing and changed notifications while EF still keeps original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetConditionCode",
                typeof(LordaLin.Imms.Data.Entities.AssetConditionCode),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 16,
                navigationCount: 4,
                foreignKeyCount: 4,
                unnamedIndexCount: 7,
                keyCount: 1);

            // Id is declared on the DataEntity base class, and DeclaredOnly lookups only find
            // members on the exact type, so reflection targets DataEntity here. A sentinel of 0
            // means an entity whose Id is still 0 gets a value generated on add, and Throw makes
            // any change to Id after saving an error.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);
            // The nullable enum is stored as a string column because providerPropertyType is
            // string. PropertyAccessMode.Field makes EF read and write the compliance field
            // directly, bypassing the property accessor.
            var compliance = runtimeEntityType.AddProperty(
                "Compliance",
                typeof(LordaLin.Imms.Client.AssetConditionCompliance?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetProperty("Compliance", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetField("compliance", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));
            // Created, LastModified and Updated each get their own DateTimeValueConverter
            // instance, which sits between the nullable DateTime in the entity and the stored
            // value.
            var created = runtimeEntityType.AddProperty(
                "Created",
                typeof(DateTime?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetProperty("Created", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetField("created", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new LordaLin.Imms.Data.DateTimeValueConverter());
            // Auto-properties have no named field, so the hidden backing field name is used to let
            // field access still work; the same applies to the other three foreign-key columns.
            var createdById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetProperty("CreatedById", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetField("<CreatedById>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // Description is limited to 4096 characters, and a null sentinel means null is treated
            // as the unset value.
            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetProperty("Description", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetField("description", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 4096,
                sentinel: null);
            // Disabled is the only non-nullable bool column; false is its unset value.
            var disabled = runtimeEntityType.AddProperty(
                "Disabled",
                typeof(bool),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetProperty("Disabled", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetField("disabled", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);
            var disposalConditionCodeId = runtimeEntityType.AddProperty(
                "DisposalConditionCodeId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetProperty("DisposalConditionCodeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetField("<DisposalConditionCodeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            var lastModified = runtimeEntityType.AddProperty(
                "LastModified",
                typeof(DateTime?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetProperty("LastModified", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetField("lastModified", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new LordaLin.Imms.Data.DateTimeValueConverter());
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetField("name", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);
            var supplyConditionCodeId = runtimeEntityType.AddProperty(
                "SupplyConditionCodeId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetProperty("SupplyConditionCodeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetField("<SupplyConditionCodeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // SyncId and SyncStatus also come from DataEntity, so, like Id, they are resolved on
            // the base type.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // SyncStatus has no sentinel argument; it is set on the next statement instead.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is given as the provider value 0 and converted back to the enum, so the
            // enum member stored as 0 counts as unset.
            syncStatus.SetSentinelFromProviderValue(0);
            var title = runtimeEntityType.AddProperty(
                "Title",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetProperty("Title", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetField("title", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);
            var updated = runtimeEntityType.AddProperty(
                "Updated",
                typeof(DateTime?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetProperty("Updated", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetField("updated", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new LordaLin.Imms.Data.DateTimeValueConverter());
            var updatedById = runtimeEntityType.AddProperty(
                "UpdatedById",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetProperty("UpdatedById", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetField("<UpdatedById>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // Usability, like Compliance, is a nullable enum stored as a string; it is also used
            // on its own in one of the indexes below.
            var usability = runtimeEntityType.AddProperty(
                "Usability",
                typeof(LordaLin.Imms.Client.AssetConditionUsability?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetProperty("Usability", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetField("usability", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // The single-column key on Id is the one key declared in Create, and each
            // CreateForeignKey method looks it up on its principal type in the same way.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Each of these three plain indexes covers one foreign-key or lookup column:
            // CreatedById, DisposalConditionCodeId and UpdatedById.
            var index = runtimeEntityType.AddIndex(
                new[] { createdById });

            var index0 = runtimeEntityType.AddIndex(
                new[] { disposalConditionCodeId });

            // A unique index on SyncId allows at most one row per sync identifier.
            var index1 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index2 = runtimeEntityType.AddIndex(
                new[] { updatedById });

            var index3 = runtimeEntityType.AddIndex(
                new[] { usability });

            // Uniqueness is on the pair, so a Name can repeat only with a different Compliance;
            // for example ("A", X) and ("A", Y) can both exist, but a second ("A", X) is rejected.
            var index4 = runtimeEntityType.AddIndex(
                new[] { name, compliance },
                unique: true);

            // Unique across the three columns together: two codes can share a supply and disposal
            // pairing only if their Compliance differs. Because SupplyConditionCodeId leads this
            // index, it is the only index that starts with that column.
            var index5 = runtimeEntityType.AddIndex(
                new[] { supplyConditionCodeId, disposalConditionCodeId, compliance },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links CreatedById to the principal's Id key; the principal type is passed in by the
        /// caller and its CLR type is User, per the navigation below.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The link is optional and not unique, so many codes can point at one principal.
            // SetNull means deleting the principal clears CreatedById instead of deleting the
            // code.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: false, required: false, requiredDependent: false, ownership: false);

            // Only the dependent-side navigation is added here, so the principal gets no inverse
            // collection from this method; EF fills the createdBy field directly.
            declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetProperty("CreatedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetField("createdBy", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern for DisposalConditionCodeId, which points at a DisposalConditionCode; the
        /// same column is indexed alone and inside the three-column unique index.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DisposalConditionCodeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: false, required: false, requiredDependent: false, ownership: false);

            declaringEntityType.AddNavigation("DisposalConditionCode",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.DisposalConditionCode),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetProperty("DisposalConditionCode", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetField("disposalConditionCode", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern for SupplyConditionCodeId, which points at a SupplyConditionCode and is
        /// indexed only as the first column of the three-column unique index.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SupplyConditionCodeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: false, required: false, requiredDependent: false, ownership: false);

            declaringEntityType.AddNavigation("SupplyConditionCode",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.SupplyConditionCode),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetProperty("SupplyConditionCode", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetField("supplyConditionCode", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern for UpdatedById, giving a second, separate User link alongside CreatedBy;
        /// both clear to null when their user is deleted.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: false, required: false, requiredDependent: false, ownership: false);

            declaringEntityType.AddNavigation("UpdatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetProperty("UpdatedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetConditionCode).GetField("updatedBy", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Must run on the type returned by Create; it sets only relational mapping annotations and
        /// changes no properties or keys.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null function, SQL query and view annotations mean the type is not mapped to a
            // function, a raw query or a view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the database's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name matches the entity name, AssetConditionCode.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssetConditionCode");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
