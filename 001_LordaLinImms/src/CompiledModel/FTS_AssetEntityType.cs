/*
 * Builds the Entity Framework Core runtime metadata that maps the FTS_Asset entity to a relational
 * table, so the model does not have to be built by convention at startup. Create registers the
 * entity type, its eight properties and its RowId primary key on the given RuntimeModel and
 * returns that type. CreateAnnotations must then receive the returned type to attach the table
 * mapping and run the optional Customize hook. RowId, Match and Rank are looked up on
 * FTS_EntityBase; the other properties are looked up on FTS_Asset.
 */
namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public partial class FTS_AssetEntityType
    {
        /// <summary>
        /// baseEntityType is passed straight through, so the null default registers FTS_Asset as a
        /// root type with no inherited metadata. The counts given to AddEntityType match what
        /// follows: eight AddProperty calls, no foreign keys, no unnamed indexes and one key.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // With this change-tracking strategy EF Core expects the entity to raise
            // property-changing and property-changed notifications, and it also keeps original
            // values instead of relying only on snapshot comparison.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.FTS.FTS_Asset",
                typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_Asset),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 8,
                foreignKeyCount: 0,
                unnamedIndexCount: 0,
                keyCount: 1);

            // RowId is reflected from FTS_EntityBase because DeclaredOnly would not find an
            // inherited member on FTS_Asset. ValueGenerated.OnAdd with sentinel 0L means a new
            // asset whose RowId is still 0 counts as having no key yet, so the store supplies one
            // on insert. PropertySaveBehavior.Throw makes a change to RowId after saving throw.
            var RowId = runtimeEntityType.AddProperty("RowId", typeof(long), propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("RowId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<RowId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field, valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd, afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw, sentinel: 0L);
            // PropertyAccessMode.Field makes EF read and write the auto-property backing field
            // named here rather than call the property accessors. Renaming the property in
            // FTS_Asset changes both names looked up here, so this line has to change with it.
            var CostCode = runtimeEntityType.AddProperty("CostCode", typeof(string), propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_Asset).GetProperty("CostCode", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_Asset).GetField("<CostCode>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field, nullable: true);
            var Job = runtimeEntityType.AddProperty("Job", typeof(string), propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_Asset).GetProperty("Job", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_Asset).GetField("<Job>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field, nullable: true);
            var Match = runtimeEntityType.AddProperty("Match", typeof(string), propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("Match", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<Match>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field, nullable: true);
            // Match keeps its CLR name but is stored in a column named FTS_Asset, the same name as
            // the table set in CreateAnnotations.
            Match.AddAnnotation("Relational:ColumnName", "FTS_Asset");
            var Name = runtimeEntityType.AddProperty("Name", typeof(string), propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_Asset).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_Asset).GetField("<Name>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field, nullable: true);
            // Rank is a nullable double, so a row with no rank value reads as null rather than 0.
            var Rank = runtimeEntityType.AddProperty("Rank", typeof(double?), propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetProperty("Rank", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_EntityBase).GetField("<Rank>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field, nullable: true);
            var SerialNum = runtimeEntityType.AddProperty("SerialNum", typeof(string), propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_Asset).GetProperty("SerialNum", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_Asset).GetField("<SerialNum>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field, nullable: true);
            var Tag = runtimeEntityType.AddProperty("Tag", typeof(string), propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_Asset).GetProperty("Tag", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FTS.FTS_Asset).GetField("<Tag>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field, nullable: true);

            // The key holds only RowId. SetPrimaryKey then makes it the identity the change
            // tracker uses for this type.
            var key = runtimeEntityType.AddKey(
                new[] { RowId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        /// <summary>
        /// Expects the type returned by Create, so Create must run first. The null FunctionName,
        /// SqlQuery, ViewName and ViewSchema leave the type mapped to no function, raw query or
        /// view, so only the FTS_Asset table is used. The null Schema leaves the database's default
        /// schema in place.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "FTS_Asset");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

            // Customize runs last, so a hand-written implementation can override any annotation
            // above. If no implementation exists, the language removes both the partial method and
            // this call.
            Customize(runtimeEntityType);
        }

        /// <summary>
        /// Has no body here. Giving it one in another part of this partial class changes the
        /// mapping without editing this file.
        /// </summary>
        static partial void Customize(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType);
    }
}
