/*
 * Describes the Entity Framework Core runtime metadata for UpdateFileThumbnail: its columns, key,
 * unique indexes, two relationships and table mapping. Create builds the entity type in the
 * supplied model and returns it. CreateForeignKey1 and CreateForeignKey2 then attach the
 * relationships, looking up by name properties that Create must already have added, against
 * principal types the caller supplies. CreateAnnotations adds the relational mapping to the same
 * entity type. Every property and navigation is bound to a CLR backing field found by reflection,
 * so a renamed field or property breaks the lookup.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Marks the class as Entity Framework Core internal infrastructure rather than application
    /// API.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class UpdateFileThumbnailEntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The counts size the entity's metadata storage and match what this class adds: 8
            // AddProperty calls, 2 navigations declared on this type (FileMetaData and
            // ThumbnailFor), 2 foreign keys, 3 indexes and 1 key. Adjust them when members are
            // added or removed. The change-tracking strategy means the entity class must raise
            // property changing and changed notifications, with EF keeping original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.UpdateFileThumbnail",
                typeof(global::LordaLin.Imms.Data.Entities.UpdateFileThumbnail),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 8,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id is declared on the DataEntity base class and stored in its private field id,
            // which EF reads and writes directly because of Field access mode. With sentinel 0L,
            // an Id of 0 counts as unset, so the database generates the value on insert. Changing
            // Id after it has been saved throws.
            var Id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // FileMetaDataId comes from the Thumbnail class's auto-property backing field. It is
            // nullable, with null as its unset value, and it is the foreign key column that
            // CreateForeignKey1 looks up by this exact name.
            var FileMetaDataId = runtimeEntityType.AddProperty(
                "FileMetaDataId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Thumbnail).GetProperty("FileMetaDataId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Thumbnail).GetField("<FileMetaDataId>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: null);

            // FileName is nullable and capped at 1000 characters, which bounds the column size the
            // database uses.
            var FileName = runtimeEntityType.AddProperty(
                "FileName",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Thumbnail).GetProperty("FileName", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Thumbnail).GetField("fileName", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: null,
                maxLength: 1000);

            // Height is a required int whose unset value is 0. It is part of the size uniqueness
            // rule at index1.
            var Height = runtimeEntityType.AddProperty(
                "Height",
                typeof(int),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Thumbnail).GetProperty("Height", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Thumbnail).GetField("height", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: 0);

            // SyncId is nullable, comes from DataEntity, and is made unique by the first index
            // below.
            var SyncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: null);

            // SyncStatus is the DataSyncStatus enum from DataEntity. Its sentinel is left null
            // here and set just below instead.
            var SyncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: null);
            // Sets the sentinel from the stored value 0, so the enum member that maps to a stored
            // 0 counts as unset.
            SyncStatus.SetSentinelFromProviderValue(0);

            // ThumbnailForId is declared on UpdateFileThumbnail itself rather than on Thumbnail.
            // It is the foreign key column that CreateForeignKey2 looks up by this exact name.
            var ThumbnailForId = runtimeEntityType.AddProperty(
                "ThumbnailForId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.UpdateFileThumbnail).GetProperty("ThumbnailForId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.UpdateFileThumbnail).GetField("<ThumbnailForId>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: null);

            // Width is a required int whose unset value is 0, like Height.
            var Width = runtimeEntityType.AddProperty(
                "Width",
                typeof(int),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Thumbnail).GetProperty("Width", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Thumbnail).GetField("width", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: 0);

            // Builds a single-column key on Id.
            var key = runtimeEntityType.AddKey(
                new[] { Id });
            // Makes that Id key the primary key; CreateForeignKey1 and CreateForeignKey2 look up
            // the same shape of key on their principals.
            runtimeEntityType.SetPrimaryKey(key);

            // No two rows may share the same SyncId.
            var index = runtimeEntityType.AddIndex(
                new[] { SyncId },
                unique: true);

            // A file-metadata row can be linked to a given ThumbnailForId only once. For example,
            // (FileMetaDataId 5, ThumbnailForId 12) may exist once, while (5, 13) is still
            // allowed.
            var index0 = runtimeEntityType.AddIndex(
                new[] { FileMetaDataId, ThumbnailForId },
                unique: true);

            // Each ThumbnailForId can have one thumbnail per size. For example, a 200-wide by
            // 100-high row for ThumbnailForId 12 may exist only once, while 100 by 100 for 12 is
            // still allowed.
            var index1 = runtimeEntityType.AddIndex(
                new[] { ThumbnailForId, Width, Height },
                unique: true);

            // The caller uses the returned entity type as the declaring type for the foreign-key
            // methods and for CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links FileMetaDataId to the principal's Id key. The Cascade delete behavior removes
        /// these thumbnail rows when their FileMetaData row is deleted. Only the dependent-side
        /// navigation is added here, so the principal gets no collection back to this type.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("FileMetaDataId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // The FileMetaData reference navigation lives on the dependent (onDependent: true).
            // Its CLR property and field come from the Thumbnail class.
            var fileMetaData = declaringEntityType.AddNavigation("FileMetaData",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.FileMetaData),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Thumbnail).GetProperty("FileMetaData", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Thumbnail).GetField("fileMetaData", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Links ThumbnailForId to the Id key of the principal type, which the navigation types
            // below show is UpdateFile. Cascade deletes a file's thumbnails when the file is
            // deleted.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ThumbnailForId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // ThumbnailFor is the reference from each thumbnail to its UpdateFile, stored in the
            // field thumbnailFor.
            var thumbnailFor = declaringEntityType.AddNavigation("ThumbnailFor",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.UpdateFile),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.UpdateFileThumbnail).GetProperty("ThumbnailFor", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.UpdateFileThumbnail).GetField("thumbnailFor", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // Thumbnails is the inverse collection on UpdateFile (onDependent: false). It shares
            // the same foreign key as ThumbnailFor, so EF treats the two as one relationship and
            // keeps both sides consistent when entities are attached.
            var thumbnails = principalEntityType.AddNavigation("Thumbnails",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.UpdateFileThumbnail>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.UpdateFile).GetProperty("Thumbnails", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.UpdateFile).GetField("thumbnails", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Adds the relational mapping: the entity maps to the table UpdateFileThumbnail, and the
        /// null values state that no function, schema, SQL query, view or view schema is set. Run
        /// it on the entity type returned by Create.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "UpdateFileThumbnail");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
