/*
 * Builds Entity Framework Core runtime metadata for the EntityUpdateGroup entity and maps it to
 * the EntityUpdateGroup table. Create registers the type with four properties, a primary key on Id
 * and a unique index on SyncId, then returns the type. CreateAnnotations must receive that
 * returned type, so Create runs first. Three of the four properties (Id, SyncId, SyncStatus) are
 * read from the DataEntity base class through its private fields; only Kind is declared on
 * EntityUpdateGroup itself.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class EntityUpdateGroupEntityType
    {
        /// <summary>
        /// Adds the entity type to the model and returns it for CreateAnnotations. The
        /// changing-and-changed tracking strategy relies on the entity raising property-changing
        /// and property-changed notifications, and EF Core still keeps original values. The counts
        /// passed in match the four properties, one key and one unnamed index added below, so keep
        /// them in step when members are added or removed.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.EntityUpdateGroup",
                typeof(global::LordaLin.Imms.Data.Entities.EntityUpdateGroup),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 4,
                unnamedIndexCount: 1,
                keyCount: 1);

            // Id is store-generated on insert, and a value of 0 (the sentinel) marks it as not yet
            // set. For example, a new group with Id 0 gets its key from the database, while a
            // nonzero Id is sent as given. Changing Id after the entity is saved makes EF Core
            // throw.
            var iD = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);
            // Kind is a nullable string read and written through its auto-property backing field
            // rather than the setter.
            runtimeEntityType.AddProperty(
                "Kind",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityUpdateGroup).GetProperty("Kind", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityUpdateGroup).GetField("<Kind>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            // SyncId is kept in a variable because the unique index below is built on it.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);
            // SyncStatus treats the enum value whose provider value is 0 as its unset state.
            runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField).SetSentinelFromProviderValue(0);

            // The single key on Id becomes the primary key, which is the key other entities'
            // foreign keys can target.
            var key = runtimeEntityType.AddKey(
                new[] { iD });
            runtimeEntityType.SetPrimaryKey(key);

            // Unnamed unique index on SyncId, so two rows cannot hold the same non-null SyncId.
            runtimeEntityType.AddIndex(
                new[] { syncId },
                name: null,
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// The null annotations state that the type has no schema, function, SQL query or view
        /// mapping; only the table name is set.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "EntityUpdateGroup");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
