/*
 * Builds the runtime EF Core metadata for the FTS_Location entity in two steps. Create registers
 * the entity type on a RuntimeModel with its five properties and its single key. CreateAnnotations
 * then attaches the relational mapping to the entity type that Create returned, so Create must run
 * first. Each property is bound to an auto-property backing field found by reflection: RowId,
 * Match and Rank on FTS_EntityBase, and Description and Name on FTS_Location.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using System.Reflection;
using LordaLin.Imms.Data.Entities.FTS;

#pragma warning disable 219, 612, 618
#nullable enable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class FTS_LocationEntityType
    {
        /// <summary>
        /// Returns the registered type so the caller can hand it to CreateAnnotations;
        /// baseEntityType stays null unless a parent type is supplied.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // propertyCount and keyCount match the five AddProperty calls and the one AddKey
            // below, so adding or removing a property means updating these counts too. This change
            // tracking strategy expects the entity to raise both changing and changed
            // notifications.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.FTS.FTS_Location",
                typeof(FTS_Location),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                keyCount: 1);

            // RowId is looked up on FTS_EntityBase because DeclaredOnly skips inherited members,
            // so searching FTS_Location would find nothing. With value generation on add and
            // sentinel 0L, a RowId of 0 counts as unset, and Throw rejects any change to it after
            // the row is saved.
            var RowId = runtimeEntityType.AddProperty(
                "RowId",
                typeof(long),
                propertyInfo: typeof(FTS_EntityBase).GetProperty("RowId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(FTS_EntityBase).GetField("<RowId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: 0L);

            var Description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(FTS_Location).GetProperty("Description", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(FTS_Location).GetField("<Description>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                sentinel: null,
                nullable: true);

            var match = runtimeEntityType.AddProperty(
                "Match",
                typeof(string),
                propertyInfo: typeof(FTS_EntityBase).GetProperty("Match", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(FTS_EntityBase).GetField("<Match>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                sentinel: null,
                nullable: true);
            // Match is mapped to a column named after the table itself, FTS_Location, rather than
            // to a column called Match.
            match.AddAnnotation("Relational:ColumnName", "FTS_Location");

            var Name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(FTS_Location).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(FTS_Location).GetField("<Name>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                sentinel: null,
                nullable: true);

            var Rank = runtimeEntityType.AddProperty(
                "Rank",
                typeof(double?),
                propertyInfo: typeof(FTS_EntityBase).GetProperty("Rank", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(FTS_EntityBase).GetField("<Rank>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                sentinel: null,
                nullable: true);

            var key = runtimeEntityType.AddKey(
                new[] { RowId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Only the table name is given a value. The null function, schema, SQL query, view and
            // view schema annotations leave the type mapped to the FTS_Location table with no
            // explicit schema.
            runtimeEntityType.AddAnnotation("Relational:TableName", "FTS_Location");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
