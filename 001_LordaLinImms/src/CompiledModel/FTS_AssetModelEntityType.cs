/*
 * Registers the runtime Entity Framework Core metadata for FTS_AssetModel, which has five
 * properties, a RowId primary key, and a table of the same name. The pattern matches
 * FTS_AssetEntityType. Create adds the type to the model and returns it, and CreateAnnotations
 * must be called on that returned instance afterwards to set the relational mapping and invoke
 * Customize.
 */
namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public partial class FTS_AssetModelEntityType
    {
        /// <summary>
        /// Leaving baseEntityType null makes FTS_AssetModel a root type. propertyCount 5 equals the
        /// AddProperty calls below (RowId, ClearName, Match, Name, Rank), and keyCount 1 matches
        /// the single AddKey call.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.FTS.FTS_AssetModel",
                typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_AssetModel),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                foreignKeyCount: 0,
                unnamedIndexCount: 0,
                keyCount: 1);

            // RowId is reflected from FTS_EntityBase, so it is shared with other FTS entities. A
            // value of 0 (the sentinel) tells EF that the key is unset and should be generated on
            // insert. Editing it after a save throws.
            var RowId = runtimeEntityType.AddProperty("RowId", typeof(long), propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("RowId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<RowId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field, valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd, afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw, sentinel: 0L);
            // ClearName and Name are the only members declared on FTS_AssetModel itself. Both are
            // nullable strings that are accessed through their backing fields.
            var ClearName = runtimeEntityType.AddProperty("ClearName", typeof(string), propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_AssetModel).GetProperty("ClearName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_AssetModel).GetField("<ClearName>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field, nullable: true);
            var Match = runtimeEntityType.AddProperty("Match", typeof(string), propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("Match", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<Match>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field, nullable: true);
            // Maps Match to a column named FTS_AssetModel, which equals the table name set in
            // CreateAnnotations, instead of to a column named Match.
            Match.AddAnnotation("Relational:ColumnName", "FTS_AssetModel");
            var Name = runtimeEntityType.AddProperty("Name", typeof(string), propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_AssetModel).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_AssetModel).GetField("<Name>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field, nullable: true);
            var Rank = runtimeEntityType.AddProperty("Rank", typeof(double?), propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("Rank", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<Rank>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field, nullable: true);

            var key = runtimeEntityType.AddKey(
                new[] { RowId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        /// <summary>
        /// Apart from the table name, these annotations match the ones for FTS_Asset. Every other
        /// relational target is null, so the entity resolves only to the FTS_AssetModel table in
        /// the default schema.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "FTS_AssetModel");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

            // Called after the annotations, so a partial implementation sees them and can replace
            // them. Without an implementation, this call is dropped.
            Customize(runtimeEntityType);
        }

        static partial void Customize(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType);
    }
}
