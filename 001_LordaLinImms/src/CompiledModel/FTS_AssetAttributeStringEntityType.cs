/*
 * Describes the full-text search entity for string-valued asset attributes inside a prebuilt
 * Entity Framework Core runtime model. Create registers the type with its four
 * backing-field-mapped properties and a primary key on RowId, then returns it. CreateAnnotations
 * is given that returned type afterwards and names the table. Value comes from
 * FTS_EavAttributeBase; the other three properties come from FTS_EntityBase.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

namespace LordaLin.Imms.CompiledModel;

[EntityFrameworkInternal]
public class FTS_AssetAttributeStringEntityType
{
    public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
    {
        // The entity must raise changing and changed notifications for this tracking strategy,
        // which also keeps original values; the counts size the type for the four properties and
        // one key added below.
        var runtimeEntityType = model.AddEntityType(
            "LordaLin.Imms.Data.Entities.FTS.FTS_AssetAttributeString",
            typeof(LordaLin.Imms.Data.Entities.FTS.FTS_AssetAttributeString),
            baseEntityType,
            changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
            propertyCount: 4,
            keyCount: 1);

        // RowId is filled in by the store on add whenever it still equals the sentinel 0, and
        // altering it after it has been saved throws. The property and its backing field are
        // looked up only among FTS_EntityBase's own declarations.
        var rowId = runtimeEntityType.AddProperty(
            "RowId",
            typeof(long),
            propertyInfo: typeof(LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("RowId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
            fieldInfo: typeof(LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<RowId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.Field,
            valueGenerated: ValueGenerated.OnAdd,
            afterSaveBehavior: PropertySaveBehavior.Throw,
            sentinel: 0L);

        var match = runtimeEntityType.AddProperty(
            "Match",
            typeof(string),
            propertyInfo: typeof(LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("Match", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
            fieldInfo: typeof(LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<Match>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true);
        // Match maps to a column that shares the table's name instead of its own.
        match.AddAnnotation("Relational:ColumnName", "FTS_AssetAttributeString");

        // Rank is a nullable double, so a row without a ranking score maps to null rather than 0.
        var rank = runtimeEntityType.AddProperty(
            "Rank",
            typeof(double?),
            propertyInfo: typeof(LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("Rank", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
            fieldInfo: typeof(LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<Rank>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true);

        // Value is the only property not taken from FTS_EntityBase; like Match and Rank it is
        // nullable.
        var value = runtimeEntityType.AddProperty(
            "Value",
            typeof(string),
            propertyInfo: typeof(LordaLin.Imms.Data.Entities.FTS.FTS_EavAttributeBase).GetProperty("Value", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
            fieldInfo: typeof(LordaLin.Imms.Data.Entities.FTS.FTS_EavAttributeBase).GetField("<Value>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true);

        // RowId alone forms the key, and it is set as primary straight away.
        var key = runtimeEntityType.AddKey(
            new[] { rowId });
        runtimeEntityType.SetPrimaryKey(key);

        return runtimeEntityType;
    }

    public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
    {
        // With function, schema, SQL query and view annotations all null, the type maps only to
        // the table named below, in the default schema.
        runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
        runtimeEntityType.AddAnnotation("Relational:Schema", null);
        runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
        runtimeEntityType.AddAnnotation("Relational:TableName", "FTS_AssetAttributeString");
        runtimeEntityType.AddAnnotation("Relational:ViewName", null);
        runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
    }
}
