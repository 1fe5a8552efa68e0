/*
 * Builds the Entity Framework Core runtime model entry for the FileMetaData entity. It registers
 * eleven scalar properties, one primary key, three indexes, an optional foreign key and navigation
 * to User, and the relational table mapping. Create must run first, because CreateForeignKey1
 * finds the UserId property and the principal's Id key by name. CreateForeignKey1 can only be
 * called once the User entity type also exists in the model. CreateAnnotations then attaches the
 * table metadata to the type that Create returned.
 */
namespace LordaLin.Imms.CompiledModel
{
  using global::System;
  using global::System.Reflection;
  using global::Microsoft.EntityFrameworkCore;
  using global::Microsoft.EntityFrameworkCore.Infrastructure;
  using global::Microsoft.EntityFrameworkCore.Metadata;
  using global::Microsoft.EntityFrameworkCore.Metadata.Internal;
  using global::Microsoft.EntityFrameworkCore.Storage.ValueConversion;

  /// <summary>
  /// Stateless holder of static factory methods; each method works only on the model objects passed
  /// to it.
  /// </summary>
  [EntityFrameworkInternal]
  public class FileMetaDataEntityType
  {
    /// <summary>
    /// Passing null for baseEntityType registers FileMetaData with no mapped parent type. The
    /// returned type has its properties, key and indexes, but no foreign key or navigation yet.
    /// </summary>
    public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
    {
      // The counts match what this class adds: 11 properties, 1 navigation, 1 foreign key, 3
      // indexes and 1 key. The tracking strategy expects the entity to raise both changing and
      // changed notifications, while EF still keeps original values for comparison.
      var runtimeEntityType = model.AddEntityType(
          "LordaLin.Imms.Data.Entities.FileMetaData",
          typeof(global::LordaLin.Imms.Data.Entities.FileMetaData),
          baseEntityType,
          changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
          propertyCount: 11,
          navigationCount: 1,
          foreignKeyCount: 1,
          unnamedIndexCount: 3,
          keyCount: 1);

      // Id and its field "id" are declared on DataEntity, not FileMetaData. Field access makes EF
      // read and write the field directly, skipping any property setter logic. With sentinel 0L, a
      // new entity whose Id is still 0 is treated as unset, so the store generates the key on
      // insert. Changing Id after it has been saved throws.
      var id = runtimeEntityType.AddProperty(
          "Id",
          typeof(long),
          propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
          fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
          propertyAccessMode: PropertyAccessMode.Field,
          valueGenerated: ValueGenerated.OnAdd,
          afterSaveBehavior: PropertySaveBehavior.Throw,
          sentinel: 0L);
      // The field name is the compiler-generated backing field of an auto-property, so this lookup
      // only works while ContentType stays an auto-property.
      runtimeEntityType.AddProperty(
          "ContentType",
          typeof(string),
          propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FileMetaData).GetProperty("ContentType", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
          fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FileMetaData).GetField("<ContentType>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
          propertyAccessMode: PropertyAccessMode.Field,
          nullable: true);
      // Kept in a variable because the unique index below is built on it.
      var digest = runtimeEntityType.AddProperty(
          "Digest",
          typeof(byte[]),
          propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FileMetaData).GetProperty("Digest", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
          fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FileMetaData).GetField("<Digest>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
          propertyAccessMode: PropertyAccessMode.Field,
          nullable: true);
      // Every read and write of LastModified passes through DateTimeValueConverter, so the stored
      // column holds the converter's output rather than the raw DateTime.
      runtimeEntityType.AddProperty(
          "LastModified",
          typeof(DateTime?),
          propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FileMetaData).GetProperty("LastModified", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
          fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FileMetaData).GetField("<LastModified>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
          propertyAccessMode: PropertyAccessMode.Field,
          nullable: true,
          valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());
      // OriginalName is the only property here with a length limit recorded in the model.
      runtimeEntityType.AddProperty(
          "OriginalName",
          typeof(string),
          propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FileMetaData).GetProperty("OriginalName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
          fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FileMetaData).GetField("<OriginalName>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
          propertyAccessMode: PropertyAccessMode.Field,
          nullable: true,
          maxLength: 1592);
      // Size is non-nullable; a value of 0 counts as the unset default.
      runtimeEntityType.AddProperty(
          "Size",
          typeof(long),
          propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FileMetaData).GetProperty("Size", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
          fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FileMetaData).GetField("<Size>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
          propertyAccessMode: PropertyAccessMode.Field,
          sentinel: 0L);
      // Like Id, SyncId lives on DataEntity with a private field. It is kept for the unique index
      // below.
      var syncId = runtimeEntityType.AddProperty(
          "SyncId",
          typeof(long?),
          propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
          fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
          propertyAccessMode: PropertyAccessMode.Field,
          nullable: true);
      // The sentinel is given as the provider value 0. An enum member that stores as 0 is
      // therefore treated as the default, not as an explicitly set value.
      runtimeEntityType.AddProperty(
          "SyncStatus",
          typeof(global::LordaLin.Imms.Data.DataSyncStatus),
          propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
          fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
          propertyAccessMode: PropertyAccessMode.Field)
          .SetSentinelFromProviderValue(0);
      // Both thumbnail flags use false as their sentinel, so a freshly created entity counts as
      // having neither flag set.
      runtimeEntityType.AddProperty(
          "ThumbnailGenerationFailed",
          typeof(bool),
          propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FileMetaData).GetProperty("ThumbnailGenerationFailed", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
          fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FileMetaData).GetField("<ThumbnailGenerationFailed>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
          propertyAccessMode: PropertyAccessMode.Field,
          sentinel: false);
      runtimeEntityType.AddProperty(
          "ThumbnailSupported",
          typeof(bool),
          propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FileMetaData).GetProperty("ThumbnailSupported", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
          fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FileMetaData).GetField("<ThumbnailSupported>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
          propertyAccessMode: PropertyAccessMode.Field,
          sentinel: false);
      // UserId is nullable, so a file may exist without an owner. It serves as the foreign key
      // column in CreateForeignKey1 and backs the non-unique index below.
      var userId = runtimeEntityType.AddProperty(
          "UserId",
          typeof(long?),
          propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FileMetaData).GetProperty("UserId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
          fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FileMetaData).GetField("<UserId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
          propertyAccessMode: PropertyAccessMode.Field,
          nullable: true);

      // The single-column key on Id becomes the primary key; CreateForeignKey1 on the User side
      // relies on the same pattern of an Id key.
      var key = runtimeEntityType.AddKey(
          new[] { id });
      runtimeEntityType.SetPrimaryKey(key);

      // Unique index: inserting a second file with the same digest bytes fails at the database.
      var index = runtimeEntityType.AddIndex(
          new[] { digest },
          unique: true);

      // SyncId is also unique, so two rows cannot carry the same sync identifier.
      var index0 = runtimeEntityType.AddIndex(
          new[] { syncId },
          unique: true);

      // Non-unique index: one user can own many files. It supports lookups by owner and the
      // foreign key below.
      var index1 = runtimeEntityType.AddIndex(
          new[] { userId });

      return runtimeEntityType;
    }

    /// <summary>
    /// The lookups use the null-forgiving operator, so a missing UserId property or Id key is not
    /// caught here. Both entity types must already be fully built before this call.
    /// </summary>
    public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
    {
      // The relationship is optional. Deleting a User sets UserId to null on that user's files
      // instead of deleting the files.
      var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UserId")! },
          principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
          principalEntityType,
          deleteBehavior: DeleteBehavior.SetNull,
          required: false);

      // The User navigation sits on the dependent side, so each FileMetaData reaches its owner. It
      // is read and written through the auto-property's backing field.
      declaringEntityType.AddNavigation("User",
          runtimeForeignKey,
          onDependent: true,
          typeof(global::LordaLin.Imms.Data.Entities.User),
          propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FileMetaData).GetProperty("User", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
          fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FileMetaData).GetField("<User>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

      return runtimeForeignKey;
    }

    /// <summary>
    /// Maps the entity to the table FileMetaData with no schema. Function, SQL query and view names
    /// are null, so no mapping to those is set.
    /// </summary>
    public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
    {
      runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
      runtimeEntityType.AddAnnotation("Relational:Schema", null);
      runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
      runtimeEntityType.AddAnnotation("Relational:TableName", "FileMetaData");
      runtimeEntityType.AddAnnotation("Relational:ViewName", null);
      runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
    }
  }
}
