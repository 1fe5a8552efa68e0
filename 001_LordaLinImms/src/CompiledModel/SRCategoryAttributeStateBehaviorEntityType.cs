/*
 * Describes, for Entity Framework Core's prebuilt runtime model, how
 * SRCategoryAttributeStateBehavior rows are stored: seven columns, a key on Id, three indexes, and
 * two foreign keys with their navigations. Create builds the entity type and its properties first.
 * CreateForeignKey1 and CreateForeignKey2 then look those properties up by name, so they must run
 * after Create on this type and after each principal type has its Id key. CreateAnnotations adds
 * the relational table mapping. Properties and fields are bound by reflection with DeclaredOnly,
 * so each member must be declared on exactly the type named beside it, not inherited into it.
 */
namespace LordaLin.Imms.CompiledModel
{
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class SRCategoryAttributeStateBehaviorEntityType
    {
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The counts passed here are sizing hints that match what is added below: seven
            // properties, one key and three unnamed indexes, plus the two foreign keys and two
            // navigations added by the CreateForeignKey methods. The chosen change tracking
            // strategy requires the entity to raise property changing and changed notifications.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRCategoryAttributeStateBehavior",
                typeof(LordaLin.Imms.Data.Entities.SRCategoryAttributeStateBehavior),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyCount: 7,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id is generated on insert whenever it still equals the sentinel 0, so a new entity
            // with Id 0 gets a store value while a nonzero Id is inserted as given. Changing Id
            // after it has been saved throws. Field access means EF reads and writes the private
            // id field directly, skipping the property accessors.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);
            // AssociationId is nullable, so a behavior row may exist without a category attribute.
            // It is the foreign key column used in CreateForeignKey1 and the first column of the
            // unique composite index.
            var associationId = runtimeEntityType.AddProperty(
                "AssociationId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EavStateBehavior).GetProperty("AssociationId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EavStateBehavior).GetField("<AssociationId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // The FieldBehavior enum is stored as text, since providerPropertyType is string. The
            // null sentinel makes null the value EF treats as unset.
            runtimeEntityType.AddProperty(
                "Behavior",
                typeof(LordaLin.Imms.Client.FieldBehavior?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EavStateBehavior).GetProperty("Behavior", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EavStateBehavior).GetField("_behavior", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string),
                sentinel: null);
            // LastModified values pass through DateTimeValueConverter on their way to and from the
            // database.
            runtimeEntityType.AddProperty(
                "LastModified",
                typeof(System.DateTime?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EavStateBehavior).GetProperty("LastModified", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EavStateBehavior).GetField("_lastModified", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new LordaLin.Imms.Data.DateTimeValueConverter());
            // StateId is the nullable foreign key used by CreateForeignKey2. It is indexed on its
            // own and also as the second column of the composite index.
            var stateId = runtimeEntityType.AddProperty(
                "StateId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EavStateBehavior).GetProperty("StateId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EavStateBehavior).GetField("<StateId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // SyncId is nullable but carries a unique index below, so two rows cannot share the
            // same non-null SyncId.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // The sentinel for SyncStatus is whatever CLR value the stored value 0 converts to, so
            // EF treats that value as not set for this property.
            syncStatus.SetSentinelFromProviderValue(0);

            // The single key on Id becomes the primary key.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            // This non-unique index covers StateId alone. StateId is only the second column of the
            // composite index, so that index does not cover lookups by StateId alone.
            runtimeEntityType.AddIndex(
                new[] { stateId });
            runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);
            // Allows one behavior row per (AssociationId, StateId) pair. For example, saving a
            // second row with AssociationId 5 and StateId 2 violates this index.
            runtimeEntityType.AddIndex(
                new[] { associationId, stateId },
                unique: true);

            return runtimeEntityType;
        }

        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // AssociationId references the principal's Id key, which must already exist or FindKey
            // yields null. Cascade delete means that deleting a category attribute also deletes
            // its state behaviors.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssociationId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // The property is taken from the closed generic EavStateBehavior<SRCategoryAttribute,
            // SRState>, while the _association backing field is taken from the non-generic
            // EavStateBehavior. Both lookups use DeclaredOnly, so each member must be declared on
            // its own type.
            var association = declaringEntityType.AddNavigation("Association",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.SRCategoryAttribute),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EavStateBehavior<LordaLin.Imms.Data.Entities.SRCategoryAttribute, LordaLin.Imms.Data.Entities.SRState>).GetProperty("Association", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EavStateBehavior).GetField("_association", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // This is the inverse collection on SRCategoryAttribute. It is stored through the
            // stateBehaviorsValue field, so EF fills that field directly when it loads related
            // rows or fixes up relationships.
            var stateBehaviors = principalEntityType.AddNavigation("StateBehaviors",
                runtimeForeignKey,
                onDependent: false,
                typeof(System.Collections.Generic.ICollection<LordaLin.Imms.Data.Entities.SRCategoryAttributeStateBehavior>),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.SRCategoryAttribute).GetProperty("StateBehaviors", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.SRCategoryAttribute).GetField("stateBehaviorsValue", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            // The caller receives the foreign key, with both navigations already attached.
            return runtimeForeignKey;
        }

        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Restrict makes deleting a state fail while behavior rows still reference it, instead
            // of removing those rows or nulling their StateId.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("StateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

            // Only the dependent side gets a navigation, typed EntityState. No inverse navigation
            // is added on the principal, so this relationship can be navigated only from the
            // behavior row.
            var state = declaringEntityType.AddNavigation("State",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.EntityState),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EavStateBehavior).GetProperty("State", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EavStateBehavior).GetField("_state", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            // The caller receives the foreign key, with the State navigation already attached.
            return runtimeForeignKey;
        }

        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // Together these annotations map the type to the SRCategoryAttributeStateBehavior
            // table in the default schema. The null function, SQL query and view entries mean it
            // is not mapped to any of those.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "SRCategoryAttributeStateBehavior");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
