/*
 * Registers the FTS_WorkForm entity with an Entity Framework Core RuntimeModel and maps it to a
 * table. Create adds the entity type, its five scalar properties and a primary key on RowId, then
 * returns the entity type. CreateAnnotations attaches the table mapping to that returned object,
 * so it has to run after Create.
 */
using System.Reflection;
using System.Linq.Expressions;
using System.Numerics;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Entities.FTS;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Infrastructure.Internal;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.Scaffolding;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.Internal;
using Microsoft.EntityFrameworkCore.ValueGeneration;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Holds no state; both methods act only on the model or entity type passed to them.
    /// </summary>
    [EntityFrameworkInternal]
    public class FTS_WorkFormEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // These counts size the entity type in advance and must match what follows: five
            // properties, no navigations, foreign keys or indexes, and one key. The
            // change-tracking strategy makes EF Core depend on the entity's property-changing and
            // property-changed notifications and keep original values, rather than detecting
            // changes by comparing snapshots.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.FTS.FTS_WorkForm",
                typeof(FTS_WorkForm),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                discriminatorProperty: null,
                propertyCount: 5,
                navigationCount: 0,
                complexPropertyCount: 0,
                foreignKeyCount: 0,
                unnamedIndexCount: 0,
                keyCount: 1);

            // RowId is looked up on FTS_EntityBase because DeclaredOnly skips inherited members. A
            // new entity whose RowId is still the sentinel 0 gets its value from the store on
            // insert, and changing RowId after saving throws.
            var rowId = runtimeEntityType.AddProperty(
                "RowId",
                typeof(long),
                propertyInfo: typeof(FTS_EntityBase).GetProperty("RowId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FTS_EntityBase).GetField("<RowId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                nullable: false,
                sentinel: 0L);

            // Field access makes EF Core write the auto-property's hidden backing field directly,
            // bypassing the setter.
            var Description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(FTS_WorkForm).GetProperty("Description", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FTS_WorkForm).GetField("<Description>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var Match = runtimeEntityType.AddProperty(
                "Match",
                typeof(string),
                propertyInfo: typeof(FTS_EntityBase).GetProperty("Match", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FTS_EntityBase).GetField("<Match>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // The Match column takes the table's name, FTS_WorkForm, instead of the property name.
            Match.AddAnnotation("Relational:ColumnName", "FTS_WorkForm");

            var Name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(FTS_WorkForm).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FTS_WorkForm).GetField("<Name>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Rank is a nullable double, so a row may carry no rank.
            var Rank = runtimeEntityType.AddProperty(
                "Rank",
                typeof(double?),
                propertyInfo: typeof(FTS_EntityBase).GetProperty("Rank", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FTS_EntityBase).GetField("<Rank>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // RowId alone forms the key, and the key has to exist before SetPrimaryKey can mark it
            // as primary.
            var key = runtimeEntityType.AddKey(
                new[] { rowId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null values declare no function, view, SQL query or explicit schema, so only the
            // table mapping set below applies.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // This is the same name given to the Match column in Create.
            runtimeEntityType.AddAnnotation("Relational:TableName", "FTS_WorkForm");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
