/*
 * Registers the FTS_WorkFormRevision entity with an Entity Framework Core RuntimeModel and maps it
 * to its own table. Create builds the entity type with five scalar properties and a RowId primary
 * key and returns it. CreateAnnotations must then receive that entity type to attach the table
 * name. Comment and FileName come from FTS_WorkFormRevision, and RowId, Match and Rank come from
 * FTS_EntityBase.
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
    /// Static builders only; nothing is shared between the two methods except the entity type that
    /// Create returns.
    /// </summary>
    [EntityFrameworkInternal]
    public class FTS_WorkFormRevisionEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The property, key and relationship counts must agree with the calls below: five
            // AddProperty calls, one AddKey and no navigations, foreign keys or indexes. With this
            // strategy, EF Core relies on change notifications raised by the entity and keeps
            // original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.FTS.FTS_WorkFormRevision",
                typeof(FTS_WorkFormRevision),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                discriminatorProperty: null,
                propertyCount: 5,
                navigationCount: 0,
                complexPropertyCount: 0,
                foreignKeyCount: 0,
                unnamedIndexCount: 0,
                keyCount: 1);

            // DeclaredOnly means RowId must be requested from FTS_EntityBase, where it is
            // declared. With sentinel 0L, a RowId of 0 counts as unset, so the store generates the
            // value on insert. Throw as the after-save behavior rejects any change to the key once
            // it is saved.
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

            // Comment and FileName may be null, and both are read and written through their
            // backing fields.
            var Comment = runtimeEntityType.AddProperty(
                "Comment",
                typeof(string),
                propertyInfo: typeof(FTS_WorkFormRevision).GetProperty("Comment", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FTS_WorkFormRevision).GetField("<Comment>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var FileName = runtimeEntityType.AddProperty(
                "FileName",
                typeof(string),
                propertyInfo: typeof(FTS_WorkFormRevision).GetProperty("FileName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FTS_WorkFormRevision).GetField("<FileName>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var Match = runtimeEntityType.AddProperty(
                "Match",
                typeof(string),
                propertyInfo: typeof(FTS_EntityBase).GetProperty("Match", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FTS_EntityBase).GetField("<Match>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // The Match column is named after the table, FTS_WorkFormRevision, not after the
            // property.
            Match.AddAnnotation("Relational:ColumnName", "FTS_WorkFormRevision");

            // Rank is nullable, so rows without a rank value load as null.
            var Rank = runtimeEntityType.AddProperty(
                "Rank",
                typeof(double?),
                propertyInfo: typeof(FTS_EntityBase).GetProperty("Rank", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FTS_EntityBase).GetField("<Rank>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The key holds only RowId and must be created before SetPrimaryKey can make it
            // primary.
            var key = runtimeEntityType.AddKey(
                new[] { rowId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // These null annotations leave the entity without function, view or SQL-query mapping
            // and without an explicit schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // This table name is the same one used for the Match column in Create.
            runtimeEntityType.AddAnnotation("Relational:TableName", "FTS_WorkFormRevision");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
