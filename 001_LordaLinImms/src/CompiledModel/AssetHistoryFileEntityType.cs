/*
 * Registers the runtime metadata that Entity Framework Core uses to map the AssetHistoryFile
 * entity to the EavFile table. It does not build the entity type from scratch. It attaches it
 * under a base entity type and tells its rows apart with a DTYPE discriminator, then declares the
 * one nullable HistoryId column and five indexes. It links the entity to two principals through
 * cascading foreign keys with navigations on both sides. Create has to run before either
 * foreign-key method, because both look up properties that Create adds or reaches through the base
 * type.
 */
namespace LordaLin.Imms.CompiledModel
{
    using System;
    using System.Reflection;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

    [EntityFrameworkInternal]
    public class AssetHistoryFileEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts passed here match what this class adds: one property, two navigations,
            // two foreign keys and five indexes. Rows of this type are told apart in a shared
            // hierarchy by the DTYPE value "AssetHistoryFile".
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetHistoryFile",
                typeof(LordaLin.Imms.Data.Entities.AssetHistoryFile),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                discriminatorProperty: "DTYPE",
                discriminatorValue: "AssetHistoryFile",
                propertyCount: 1,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 5);

            // HistoryId is the only property declared on this type. Access goes through the
            // compiler-named auto-property backing field rather than the setter. In the database
            // it is stored in the column AssetHistoryId.
            var historyId = runtimeEntityType.AddProperty(
                "HistoryId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetHistoryFile).GetProperty("HistoryId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetHistoryFile).GetField("<HistoryId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            historyId.AddAnnotation("Relational:ColumnName", "AssetHistoryId");

            // AttributeId, DTYPE, SyncId and Uuid are not declared here. They are looked up by
            // name, so they must already be reachable through the base entity type passed to
            // Create.
            var index = runtimeEntityType.AddIndex(
                new[] { runtimeEntityType.FindProperty("AttributeId")! });

            index = runtimeEntityType.AddIndex(
                new[] { runtimeEntityType.FindProperty("DTYPE")! });

            index = runtimeEntityType.AddIndex(
                new[] { historyId });

            // SyncId and Uuid each get a unique index. The other three indexes allow duplicates.
            index = runtimeEntityType.AddIndex(
                new[] { runtimeEntityType.FindProperty("SyncId")! },
                unique: true);

            index = runtimeEntityType.AddIndex(
                new[] { runtimeEntityType.FindProperty("Uuid")! },
                unique: true);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The AttributeId value points at the principal's Id key. Deleting that principal row
            // deletes its dependent file rows as well.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);
            // The dependent-side navigation is taken from the generic base class
            // EavValue<FileMetaData>, not from AssetHistoryFile. It is stored in the field
            // _attribute.
            var Attribute = declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.EavAttribute),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EavValue<LordaLin.Imms.Data.Entities.FileMetaData>).GetProperty("Attribute", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EavValue<LordaLin.Imms.Data.Entities.FileMetaData>).GetField("_attribute", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            // This is the inverse collection on AssetAttribute, backed by the field historyFiles.
            // Together with Attribute it makes the relationship navigable from both ends.
            principalEntityType.AddNavigation("HistoryFiles",
                runtimeForeignKey,
                onDependent: false,
                typeof(System.Collections.Generic.ICollection<LordaLin.Imms.Data.Entities.AssetHistoryFile>),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetAttribute).GetProperty("HistoryFiles", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetAttribute).GetField("historyFiles", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Here HistoryId is the foreign key, and it depends on Create having added that
            // property first. Because HistoryId is nullable, a file row may have no history, but
            // deleting an AssetHistory cascades to its files.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("HistoryId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);
            var History = declaringEntityType.AddNavigation("History",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.AssetHistory),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetHistoryFile).GetProperty("History", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetHistoryFile).GetField("_history", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            // FileFields on AssetHistory, backed by fileFields, is the collection side of the
            // History navigation.
            principalEntityType.AddNavigation("FileFields",
                runtimeForeignKey,
                onDependent: false,
                typeof(System.Collections.Generic.ICollection<LordaLin.Imms.Data.Entities.AssetHistoryFile>),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetHistory).GetProperty("FileFields", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetHistory).GetField("fileFields", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Only the table name is set. Function, schema, SQL query, view and view schema are
            // set explicitly to null, so the entity is mapped to the EavFile table alone, with no
            // schema given.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "EavFile");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
