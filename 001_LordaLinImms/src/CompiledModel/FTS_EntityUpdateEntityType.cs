/*
 * Describes the FTS_EntityUpdate entity to an Entity Framework Core runtime model. Create adds the
 * entity type to the given RuntimeModel with four properties and one primary key, then returns it.
 * CreateAnnotations takes that returned type and adds the relational annotations that map it to
 * its table, so the two calls must come in that order. Three of the properties, RowId, Match and
 * Rank, come from FTS_EntityBase, and Description is declared on FTS_EntityUpdate.
 */
#pragma warning disable 219, 612

namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class FTS_EntityUpdateEntityType
    {
        /// <summary>
        /// Adds the type to model and returns it. A null baseEntityType leaves it without a base
        /// type, and any other value is passed straight to AddEntityType.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // The counts of four properties and one key mirror the calls that follow and must be
            // kept in step with them when columns change. Change tracking depends on the entity
            // sending changing and changed notifications, while original values are kept for
            // comparison.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.FTS.FTS_EntityUpdate",
                typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityUpdate),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyBag: false,
                discriminatorProperty: null,
                discriminatorValue: null,
                derivedTypesCount: 0,
                propertyCount: 4,
                keyCount: 1);

            // The lookup targets FTS_EntityBase because DeclaredOnly ignores inherited members of
            // the derived type. EF reads and writes the backing field directly. With sentinel 0L,
            // an added entity whose RowId is still 0 gets a generated value, while one set to, for
            // example, 12 keeps 12. After saving, an attempt to change RowId throws.
            var rowId = runtimeEntityType.AddProperty(
                "RowId",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("RowId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<RowId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Description belongs to FTS_EntityUpdate itself and is an optional string.
            runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityUpdate).GetProperty("Description", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityUpdate).GetField("<Description>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // The Match value is read from and written to a column named FTS_EntityUpdate,
            // matching the table name, not to one named after the property.
            runtimeEntityType.AddProperty(
                "Match",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("Match", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<Match>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true)
                .AddAnnotation("Relational:ColumnName", "FTS_EntityUpdate");

            // Rank uses double?, so a missing value stays null rather than becoming 0.
            runtimeEntityType.AddProperty(
                "Rank",
                typeof(double?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("Rank", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<Rank>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // rowId, the property kept from the first AddProperty, is the sole key member and is
            // set as the primary key.
            var key = runtimeEntityType.AddKey(
                new global::Microsoft.EntityFrameworkCore.Metadata.RuntimeProperty[] { rowId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        /// <summary>
        /// Adds mapping annotations to a type produced by Create. The table name is
        /// FTS_EntityUpdate, and the function, schema, SQL query, view name and view schema entries
        /// are null, so the type maps to that table in the default schema and not to a view,
        /// function or raw query.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "FTS_EntityUpdate");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
