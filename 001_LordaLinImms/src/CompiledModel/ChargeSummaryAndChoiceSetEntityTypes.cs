/*
 * Registers the EF Core runtime model metadata for two entity types that share the ChargeSummary
 * CLR type, one owned by WT and one by SR, and sets the relational annotations for those types and
 * for ChoiceSet. For each ChargeSummary type, Create must run first to add the key property, then
 * CreateForeignKey1 links it to its owner and adds the owner's navigation, and CreateAnnotations
 * maps it to a table. CreateForeignKey1 looks up "WTId" or "SRId" by name, so it depends on Create
 * having added that property.
 */
using System.Reflection;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
#pragma warning disable 219, 219, 612, 618

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// ChargeSummary entity type owned by WT, keyed by a WTId value that is also its foreign key to
    /// the owner.
    /// </summary>
    [EntityFrameworkInternal]
    public class ChargeSummary0EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // sharedClrType is set because the same ChargeSummary class also backs the SR-owned
            // entity type; the two are told apart only by their names after the '#'. The
            // change-tracking strategy makes EF rely on the entity's changing and changed
            // notifications while still keeping original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.WT.ChargeSummary#ChargeSummary",
                typeof(ChargeSummary),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 2,
                navigationCount: 4,
                foreignKeyCount: 1,
                keyCount: 1);

            // Shadow property with no CLR property or field, so EF holds the value itself. A
            // sentinel of 0 means EF treats 0 as not set, and changing the value after it has been
            // saved throws.
            var wTId = runtimeEntityType.AddProperty(
                "WTId",
                typeof(long),
                propertyInfo: null,
                fieldInfo: null,
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Field access mode makes EF read and write the _defined field directly and bypass the
            // Defined property.
            var defined = runtimeEntityType.AddProperty(
                "Defined",
                typeof(bool),
                propertyInfo: typeof(ChargeSummary).GetProperty("Defined", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ChargeSummary).GetField("_defined", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            // The primary key is the same WTId column used as the foreign key, which gives at most
            // one ChargeSummary per owner.
            var key = runtimeEntityType.AddKey(
                new[] { wTId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        /// <summary>
        /// Expects principalEntityType to already have an "Id" property with a key on it; the
        /// null-forgiving lookups assume both exist.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The relationship is unique, required and marked as ownership, and deleting the owner
            // cascades to its ChargeSummary row.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(
                new[] { declaringEntityType.FindProperty("WTId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation sits on the owner rather than the dependent, and eagerLoaded means
            // the summary is loaded whenever the owner is queried. WT exposes it through an
            // auto-property, so EF writes its compiler backing field.
            var chargeSummary = principalEntityType.AddNavigation("ChargeSummary",
                runtimeForeignKey,
                onDependent: false,
                typeof(ChargeSummary),
                propertyInfo: typeof(WT).GetProperty("ChargeSummary", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(WT).GetField("<ChargeSummary>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true);
            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Only the table name is set; the null schema, view, function and SQL query entries
            // leave the type mapped to the table "WT" in the default schema.
            runtimeEntityType.AddAnnotation("Relational:TableName", "WT");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }

    /// <summary>
    /// Same shape as the WT-owned type, keyed by SRId and owned by SR.
    /// </summary>
    [EntityFrameworkInternal]
    public class ChargeSummaryEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SR.ChargeSummary#ChargeSummary",
                typeof(ChargeSummary),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 2,
                navigationCount: 4,
                foreignKeyCount: 1,
                keyCount: 1);

            var sRId = runtimeEntityType.AddProperty(
                "SRId",
                typeof(long),
                propertyInfo: null,
                fieldInfo: null,
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            var defined = runtimeEntityType.AddProperty(
                "Defined",
                typeof(bool),
                propertyInfo: typeof(ChargeSummary).GetProperty("Defined", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(ChargeSummary).GetField("_defined", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            var key = runtimeEntityType.AddKey(
                new[] { sRId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(
                new[] { declaringEntityType.FindProperty("SRId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // Unlike WT, SR backs ChargeSummary with an explicit field named chargeSummary, so a
            // rename of that field must be matched here.
            var chargeSummary = principalEntityType.AddNavigation("ChargeSummary",
                runtimeForeignKey,
                onDependent: false,
                typeof(ChargeSummary),
                propertyInfo: typeof(SR).GetProperty("ChargeSummary", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(SR).GetField("chargeSummary", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true);
            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The SR-owned summary is mapped to the table "SR".
            runtimeEntityType.AddAnnotation("Relational:TableName", "SR");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }

    [EntityFrameworkInternal]
    public partial class ChoiceSetEntityType
    {
        /// <summary>
        /// Sets ChoiceSet's relational mapping, with no schema, view, function or SQL query set.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // TPH stores the whole ChoiceSet hierarchy in the single "ChoiceSet" table, with EF
            // telling the derived types apart by a discriminator column.
            runtimeEntityType.AddAnnotation("Relational:MappingStrategy", "TPH");
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "ChoiceSet");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
