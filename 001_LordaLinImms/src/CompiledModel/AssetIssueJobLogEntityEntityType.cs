/*
 * Builds the Entity Framework Core runtime metadata for AssetIssueJobLogEntity: six scalar
 * properties, a primary key, two unique indexes, an optional cascading foreign key to
 * AssetIssueJobLog with navigations on both ends, and its table mapping. Create adds the entity
 * type and its properties to the RuntimeModel. CreateForeignKey1 has to run after Create, and
 * after the principal type's Create, because it finds "AssetIssueJobLogId" and the principal's
 * "Id" key by name. Until those exist, FindProperty and FindKey have nothing to return.
 * CreateAnnotations then attaches the relational table settings.
 */
namespace LordaLin.Imms.CompiledModel
{
    
    /// <summary>
    /// Compiled Model for LordaLin.Imms.Data.Entities.AssetIssueJobLogEntity
    /// </summary>
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute()]
    public class AssetIssueJobLogEntityEntityType
    {
        /// <summary>
        /// The counts passed to AddEntityType size the type's collections. They correspond to the
        /// six AddProperty calls, one AddKey, two AddIndex calls, and the single foreign key and
        /// dependent-side navigation that CreateForeignKey1 adds later. If a property or index is
        /// added or removed, the matching count should change with it.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // This strategy means EF relies on the entity's change and changing notifications
            // instead of snapshot comparison, while still keeping original values for each tracked
            // property.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetIssueJobLogEntity",
                typeof(global::LordaLin.Imms.Data.Entities.AssetIssueJobLogEntity),
                baseEntityType,
                changeTrackingStrategy: Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 6,
                navigationCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id lives on the DataEntity base class and is read and written through its private
            // "id" field. With OnAdd and sentinel 0L, an Id of 0 marks the row as new, so the
            // database supplies the key on insert. Changing Id after it has been saved throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // This is the nullable foreign key used in CreateForeignKey1. A null value means the
            // row belongs to no AssetIssueJobLog.
            var assetIssueJobLogId = runtimeEntityType.AddProperty(
                "AssetIssueJobLogId",
                typeof(long?),
                typeof(global::LordaLin.Imms.Data.Entities.AssetIssueJobLogEntity).GetProperty("AssetIssueJobLogId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                typeof(global::LordaLin.Imms.Data.Entities.AssetIssueJobLogEntity).GetField("<AssetIssueJobLogId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // Entity is a nullable long stored in the "_entity" field. It is the second column of
            // the composite unique index below.
            var entity = runtimeEntityType.AddProperty(
                "Entity",
                typeof(long?),
                typeof(global::LordaLin.Imms.Data.Entities.AssetIssueJobLogEntity).GetProperty("Entity", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                typeof(global::LordaLin.Imms.Data.Entities.AssetIssueJobLogEntity).GetField("_entity", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // The providerPropertyType of string means this nullable enum is converted to text in
            // the database rather than stored as a number.
            var entityType = runtimeEntityType.AddProperty(
                "EntityType",
                typeof(global::LordaLin.Imms.Client.AssetIssueJobEntityType?),
                typeof(global::LordaLin.Imms.Data.Entities.AssetIssueJobLogEntity).GetProperty("EntityType", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                typeof(global::LordaLin.Imms.Data.Entities.AssetIssueJobLogEntity).GetField("_entityType", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string),
                sentinel: null);

            // SyncId comes from DataEntity and carries its own unique index below, so two tracked
            // rows cannot share a non-null SyncId.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // Provider value 0 is converted to the CLR DataSyncStatus and used as the sentinel. EF
            // treats that enum value as "not set" for this non-nullable property.
            syncStatus.SetSentinelFromProviderValue(0);

            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Unique index over SyncId alone.
            var index = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // Composite unique index: one log cannot list the same Entity with the same EntityType
            // twice. For example, (log 5, Entity 42, type A) may appear only once, while (log 5,
            // 42, type B) is still allowed.
            var index0 = runtimeEntityType.AddIndex(
                new[] { assetIssueJobLogId, entity, entityType },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// declaringEntityType is this dependent type and principalEntityType is AssetIssueJobLog.
        /// The relationship is optional, so AssetIssueJobLogId may be null. Cascade delete removes
        /// a log's rows when the log itself is deleted.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetIssueJobLogId") }, 
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // This is the reference from a row to its parent log. FieldDuringConstruction makes EF
            // write "_assetIssueJobLog" directly while materializing, and go through the property
            // afterwards. Lazy loading is off and the navigation is not eager-loaded, so the
            // parent is only populated when a query asks for it or it is already tracked.
            var assetIssueJobLog = declaringEntityType.AddNavigation("AssetIssueJobLog",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.AssetIssueJobLog),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetIssueJobLogEntity).GetProperty("AssetIssueJobLog", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetIssueJobLogEntity).GetField("_assetIssueJobLog", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                Microsoft.EntityFrameworkCore.PropertyAccessMode.FieldDuringConstruction,
                lazyLoadingEnabled: false,
                eagerLoaded: false);

            // This is the inverse collection on AssetIssueJobLog, backed by its "_entities" field.
            // It shares runtimeForeignKey, so adding a row here and setting AssetIssueJobLogId
            // describe the same link.
            var entities = principalEntityType.AddNavigation("Entities",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.AssetIssueJobLogEntity>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetProperty("Entities", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetField("_entities", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                Microsoft.EntityFrameworkCore.PropertyAccessMode.FieldDuringConstruction,
                lazyLoadingEnabled: false,
                eagerLoaded: false);

            // The caller receives the foreign key, with both navigations already attached to it.
            return runtimeForeignKey;
        }

        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // Null function, schema, SQL query and view annotations leave the type mapped only to
            // the table named below, in the provider's default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssetIssueJobLogEntity");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
