/*
 * Builds the EF Core runtime metadata that maps FTS_WorkFormValueLong to its table. Create adds
 * the entity type to the given RuntimeModel, defines its four properties, sets RowId as the
 * primary key, and returns the type. CreateAnnotations must follow with that returned type to
 * attach the table mapping. Match, Rank and RowId are declared on FTS_EntityBase, and Value on
 * FTS_EavAttributeBase. All are accessed through compiler-generated backing fields.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.ValueGeneration;
using Microsoft.Extensions.DependencyInjection;

// ReSharper disable InconsistentNaming
namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class FTS_WorkFormValueLongEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // propertyCount and keyCount equal the four AddProperty calls and the one AddKey call
            // below, and must be kept in step with them. This tracking strategy needs the entity
            // to raise changing and changed notifications while EF also keeps original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.FTS.FTS_WorkFormValueLong",
                typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_WorkFormValueLong),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 4,
                foreignKeyCount: 0,
                unnamedIndexCount: 0,
                keyCount: 1);

            // RowId is generated by the store on insert, with 0 as the sentinel meaning not yet
            // set. Modifying it after a save throws. DeclaredOnly restricts both lookups to
            // members declared on FTS_EntityBase itself.
            var rowId = runtimeEntityType.AddProperty(
                "RowId",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("RowId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<RowId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            // Match is a nullable string written and read via its backing field instead of the
            // property.
            var match = runtimeEntityType.AddProperty(
                "Match",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("Match", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<Match>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Match is mapped to a column bearing the table's own name, FTS_WorkFormValueLong, not
            // to a column named Match.
            match.AddAnnotation("Relational:ColumnName", "FTS_WorkFormValueLong");

            // Rank is a nullable double, so a row may have no rank.
            var rank = runtimeEntityType.AddProperty(
                "Rank",
                typeof(double?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("Rank", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<Rank>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Value is a string even in this long variant, and its property and field are looked
            // up on FTS_EavAttributeBase.
            var value = runtimeEntityType.AddProperty(
                "Value",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EavAttributeBase).GetProperty("Value", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EavAttributeBase).GetField("<Value>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // RowId alone forms the primary key.
            var key = runtimeEntityType.AddKey(
                new[] { rowId });
            runtimeEntityType.SetPrimaryKey(key);
            

            // Pass this instance on to CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Adds relational annotations to an entity type that Create has already built.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Only the table name is given a value. The null function, schema, SQL query and view
            // entries keep the type mapped to the plain table FTS_WorkFormValueLong, with no view,
            // function or raw query and no explicit schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "FTS_WorkFormValueLong");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
