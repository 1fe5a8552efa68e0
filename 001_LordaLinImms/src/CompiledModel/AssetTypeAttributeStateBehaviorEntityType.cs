/*
 * Builds the runtime Entity Framework Core metadata for the AssetTypeAttributeStateBehavior
 * entity: its seven properties, primary key, three indexes, two optional foreign keys with their
 * navigations, and its table mapping. Create must run first, because both foreign-key methods look
 * up "AssociationId", "StateId" and the principal's "Id" by name and dereference the result with
 * the null-forgiving operator, so a missing property fails there. CreateAnnotations then attaches
 * the relational mapping to the same RuntimeEntityType. Id, SyncId and SyncStatus are read through
 * the DataEntity base type; the other properties are read through EavStateBehavior.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class AssetTypeAttributeStateBehaviorEntityType
    {
        /// <summary>
        /// The counts passed to AddEntityType declare the entity's members ahead of time: seven
        /// properties, two navigations, two foreign keys, three unnamed indexes and one key. They
        /// must change whenever a property, navigation, foreign key, index or key is added or
        /// removed here or in the foreign-key methods. This change-tracking strategy requires the
        /// entity to raise both changing and changed notifications, and EF Core still keeps
        /// original values.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetTypeAttributeStateBehavior",
                typeof(global::LordaLin.Imms.Data.Entities.AssetTypeAttributeStateBehavior),
                baseEntityType,
                changeTrackingStrategy: Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 7,
                servicePropertyCount: 0,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                namedIndexCount: 0,
                keyCount: 1);

            // Id is generated when the row is added, and a sentinel of 0 marks it as not yet set.
            // For example, a new entity with Id 0 gets a generated key. Because afterSaveBehavior
            // is Throw, changing Id after the row has been saved causes an exception when changes
            // are saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);
            var associationId = runtimeEntityType.AddProperty(
                "AssociationId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavStateBehavior).GetProperty("AssociationId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavStateBehavior).GetField("<AssociationId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            // The enum is nullable and its provider type is string, so the column holds text
            // rather than the enum's numeric value.
            var behavior = runtimeEntityType.AddProperty(
                "Behavior",
                typeof(global::LordaLin.Imms.Client.FieldBehavior?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavStateBehavior).GetProperty("Behavior", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavStateBehavior).GetField("_behavior", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                providerPropertyType: typeof(string));
            // LastModified goes through DateTimeValueConverter whenever it is read from or written
            // to the database.
            var lastModified = runtimeEntityType.AddProperty(
                "LastModified",
                typeof(global::System.DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavStateBehavior).GetProperty("LastModified", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavStateBehavior).GetField("_lastModified", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());
            var stateId = runtimeEntityType.AddProperty(
                "StateId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavStateBehavior).GetProperty("StateId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavStateBehavior).GetField("<StateId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            // SyncStatus is the only property here that is not nullable.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            // A provider value of 0 is treated as the unset value of SyncStatus when EF Core
            // decides whether the property has been given a value.
            syncStatus.SetSentinelFromProviderValue(0);

            // The key has Id as its single column, and each foreign key on another entity that
            // targets this type's "Id" resolves to it.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // This non-unique index on StateId speeds up lookups and joins through the State
            // foreign key.
            var index = runtimeEntityType.AddIndex(
                new[] { stateId });

            // SyncId must be unique, so two rows cannot share the same non-null SyncId.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // The pair (AssociationId, StateId) is unique, so each association has at most one row
            // per state. For example, a second row with AssociationId 5 and StateId 2 is rejected
            // while such a row already exists.
            var index1 = runtimeEntityType.AddIndex(
                new[] { associationId,
                    stateId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links AssociationId to the principal's Id. The link is optional, matching the nullable
        /// column. Cascade means that deleting the principal also deletes its dependent rows here.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssociationId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // The navigation sits only on the dependent side. It takes its property from the
            // closed generic EavStateBehavior<AssetTypeAttribute, AssetState> and its backing
            // field "_association" from the non-generic EavStateBehavior.
            var association = declaringEntityType.AddNavigation("Association",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.AssetTypeAttribute),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavStateBehavior<global::LordaLin.Imms.Data.Entities.AssetTypeAttribute, global::LordaLin.Imms.Data.Entities.AssetState>).GetProperty("Association", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavStateBehavior).GetField("_association", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links StateId to the principal's Id as an optional relationship. Restrict means a
        /// principal that is still referenced cannot be deleted, and EF Core does not remove the
        /// dependents for it.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("StateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict,
                required: false);

            // The target is the application's LordaLin.Imms.Data.Entities.EntityState type, not
            // Entity Framework's own enum of the same name. Both the property and the "_state"
            // field are resolved on EavStateBehavior.
            var state = declaringEntityType.AddNavigation("State",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.EntityState),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavStateBehavior).GetProperty("State", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavStateBehavior).GetField("_state", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        /// <summary>
        /// The entity maps only to the "AssetTypeAttributeStateBehavior" table. The schema is null,
        /// so the database's default schema applies. The function, SQL query and view settings are
        /// also null, so no function, raw query or view is used.
        /// </summary>
        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssetTypeAttributeStateBehavior");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
