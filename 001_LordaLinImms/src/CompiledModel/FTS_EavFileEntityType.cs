/*
 * Describes the FTS_EavFile entity to an Entity Framework Core runtime model. Create adds the
 * entity type, its four properties and its single primary key to the given RuntimeModel and
 * returns the new type. CreateAnnotations then attaches the relational mapping that names its
 * table. CreateAnnotations works on the RuntimeEntityType that Create returns, so Create has to
 * run first for each model. RowId, Match and Rank are inherited from FTS_EntityBase, and FileName
 * is the only column FTS_EavFile declares itself.
 */
#pragma warning disable 219, 612

namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class FTS_EavFileEntityType
    {
        /// <summary>
        /// Registers the type in model under its full CLR name. baseEntityType is passed through
        /// unchanged, so a caller can place the type beneath another entity type or leave it as a
        /// root by passing null.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // propertyCount 4 and keyCount 1 agree with the four AddProperty calls and the one
            // AddKey call below, so a new column means raising the count as well. The tracking
            // strategy relies on the entity raising property changing and changed notifications,
            // with original values kept for updates.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.FTS.FTS_EavFile",
                typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EavFile),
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

            // RowId is looked up on FTS_EntityBase because DeclaredOnly finds only members
            // declared on that exact type. Field access reads and writes the auto-property's
            // backing field, bypassing the property accessors. With sentinel 0L, a new entity
            // whose RowId is 0 counts as unset and gets a value generated on add, while a RowId
            // such as 7 is sent as given. Throw makes any change to the key after saving raise an
            // exception.
            var rowId = runtimeEntityType.AddProperty(
                "RowId",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("RowId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<RowId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // FileName is looked up on FTS_EavFile itself, the only member here not taken from the
            // base type, and it may hold null.
            runtimeEntityType.AddProperty(
                "FileName",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EavFile).GetProperty("FileName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EavFile).GetField("<FileName>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // Match is mapped to a column named FTS_EavFile, the same name as the table, rather
            // than to a column called Match.
            runtimeEntityType.AddProperty(
                "Match",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("Match", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<Match>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true)
                .AddAnnotation("Relational:ColumnName", "FTS_EavFile");

            // Rank is a nullable double, so a row without a rank loads as null instead of 0.
            runtimeEntityType.AddProperty(
                "Rank",
                typeof(double?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("Rank", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<Rank>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // The key uses only rowId, the property returned by the first AddProperty, and becomes
            // the primary key that identifies tracked instances.
            var key = runtimeEntityType.AddKey(
                new global::Microsoft.EntityFrameworkCore.Metadata.RuntimeProperty[] { rowId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        /// <summary>
        /// Sets the table mapping on a type already built by Create. Only the table name has a
        /// value; function, schema, SQL query, view name and view schema are all null, so the type
        /// maps to the table FTS_EavFile in the default schema and to no view or query.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "FTS_EavFile");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
