/*
 * Builds the EF Core runtime metadata that maps FTS_WorkFormValueDouble to its table. Create
 * registers the entity type in the given RuntimeModel, adds its four properties, makes RowId the
 * primary key, and returns the new type. CreateAnnotations must then be called with that returned
 * type to attach the table mapping. Match, Rank and RowId come from FTS_EntityBase, and Value
 * comes from FTS_EavAttributeBase. All four are read and written through their compiler-generated
 * backing fields.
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
    public class FTS_WorkFormValueDoubleEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The counts match the four AddProperty calls and the single AddKey call below, so
            // adding a property or key here means raising these numbers too. With this tracking
            // strategy the entity must raise changing and changed notifications, and EF still
            // keeps original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.FTS.FTS_WorkFormValueDouble",
                typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_WorkFormValueDouble),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 4,
                foreignKeyCount: 0,
                unnamedIndexCount: 0,
                keyCount: 1);

            // RowId is generated by the store on insert. Its sentinel value 0 marks it as not yet
            // set, and changing it after a save throws. DeclaredOnly makes both lookups find the
            // member only on FTS_EntityBase itself, not on a derived type.
            var rowId = runtimeEntityType.AddProperty(
                "RowId",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("RowId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<RowId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            // Match is a nullable string accessed through its backing field, bypassing the
            // property setter.
            var match = runtimeEntityType.AddProperty(
                "Match",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("Match", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<Match>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Match maps to a column named like the table, FTS_WorkFormValueDouble, rather than to
            // a column called Match.
            match.AddAnnotation("Relational:ColumnName", "FTS_WorkFormValueDouble");

            // Rank is a nullable double, so a row may carry no rank.
            var rank = runtimeEntityType.AddProperty(
                "Rank",
                typeof(double?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("Rank", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<Rank>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Value is typed string even for this double variant, and its members are looked up on
            // FTS_EavAttributeBase rather than FTS_EntityBase.
            var value = runtimeEntityType.AddProperty(
                "Value",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EavAttributeBase).GetProperty("Value", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EavAttributeBase).GetField("<Value>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The primary key consists of RowId alone.
            var key = runtimeEntityType.AddKey(
                new[] { rowId });
            runtimeEntityType.SetPrimaryKey(key);
            

            // This is the instance to pass to CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Attaches the relational mapping to an entity type already produced by Create.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Only the table name receives a value. The null function, schema, SQL query and view
            // entries leave the type mapped to the table FTS_WorkFormValueDouble, with no view,
            // function or raw query and no explicit schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "FTS_WorkFormValueDouble");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
