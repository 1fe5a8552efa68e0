/*
 * Builds the Entity Framework Core runtime metadata for the Drawing entity: its properties,
 * primary key, indexes, six optional foreign keys with their navigations, and its table mapping.
 * Create adds the entity type and its properties to a RuntimeModel and returns it. Each
 * CreateForeignKeyN then finds those properties by name on the returned type and links one of them
 * to the Id key of a principal type passed in. So Create must run before any foreign-key method,
 * and every principal type must already have an Id property with a key on it. CreateAnnotations
 * maps the type to the "Drawing" table. The class holds no state of its own; every result lives in
 * the model objects it is given.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Only static methods, no fields; each call works entirely on the RuntimeModel or
    /// RuntimeEntityType arguments, so it has nothing to initialise or reset.
    /// </summary>
    [EntityFrameworkInternal]
    public class DrawingEntityType
    {
        /// <summary>
        /// Returns the new entity type with all 28 properties, the single key and the ten indexes
        /// attached, but with no foreign keys or annotations; those come from the other methods.
        /// baseEntityType defaults to null, so Drawing is registered as a root type unless a caller
        /// passes a base.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts passed here describe what the code below adds: 28 AddProperty calls, 10
            // AddIndex calls, one key, and six foreign keys from the six CreateForeignKeyN
            // methods. Adding or removing a property or index means keeping these numbers in step.
            // The change-tracking strategy means the entity is expected to raise changing and
            // changed notifications rather than being snapshot-compared.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Drawing",
                typeof(global::LordaLin.Imms.Data.Entities.Drawing),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 28,
                navigationCount: 9,
                foreignKeyCount: 6,
                unnamedIndexCount: 10,
                keyCount: 1);

            // Id and the two Sync properties are looked up on DataEntity, not on Drawing, because
            // DeclaredOnly only finds members declared on the exact type searched; asking Drawing
            // for them would find nothing. The sentinel 0L marks an unset key: an entity added
            // with Id 0 gets its value generated on insert. Throw makes any change to Id after the
            // entity has been saved an error.
            var iD = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Field access mode means Entity Framework reads and writes _AllowSrPlacement directly
            // and bypasses the property's getter and setter. That also holds for every property
            // below. A false value counts as the unset default.
            var allowSrPlacement = runtimeEntityType.AddProperty(
                "AllowSrPlacement",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("AllowSrPlacement", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("_AllowSrPlacement", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            // The field named in angle brackets is the backing field of an auto-implemented
            // property. CategoryId is nullable, so a null sentinel means no category;
            // CreateForeignKey1 later turns this column into an optional foreign key.
            var categoryId = runtimeEntityType.AddProperty(
                "CategoryId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("CategoryId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("<CategoryId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // Created, LastModified, ModelVersionDate and Updated all pass through a
            // DateTimeValueConverter. Every read and write of these columns goes through that
            // converter instead of storing the DateTime value as is.
            var created = runtimeEntityType.AddProperty(
                "Created",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("Created", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("_Created", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter(),
                nullable: true);

            // Nullable user reference; CreateForeignKey2 links it to a User key with SetNull, so
            // deleting that user clears this value instead of deleting the drawing.
            var createdById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("CreatedById", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("<CreatedById>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // maxLength 8000 sets the column size for a relational store. Description is the
            // longest limited text column here; FileName allows 1000, RemoteFileURL 2048 and Uuid
            // 36.
            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("Description", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("_Description", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 8000);

            // Nullable parent-set reference; CreateForeignKey3 turns it into the only foreign key
            // in this class that also gets a collection navigation back on the principal side.
            var drawingSetId = runtimeEntityType.AddProperty(
                "DrawingSetId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("DrawingSetId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("<DrawingSetId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // ExternalId and ExternalName carry no maxLength and no index, so neither is limited
            // in size nor searched through an index defined here.
            var externalId = runtimeEntityType.AddProperty(
                "ExternalId",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("ExternalId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("_ExternalId", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var externalName = runtimeEntityType.AddProperty(
                "ExternalName",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("ExternalName", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("_ExternalName", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Foreign-key column for CreateForeignKey4, which uses Cascade delete: removing the
            // referenced FileMetaData row removes the drawing too.
            var fileMetaDataId = runtimeEntityType.AddProperty(
                "FileMetaDataId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("FileMetaDataId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("<FileMetaDataId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // FileName is limited to 1000 characters and is indexed (index3) but not unique, so
            // several drawings may share a file name.
            var fileName = runtimeEntityType.AddProperty(
                "FileName",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("FileName", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("_FileName", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 1000);

            // The CLR type is a nullable DrawingFileType enum, but providerPropertyType string
            // means the database column holds text. Values are converted between the enum and a
            // string on every read and write, and null stays null.
            var fileType = runtimeEntityType.AddProperty(
                "FileType",
                typeof(global::LordaLin.Imms.Client.DrawingFileType?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("FileType", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("_FileType", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null,
                providerPropertyType: typeof(string));

            // LastModified is nullable and converted like Created; nothing in this type fills it
            // in.
            var lastModified = runtimeEntityType.AddProperty(
                "LastModified",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("LastModified", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("_LastModified", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter(),
                nullable: true);

            // LocationId is the column behind CreateForeignKey5, whose SetNull delete behaviour
            // clears it when the referenced Location is removed.
            var locationId = runtimeEntityType.AddProperty(
                "LocationId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("LocationId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("<LocationId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // ModelName, ModelVersion and ModelVersionDate are plain optional values with no index
            // or foreign key attached here.
            var modelName = runtimeEntityType.AddProperty(
                "ModelName",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("ModelName", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("_ModelName", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Nullable int with a null sentinel, so a version of 0 is still a real value and not
            // treated as unset.
            var modelVersion = runtimeEntityType.AddProperty(
                "ModelVersion",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("ModelVersion", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("_ModelVersion", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // Converted through DateTimeValueConverter like the other DateTime? columns.
            var modelVersionDate = runtimeEntityType.AddProperty(
                "ModelVersionDate",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("ModelVersionDate", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("_ModelVersionDate", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter(),
                nullable: true);

            // Name has no length limit but is indexed (index5) without uniqueness, so duplicate
            // names are allowed.
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("Name", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("_Name", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // ProjectName and PublishingType are free-text columns with no limit, index or
            // conversion.
            var projectName = runtimeEntityType.AddProperty(
                "ProjectName",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("ProjectName", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("_ProjectName", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var publishingType = runtimeEntityType.AddProperty(
                "PublishingType",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("PublishingType", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("_PublishingType", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // RemoteFileURL is capped at 2048 characters; this limit is a column size, not a check
            // on the text's format.
            var remoteFileURL = runtimeEntityType.AddProperty(
                "RemoteFileURL",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("RemoteFileURL", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("_RemoteFileURL", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 2048);

            // Declared on DataEntity like Id, so it must be looked up there. It is nullable, and
            // index6 makes it unique.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // SyncStatus is a non-nullable enum from DataEntity. Its sentinel is set on the next
            // statement rather than in this call.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false);
            // The sentinel is given as the provider-side value 0, so whatever enum value converts
            // from 0 is the one treated as unset.
            syncStatus.SetSentinelFromProviderValue(0);

            // A non-nullable long stored directly on Drawing. Its sentinel 0L means a count of
            // zero is treated as the default rather than as a value set on purpose.
            var totalDeviceCount = runtimeEntityType.AddProperty(
                "TotalDeviceCount",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("TotalDeviceCount", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("_TotalDeviceCount", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false,
                sentinel: 0L);

            // Nullable timestamp converted through DateTimeValueConverter, paired with the
            // UpdatedById reference below.
            var updated = runtimeEntityType.AddProperty(
                "Updated",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("Updated", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("_Updated", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter(),
                nullable: true);

            // Column behind CreateForeignKey6; like CreatedById it points at User with SetNull.
            var updatedById = runtimeEntityType.AddProperty(
                "UpdatedById",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("UpdatedById", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("<UpdatedById>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // Urn is nullable text with no length limit, index or uniqueness rule.
            var urn = runtimeEntityType.AddProperty(
                "Urn",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("Urn", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("_Urn", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Uuid is capped at 36 characters and indexed as unique (index8). It is nullable, so
            // whether several rows may hold null depends on the database's unique-index rules.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("Uuid", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("_Uuid", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);

            // The primary key is the single Id property. The foreign-key methods rely on the same
            // shape on their principal types: FindKey over one property named Id.
            var key = runtimeEntityType.AddKey(
                new[] { iD });
            // Registering the key is not enough on its own; SetPrimaryKey makes it the identity
            // that change tracking and the Id sentinel work with.
            runtimeEntityType.SetPrimaryKey(key);

            // Each foreign-key column gets its own non-unique index: CategoryId, CreatedById,
            // DrawingSetId, FileMetaDataId, LocationId and UpdatedById. Many drawings can point at
            // the same principal.
            var index = runtimeEntityType.AddIndex(
                new[] { categoryId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { createdById });

            var index1 = runtimeEntityType.AddIndex(
                new[] { drawingSetId });

            var index2 = runtimeEntityType.AddIndex(
                new[] { fileMetaDataId });

            // index3 and index5 cover FileName and Name, the only plain text columns indexed, both
            // without uniqueness.
            var index3 = runtimeEntityType.AddIndex(
                new[] { fileName });

            var index4 = runtimeEntityType.AddIndex(
                new[] { locationId });

            var index5 = runtimeEntityType.AddIndex(
                new[] { name });

            // The first of two unique indexes. Two drawings cannot share a non-null SyncId.
            var index6 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index7 = runtimeEntityType.AddIndex(
                new[] { updatedById });

            // Uuid is the second unique index; together with index6 these are the only uniqueness
            // rules besides the primary key.
            var index8 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);
            // The returned type still lacks foreign keys and table annotations; callers add them
            // with the other methods in this class.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links CategoryId to the Id key of the principal type and adds a Category navigation on
        /// Drawing only. It depends on Create having added CategoryId, since the column is found by
        /// name on declaringEntityType.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade with required false: CategoryId may be null, but when the referenced
            // category is deleted, its drawings are deleted with it instead of having the column
            // cleared.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CategoryId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false,
                unique: false);

            // onDependent true puts the navigation on Drawing, the side holding the foreign key.
            // PreferField means Entity Framework uses _Category where it can and the Category
            // property otherwise.
            declaringEntityType.AddNavigation("Category",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.DrawingCategory),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("Category", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("_Category", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.PreferField);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same shape as CreateForeignKey1, but for the CreatedById column and a User principal.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SetNull: deleting the user clears CreatedById on each drawing that points at it, and
            // the drawings themselves stay.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                required: false,
                unique: false);

            declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("CreatedBy", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("_CreatedBy", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.PreferField);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links DrawingSetId to the principal's Id and adds navigations on both ends: DrawingSet
        /// on Drawing and Drawings on the principal.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DrawingSetId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false,
                unique: false);

            declaringEntityType.AddNavigation("DrawingSet",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.DrawingSet),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("DrawingSet", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("_DrawingSet", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.PreferField);

            // The inverse side is a collection. onDependent false places it on the principal,
            // typed as ICollection of Drawing and backed by the field drawings. It is looked up on
            // the DrawingSet class, so the principal passed in must be that type for the lookup to
            // find the member.
            principalEntityType.AddNavigation("Drawings",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<global::LordaLin.Imms.Data.Entities.Drawing>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DrawingSet).GetProperty("Drawings", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DrawingSet).GetField("drawings", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.PreferField);

            return runtimeForeignKey;
        }

        /// <summary>
        /// FileMetaDataId link. It uses Cascade, like CreateForeignKey1 and CreateForeignKey3, so
        /// deleting the file metadata deletes the drawings that reference it.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("FileMetaDataId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false,
                unique: false);

            declaringEntityType.AddNavigation("FileMetaData",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.FileMetaData),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("FileMetaData", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("_FileMetaData", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.PreferField);

            return runtimeForeignKey;
        }

        /// <summary>
        /// LocationId link with a Location navigation on Drawing only.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey5(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SetNull, as for both user references: deleting a location leaves its drawings in
            // place with LocationId cleared.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LocationId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                required: false,
                unique: false);

            declaringEntityType.AddNavigation("Location",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Location),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("Location", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("_Location", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.PreferField);

            return runtimeForeignKey;
        }

        /// <summary>
        /// UpdatedById link to a User key, mirroring CreateForeignKey2 with SetNull. Drawing thus
        /// has two separate navigations, CreatedBy and UpdatedBy, to the same principal type.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey6(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdatedById") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                required: false,
                unique: false);

            declaringEntityType.AddNavigation("UpdatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetProperty("UpdatedBy", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Drawing).GetField("_UpdatedBy", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.PreferField);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping. It can run any time after Create, because it only adds
        /// annotations and reads no properties.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // A null function name, SQL query, view name and view schema mean the type is mapped
            // to none of these; it reads from and writes to a table.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the database's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The only non-null value here: rows live in the table named "Drawing".
            runtimeEntityType.AddAnnotation("Relational:TableName", "Drawing");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
