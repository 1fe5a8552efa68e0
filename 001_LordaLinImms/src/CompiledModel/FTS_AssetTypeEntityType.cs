/*
 * Registers the FTS_AssetType entity with an Entity Framework Core RuntimeModel and maps it to the
 * FTS_AssetType table, with four properties and a primary key on RowId alone. Create adds the
 * entity type, its properties and its key, and returns the entity type. CreateAnnotations then
 * attaches the relational mapping to that same entity type, so it must receive the value Create
 * returned. RowId, Match and Rank are declared on FTS_EntityBase, while Name is declared on
 * FTS_AssetType. Every property is read and written through its auto-property backing field rather
 * than through its accessors.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class FTS_AssetTypeEntityType
    {
        /// <summary>
        /// baseEntityType goes straight to AddEntityType, so the default of null registers
        /// FTS_AssetType with no base entity type in the model.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // propertyCount and keyCount match the four AddProperty calls and the one AddKey call
            // below. With this tracking strategy, the entity is expected to raise
            // property-changing and property-changed notifications instead of being
            // snapshot-compared, and original values are still kept.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.FTS.FTS_AssetType",
                typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_AssetType),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 4,
                keyCount: 1);

            // The lookup targets FTS_EntityBase because DeclaredOnly finds only members declared
            // on the exact type given, not inherited ones. With a sentinel of 0L, a new entity
            // whose RowId is still 0 counts as unset and gets a value generated on add. After the
            // entity is saved, any change to RowId makes saving throw.
            var rowId = runtimeEntityType.AddProperty(
                "RowId",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("RowId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<RowId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: 0L,
                nullable: false,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd);

            // Like RowId and Rank, Match is found on FTS_EntityBase, and null is allowed.
            var match = runtimeEntityType.AddProperty(
                "Match",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("Match", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<Match>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // Match is stored in a column named after the table itself, FTS_AssetType, rather than
            // in a column named Match.
            match.AddAnnotation("Relational:ColumnName", "FTS_AssetType");

            // Name is declared on FTS_AssetType, so this reflection lookup targets the derived
            // type instead of FTS_EntityBase.
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_AssetType).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_AssetType).GetField("<Name>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // Rank is a nullable double, so a row without a rank comes back as null rather than 0.
            var rank = runtimeEntityType.AddProperty(
                "Rank",
                typeof(double?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("Rank", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<Rank>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // The key holds only RowId, which is also the only property that is non-nullable and
            // generated.
            var key = runtimeEntityType.AddKey(
                new[] { rowId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        /// <summary>
        /// Expects the entity type returned by Create. The null annotations record no function, SQL
        /// query or view mapping and no explicit schema, which leaves only the FTS_AssetType table
        /// mapping.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "FTS_AssetType");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
