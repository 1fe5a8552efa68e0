/*
 * Adds the full-text search entity for long-valued asset attributes to a prebuilt Entity Framework
 * Core runtime model. Create builds the entity type with four properties keyed on RowId and
 * returns it. CreateAnnotations must then receive that same type to attach its table mapping.
 * RowId, Match and Rank are read from FTS_EntityBase and Value from FTS_EavAttributeBase, all
 * through backing fields.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

namespace LordaLin.Imms.CompiledModel;

[EntityFrameworkInternal]
public class FTS_AssetAttributeLongEntityType
{
    public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
    {
        // The counts size the type for the four AddProperty calls and the one AddKey call below;
        // the tracking strategy relies on the entity raising changing and changed notifications,
        // and original values are kept.
        var runtimeEntityType = model.AddEntityType(
            "LordaLin.Imms.Data.Entities.FTS.FTS_AssetAttributeLong",
            typeof(LordaLin.Imms.Data.Entities.FTS.FTS_AssetAttributeLong),
            baseEntityType,
            changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
            propertyCount: 4,
            keyCount: 1);

        // With field access Entity Framework reads and writes the auto-property's backing field
        // directly, bypassing the setter. A RowId of 0 is treated as not yet assigned, so the
        // store generates one on add; changing it after saving throws.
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
        // The column for Match carries the table's own name, not the property name.
        match.AddAnnotation("Relational:ColumnName", "FTS_AssetAttributeLong");

        var rank = runtimeEntityType.AddProperty(
            "Rank",
            typeof(double?),
            propertyInfo: typeof(LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("Rank", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
            fieldInfo: typeof(LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<Rank>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true);

        // Value stays a nullable string although this entity holds long attributes.
        var value = runtimeEntityType.AddProperty(
            "Value",
            typeof(string),
            propertyInfo: typeof(LordaLin.Imms.Data.Entities.FTS.FTS_EavAttributeBase).GetProperty("Value", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
            fieldInfo: typeof(LordaLin.Imms.Data.Entities.FTS.FTS_EavAttributeBase).GetField("<Value>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true);

        // The key holds RowId alone and is made primary immediately, so each row is identified by
        // its generated RowId.
        var key = runtimeEntityType.AddKey(
            new[] { rowId });
        runtimeEntityType.SetPrimaryKey(key);

        return runtimeEntityType;
    }

    public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
    {
        // Only TableName gets a value; nulls for function, schema, SQL query and view keep the
        // type mapped to that one table in the default schema.
        runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
        runtimeEntityType.AddAnnotation("Relational:Schema", null);
        runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
        runtimeEntityType.AddAnnotation("Relational:TableName", "FTS_AssetAttributeLong");
        runtimeEntityType.AddAnnotation("Relational:ViewName", null);
        runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
    }
}
