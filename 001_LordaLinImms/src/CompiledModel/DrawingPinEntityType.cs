/*
 * Describes the DrawingPin entity to EF Core's runtime model by hand, so no model building by
 * convention is needed when the model loads. Create adds the type with its properties, key and
 * indexes. CreateForeignKey1 then links it to the principal Drawing type, so both entity types
 * must already exist. CreateAnnotations maps it to a table. Id, SyncId and SyncStatus are bound
 * through DataEntity members, while DrawingId, X and Y are bound through DrawingPin's own members.
 */
namespace LordaLin.Imms.CompiledModel
{
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text.Json;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Metadata.Internal;
    using Microsoft.EntityFrameworkCore.Storage;
    using Microsoft.EntityFrameworkCore.Storage.Json;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
    using LordaLin.Imms.Data;
    using LordaLin.Imms.Data.Entities;
    
    [EntityFrameworkInternal]
    public class DrawingPinEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The counts set how much room the type reserves and must match what is added below:
            // six properties, the one navigation and foreign key from CreateForeignKey1, two
            // indexes and one key. The change-tracking strategy has EF rely on the entity's
            // property-changing and property-changed notifications and still keep original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DrawingPin",
                typeof(DrawingPin),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyCount: 6,
                navigationCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id is filled by the store on insert. The sentinel 0L marks an Id as unset, so a new
            // pin with Id 0 gets a generated value. Changing Id after a save throws instead of
            // being persisted.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Nullable foreign-key column, bound to the auto-property's compiler backing field, so
            // a pin may exist without a drawing.
            var drawingId = runtimeEntityType.AddProperty(
                "DrawingId",
                typeof(long?),
                propertyInfo: typeof(DrawingPin).GetProperty("DrawingId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DrawingPin).GetField("<DrawingId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            // The sentinel is set as a stored value of 0 and converted back through the property's
            // converter. A SyncStatus that maps to 0 therefore counts as not set.
            syncStatus.SetSentinelFromProviderValue(0);

            // For X and Y, a sentinel of 0f means a coordinate of exactly zero reads as the
            // default value when EF decides whether it was set.
            var x = runtimeEntityType.AddProperty(
                "X",
                typeof(float),
                propertyInfo: typeof(DrawingPin).GetProperty("X", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DrawingPin).GetField("x", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0f);

            var y = runtimeEntityType.AddProperty(
                "Y",
                typeof(float),
                propertyInfo: typeof(DrawingPin).GetProperty("Y", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DrawingPin).GetField("y", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0f);

            // The single-column key on Id becomes the primary key. CreateForeignKey1 on other
            // types can only resolve their foreign keys to this type once this key exists.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // A non-unique index, so many pins can share one DrawingId.
            var index = runtimeEntityType.AddIndex(
                new[] { drawingId });

            // A unique index on SyncId, so two pins with the same non-null SyncId cannot both be
            // saved.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The lookups are null-forgiven, so the principal type must already have an Id
            // property and a key over it. Cascade delete removes a drawing's pins along with the
            // drawing.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DrawingId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // The reference navigation sits on the pin side of the key and is read and written
            // through the drawing field.
            declaringEntityType.AddNavigation("Drawing",
                runtimeForeignKey,
                onDependent: true,
                typeof(Drawing),
                typeof(DrawingPin).GetProperty("Drawing", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(DrawingPin).GetField("drawing", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Only the table name is set. The null function, schema, SQL-query and view entries
            // map the type to the table named DrawingPin in the default schema, with no view or
            // query source.
            runtimeEntityType.AddAnnotation("Relational:TableName", "DrawingPin");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
