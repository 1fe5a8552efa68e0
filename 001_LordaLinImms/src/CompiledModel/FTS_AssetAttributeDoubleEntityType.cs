/*
 * Registers the full-text search entity for double-valued asset attributes in a prebuilt Entity
 * Framework Core runtime model. Create adds the entity type with four properties and a
 * single-column key, then returns it. CreateAnnotations takes that returned type and attaches its
 * table mapping, so it must run after Create. RowId, Match and Rank come from FTS_EntityBase and
 * Value from FTS_EavAttributeBase, each bound to its auto-property's backing field.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

namespace LordaLin.Imms.CompiledModel;

[EntityFrameworkInternal]
public class FTS_AssetAttributeDoubleEntityType
{
    public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
    {
        // Change tracking expects the entity to raise property-changing and property-changed
        // notifications while still keeping original values; the counts size the type for the four
        // properties and one key added below.
        var runtimeEntityType = model.AddEntityType(
            "LordaLin.Imms.Data.Entities.FTS.FTS_AssetAttributeDouble",
            typeof(LordaLin.Imms.Data.Entities.FTS.FTS_AssetAttributeDouble),
            baseEntityType,
            changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
            propertyCount: 4,
            keyCount: 1);

        // RowId is generated by the store on insert, and a value equal to the sentinel 0 counts as
        // not yet assigned; changing it after it has been saved throws. The lookups use
        // DeclaredOnly, so the property must be declared on FTS_EntityBase itself rather than
        // inherited into it.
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
        // Match is stored in a column named after the table itself rather than after the property.
        match.AddAnnotation("Relational:ColumnName", "FTS_AssetAttributeDouble");

        var rank = runtimeEntityType.AddProperty(
            "Rank",
            typeof(double?),
            propertyInfo: typeof(LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("Rank", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
            fieldInfo: typeof(LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<Rank>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true);

        // Value is declared as a nullable string even though this is the double attribute type.
        var value = runtimeEntityType.AddProperty(
            "Value",
            typeof(string),
            propertyInfo: typeof(LordaLin.Imms.Data.Entities.FTS.FTS_EavAttributeBase).GetProperty("Value", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
            fieldInfo: typeof(LordaLin.Imms.Data.Entities.FTS.FTS_EavAttributeBase).GetField("<Value>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true);

        // The key holds RowId alone and becomes the primary key at once, so rows are identified
        // only by the generated RowId.
        var key = runtimeEntityType.AddKey(
            new[] { rowId });
        runtimeEntityType.SetPrimaryKey(key);

        return runtimeEntityType;
    }

    public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
    {
        // Null function, schema, SQL query and view annotations leave the table named below as the
        // type's only mapping, under the default schema.
        runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
        runtimeEntityType.AddAnnotation("Relational:Schema", null);
        runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
        runtimeEntityType.AddAnnotation("Relational:TableName", "FTS_AssetAttributeDouble");
        runtimeEntityType.AddAnnotation("Relational:ViewName", null);
        runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
    }
}
