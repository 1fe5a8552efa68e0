/*
 * Registers the SRHistoryFile entity in an Entity Framework Core runtime model as a discriminated
 * type whose rows sit in the EavFile table and are told apart by a DTYPE value of "SRHistoryFile".
 * Create builds the entity type with its one declared property and its indexes. CreateForeignKey1
 * and CreateForeignKey2 then link it to an attribute type and to SRHistory, and CreateAnnotations
 * maps the table. Create must run first, because both foreign-key methods look up properties on
 * the type it returns.
 */
namespace LordaLin.Imms.CompiledModel
{
    using System.Collections.Generic;
    using System.Reflection;
    using LordaLin.Imms.Data.Entities;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

    [EntityFrameworkInternal]
    public class SRHistoryFileEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts must match what is added below: one declared property (HistoryId), two
            // navigations, two foreign keys and five indexes. This change-tracking strategy needs
            // the entity class to raise property changing and changed notifications.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRHistoryFile",
                typeof(SRHistoryFile),
                baseEntityType,
                discriminatorProperty: "DTYPE",
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                discriminatorValue: "SRHistoryFile",
                propertyCount: 1,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 5,
                derivedTypesCount: 0);

            // Field access makes EF read and write the auto-property's backing field directly, so
            // any setter logic is bypassed when loading. A null sentinel means a null HistoryId
            // counts as unset.
            var historyId = runtimeEntityType.AddProperty(
                "HistoryId",
                typeof(long?),
                propertyInfo: typeof(SRHistoryFile).GetProperty("HistoryId", BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SRHistoryFile).GetField("<HistoryId>k__BackingField", BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: null);
            // The property name differs from the column, so queries and migrations use
            // SrHistoryId.
            historyId.AddAnnotation("Relational:ColumnName", "SrHistoryId");

            // AttributeId, DTYPE, SyncId and Uuid are not declared here, so FindProperty must
            // resolve them from the base type passed to Create.
            runtimeEntityType.AddIndex(new[] { runtimeEntityType.FindProperty("AttributeId") });

            runtimeEntityType.AddIndex(new[] { runtimeEntityType.FindProperty("DTYPE") });

            // Unique, so no two rows may share a SyncId; the same holds for Uuid below.
            runtimeEntityType.AddIndex(new[] { runtimeEntityType.FindProperty("SyncId") }, unique: true);

            runtimeEntityType.AddIndex(new[] { runtimeEntityType.FindProperty("Uuid") }, unique: true);

            // The composite index is not unique, so one history may hold several rows for the same
            // attribute.
            runtimeEntityType.AddIndex(new[] { historyId, runtimeEntityType.FindProperty("AttributeId") });

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Optional link from AttributeId to the principal's Id key; a null AttributeId is
            // allowed, and deleting the principal cascades to these rows.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false);

            // The Attribute property and its _attribute field are declared on
            // EavValue<FileMetaData>, so reflection targets that class, because DeclaredOnly would
            // not find them on SRHistoryFile.
            declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(EavAttribute),
                propertyInfo: typeof(EavValue<FileMetaData>).GetProperty("Attribute", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Instance),
                fieldInfo: typeof(EavValue<FileMetaData>).GetField("_attribute", BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Deleting an SRHistory row cascades to every file row whose HistoryId points at it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("HistoryId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false);

            declaringEntityType.AddNavigation("History",
                runtimeForeignKey,
                onDependent: true,
                typeof(SRHistory),
                propertyInfo: typeof(SRHistoryFile).GetProperty("History", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Instance),
                fieldInfo: typeof(SRHistoryFile).GetField("history", BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Instance));

            // Registers the inverse side, so SRHistory.FileFields holds every file row that shares
            // its Id.
            principalEntityType.AddNavigation("FileFields",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<SRHistoryFile>),
                propertyInfo: typeof(SRHistory).GetProperty("FileFields", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Instance),
                fieldInfo: typeof(SRHistory).GetField("fileFields", BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null values leave the entity unmapped to functions, SQL queries and views, and leave
            // the schema unset, so only the EavFile table mapping applies.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "EavFile");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
