/*
 * Registers the runtime Entity Framework Core metadata for the AssetHistoryChoice entity. The
 * metadata covers its seven mapped properties, a primary key on Id, five indexes, three optional
 * foreign keys with their navigations, and its table mapping. Create must run first, because the
 * three foreign-key methods look up the AttributeId, HistoryId, ValueId and Id properties by name
 * on types that already exist. CreateForeignKey2 also adds the ChoiceFields collection onto the
 * principal AssetHistory type, so that type must also be registered before it is called.
 * CreateAnnotations then maps the type to the AssetHistoryChoice table.
 */
namespace LordaLin.Imms.CompiledModel {
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class AssetHistoryChoiceEntityType {
        /// <summary>
        /// Builds the entity type on the given model. The counts passed to AddEntityType have to
        /// match what is added afterwards: seven properties, one key, five indexes, three foreign
        /// keys and three navigations on this type.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null) {
            // This change-tracking strategy makes EF Core rely on the entity raising
            // property-changing and property-changed notifications rather than on snapshot
            // comparison. It also keeps the original values so that updates can be detected.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetHistoryChoice",
                typeof(global::LordaLin.Imms.Data.Entities.AssetHistoryChoice),
                baseEntityType,
                sharedClrType: false,
                propertyCount: 7,
                complexPropertyCount: 0,
                navigationCount: 3,
                foreignKeyCount: 3,
                unnamedIndexCount: 5,
                keyCount: 1,
                changeTrackingStrategy: Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues);

            // Id is declared on DataEntity and accessed through its private field "id". The
            // database generates it on insert, and a value of 0 counts as not yet set. Changing it
            // after it has been saved throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // AttributeId comes from the generic base EavValue<AttributeChoice> and is read
            // through the compiler-generated backing field of its auto-property.
            var attributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::LordaLin.Imms.Data.Entities.AttributeChoice>).GetProperty("AttributeId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::LordaLin.Imms.Data.Entities.AttributeChoice>).GetField("<AttributeId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // HistoryId is nullable, so a choice row can exist with no history entry.
            var historyId = runtimeEntityType.AddProperty(
                "HistoryId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetHistoryChoice).GetProperty("HistoryId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetHistoryChoice).GetField("<HistoryId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SyncId is nullable but carries a unique index further down. That means two rows
            // can't share a non-null value, and how several null values are treated depends on the
            // database provider.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SyncStatus is not nullable, so every row stores a DataSyncStatus value.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // The enum member whose stored provider value is 0 becomes the sentinel. EF Core
            // treats it as the "not set" value when deciding whether to use a database default.
            syncStatus.SetSentinelFromProviderValue(0);

            // Uuid is limited to 36 characters, which is the length of a GUID written as text with
            // hyphens (32 hex digits plus 4 hyphens). A unique index below stops two rows from
            // sharing a value.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::LordaLin.Imms.Data.Entities.AttributeChoice>).GetProperty("Uuid", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::LordaLin.Imms.Data.Entities.AttributeChoice>).GetField("_uuid", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);

            // ValueId is declared on EavChoiceValue and points at the AttributeChoice that was
            // selected. It is the foreign key used in CreateForeignKey3.
            var valueId = runtimeEntityType.AddProperty(
                "ValueId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavChoiceValue).GetProperty("ValueId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavChoiceValue).GetField("<ValueId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // The single-column key on Id is created first and then promoted to the primary key.
            // The principal side of each foreign key here looks up the same kind of Id key on its
            // own type.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // This non-unique index on HistoryId supports lookups of the choices that belong to
            // one history entry, such as loading the ChoiceFields collection.
            var index = runtimeEntityType.AddIndex(
                new[] { historyId });

            // The unique index on SyncId enforces one row per sync identifier.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index1 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // The single-column index on ValueId backs the restricted foreign key to the chosen
            // AttributeChoice.
            var index2 = runtimeEntityType.AddIndex(
                new[] { valueId });

            // This composite index leads with AttributeId, so it serves queries that filter by
            // attribute, or by attribute and chosen value together.
            var index3 = runtimeEntityType.AddIndex(
                new[] { attributeId, valueId });

            return runtimeEntityType;
        }

        /// <summary>
        /// Links AttributeId to the Id key of the principal type and exposes it through the
        /// Attribute navigation, typed as EavAttribute. No inverse navigation is added on the
        /// principal. If the Create step has not run, FindProperty cannot locate AttributeId.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType) {
            // The relationship is optional because AttributeId is nullable. Cascade means that
            // deleting the principal attribute also deletes the choice rows that point at it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // The navigation is defined on EavValue<AttributeChoice> and reached through its
            // private field _attribute. Field access keeps EF Core from going through the property
            // setter.
            var attribute = declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.EavAttribute),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::LordaLin.Imms.Data.Entities.AttributeChoice>).GetProperty("Attribute", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::LordaLin.Imms.Data.Entities.AttributeChoice>).GetField("_attribute", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links HistoryId to the principal AssetHistory and wires both directions: History on this
        /// entity and ChoiceFields on the history.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType) {
            // Cascade here means that deleting an AssetHistory row also removes all of its choice
            // rows. The relationship is optional because HistoryId may be null.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("HistoryId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // This is the reference navigation from a choice to its owning history, backed by the
            // private field "history".
            var history = declaringEntityType.AddNavigation("History",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.AssetHistory),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetHistoryChoice).GetProperty("History", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetHistoryChoice).GetField("history", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // This is the inverse collection on AssetHistory, typed as
            // ICollection<AssetHistoryChoice> and backed by its field choiceFields. The call
            // mutates the principal type, so that type must already be in the model.
            var choiceFields = principalEntityType.AddNavigation("ChoiceFields",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.AssetHistoryChoice>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetHistory).GetProperty("ChoiceFields", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetHistory).GetField("choiceFields", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links ValueId to the Id key of the principal type and exposes it as the Value
        /// navigation, typed as AttributeChoice, on this entity only.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey3(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType) {
            // Unlike the other two keys, this one uses Restrict. Deleting an AttributeChoice that
            // is still referenced is not propagated to these rows, so the delete fails while
            // references remain.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ValueId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict,
                required: false);

            // The navigation is declared on EavChoiceValue and read through its private field
            // _value.
            var value = declaringEntityType.AddNavigation("Value",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.AttributeChoice),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavChoiceValue).GetProperty("Value", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavChoiceValue).GetField("_value", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to a plain table. The null function, SQL query and view annotations mean
        /// none of those mappings are used.
        /// </summary>
        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType) {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the provider's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is given explicitly as AssetHistoryChoice, so the stored name does
            // not depend on any DbSet property name.
            runtimeEntityType.AddAnnotation("Relational:TableName", @"AssetHistoryChoice");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
