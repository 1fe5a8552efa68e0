/*
 * Builds the runtime metadata for the FTS_SrAttributeDouble entity, so Entity Framework Core can
 * use it without building the model by convention. Create registers the entity type on the given
 * RuntimeModel, adds four properties bound to backing fields declared on FTS_EntityBase and
 * FTS_EavAttributeBase, and makes RowId the primary key. CreateAnnotations takes the entity type
 * that Create returns and maps it to a table of the same name.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class FTS_SrAttributeDoubleEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // Under this change tracking strategy, instances are expected to raise property
            // changing and changed notifications, and original values are kept too. The counts
            // match the four properties and one key added below.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.FTS.FTS_SrAttributeDouble",
                typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_SrAttributeDouble),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 4,
                foreignKeyCount: 0,
                unnamedIndexCount: 0,
                keyCount: 1);

            // The store fills RowId on insert, and a value of 0, the sentinel, counts as unset.
            // Changing RowId after save throws. DeclaredOnly limits reflection to FTS_EntityBase,
            // so the declaring type must be named here rather than the derived entity.
            var RowId = runtimeEntityType.AddProperty(
                "RowId",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("RowId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<RowId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);
            // Field access mode makes EF Core read and write the auto-property backing field
            // directly, bypassing the getter and setter.
            var Match = runtimeEntityType.AddProperty(
                "Match",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("Match", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<Match>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);
            // The Match column takes the table's own name, FTS_SrAttributeDouble, instead of the
            // property name.
            Match.AddAnnotation("Relational:ColumnName", "FTS_SrAttributeDouble");
            var Rank = runtimeEntityType.AddProperty(
                "Rank",
                typeof(double?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("Rank", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<Rank>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);
            // Value is looked up on FTS_EavAttributeBase, unlike the three properties above, and
            // maps to a nullable string.
            var Value = runtimeEntityType.AddProperty(
                "Value",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EavAttributeBase).GetProperty("Value", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EavAttributeBase).GetField("<Value>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // SetPrimaryKey follows AddKey because it needs the key object that AddKey returns,
            // here built on RowId alone.
            var key = runtimeEntityType.AddKey(
                new[] { RowId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null function, SQL query and view annotations keep the entity mapped to a plain
            // table. A null schema leaves that table in the database's default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "FTS_SrAttributeDouble");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
