/*
 * Builds Entity Framework Core runtime metadata for the SRHistoryDouble entity: its scalar
 * properties, primary key, indexes, two cascading foreign keys with their navigations, and the
 * relational annotations that map it to the SRHistoryDouble table. The properties are gathered
 * from several levels of the class hierarchy: Id, SyncId and SyncStatus from DataEntity,
 * AttributeId and Uuid from EavValue<double>, Value from EavDouble, and HistoryId from
 * SRHistoryDouble itself. Create must run on the declaring type before either foreign-key method,
 * because those methods look up AttributeId and HistoryId by name. Each principal type must
 * already have a key on its Id property. CreateAnnotations then decorates the type that Create
 * returned.
 */
namespace LordaLin.Imms.CompiledModel {
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class SRHistoryDoubleEntityType {
        /// <summary>
        /// Registers the type in the shared RuntimeModel under its full CLR name and returns it, so
        /// the caller can pass it to the foreign-key and annotation methods. The notification-based
        /// change tracking strategy means EF expects the entity to raise property-changing and
        /// property-changed notifications instead of relying on snapshot comparison. It still keeps
        /// original values.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null) {
            Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType = model.AddEntityType("LordaLin.Imms.Data.Entities.SRHistoryDouble", typeof(LordaLin.Imms.Data.Entities.SRHistoryDouble), baseEntityType, false, Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues, null, false, null, null, 0, 7, 0, 2, 0, 0, 2, 4, 0, 1, 0);
            // Field access means EF reads and writes the private id field directly, bypassing any
            // logic in the property accessors. The sentinel 0L marks an unset key. For example, a
            // new entity whose Id is still 0 is inserted without an Id, and the value the database
            // generates on add is then written back. Because the after-save behavior is Throw,
            // changing Id once the row is saved raises an error.
            Microsoft.EntityFrameworkCore.Metadata.RuntimeProperty property = runtimeEntityType.AddProperty("Id", typeof(long), typeof(LordaLin.Imms.Data.DataEntity).GetProperty("Id", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly), typeof(LordaLin.Imms.Data.DataEntity).GetField("id", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly), Microsoft.EntityFrameworkCore.PropertyAccessMode.Field, false, false, Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd, Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save, Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw, null, null, null, null, null, null, null, null, null, null, null, null, 0L);
            // Nullable foreign-key column for the Attribute relationship. It is read through the
            // compiler-named backing field of the auto-property, so setters are not invoked when
            // EF materializes rows.
            Microsoft.EntityFrameworkCore.Metadata.RuntimeProperty property2 = runtimeEntityType.AddProperty("AttributeId", typeof(long?), typeof(LordaLin.Imms.Data.Entities.EavValue<double>).GetProperty("AttributeId", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly), typeof(LordaLin.Imms.Data.Entities.EavValue<double>).GetField("<AttributeId>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly), Microsoft.EntityFrameworkCore.PropertyAccessMode.Field, true, false, Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never, Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save, Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save, null, null, null, null, null, null, null, null, null, null, null, null, null);
            // Nullable foreign-key column for the History relationship, declared on
            // SRHistoryDouble itself rather than on a base class.
            Microsoft.EntityFrameworkCore.Metadata.RuntimeProperty property3 = runtimeEntityType.AddProperty("HistoryId", typeof(long?), typeof(LordaLin.Imms.Data.Entities.SRHistoryDouble).GetProperty("HistoryId", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly), typeof(LordaLin.Imms.Data.Entities.SRHistoryDouble).GetField("<HistoryId>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly), Microsoft.EntityFrameworkCore.PropertyAccessMode.Field, true, false, Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never, Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save, Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save, null, null, null, null, null, null, null, null, null, null, null, null, null);
            // Nullable column that is also the sole member of a unique index below, so two rows
            // cannot share the same non-null value.
            Microsoft.EntityFrameworkCore.Metadata.RuntimeProperty property4 = runtimeEntityType.AddProperty("SyncId", typeof(long?), typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly), typeof(LordaLin.Imms.Data.DataEntity).GetField("syncId", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly), Microsoft.EntityFrameworkCore.PropertyAccessMode.Field, true, false, Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never, Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save, Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save, null, null, null, null, null, null, null, null, null, null, null, null, null);
            // Not captured in a variable because no key or index uses it. Its sentinel is given as
            // the provider-side value 0 rather than as an enum member, so whichever DataSyncStatus
            // value stores as 0 counts as unset.
            runtimeEntityType.AddProperty("SyncStatus", typeof(LordaLin.Imms.Data.DataSyncStatus), typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly), typeof(LordaLin.Imms.Data.DataEntity).GetField("syncStatus", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly), Microsoft.EntityFrameworkCore.PropertyAccessMode.Field, false, false, Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never, Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save, Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save, null, null, null, null, null, null, null, null, null, null, null, null, null).SetSentinelFromProviderValue(0);
            // Nullable string limited to 36 characters through its maximum length, and read
            // through the _uuid field. It backs the second unique index.
            Microsoft.EntityFrameworkCore.Metadata.RuntimeProperty property5 = runtimeEntityType.AddProperty("Uuid", typeof(string), typeof(LordaLin.Imms.Data.Entities.EavValue<double>).GetProperty("Uuid", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly), typeof(LordaLin.Imms.Data.Entities.EavValue<double>).GetField("_uuid", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly), Microsoft.EntityFrameworkCore.PropertyAccessMode.Field, true, false, Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never, Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save, Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save, 36, null, null, null, null, null, null, null, null, null, null, null, null);
            // Non-nullable double read through _value. The 0.0 sentinel makes a value of zero look
            // unset to EF when it decides whether a value was supplied.
            Microsoft.EntityFrameworkCore.Metadata.RuntimeProperty property6 = runtimeEntityType.AddProperty("Value", typeof(double), typeof(LordaLin.Imms.Data.Entities.EavDouble).GetProperty("Value", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly), typeof(LordaLin.Imms.Data.Entities.EavDouble).GetField("_value", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly), Microsoft.EntityFrameworkCore.PropertyAccessMode.Field, false, false, Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never, Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save, Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save, null, null, null, null, null, null, null, null, null, null, null, null, 0.0);
            // The primary key consists of Id alone. The foreign-key methods rely on the principal
            // types having an equivalent Id key.
            Microsoft.EntityFrameworkCore.Metadata.RuntimeKey key = runtimeEntityType.AddKey(new []{property});
            runtimeEntityType.SetPrimaryKey(key);
            // Unique index on SyncId. A null index name lets EF derive the default name.
            runtimeEntityType.AddIndex(new []{property4}, null, true);
            runtimeEntityType.AddIndex(new []{property5}, null, true);
            // Non-unique composite index. Because AttributeId comes first, it can serve lookups by
            // attribute alone as well as by attribute and value together.
            runtimeEntityType.AddIndex(new []{property2, property6}, null, false);
            // Second non-unique composite index, led by HistoryId, which covers fetching all
            // values for one history record and narrowing them by attribute.
            runtimeEntityType.AddIndex(new []{property3, property2}, null, false);
            return runtimeEntityType;
        }

        /// <summary>
        /// Links AttributeId to the principal's Id key as a non-unique, optional relationship,
        /// which matches AttributeId being nullable. With Cascade delete, removing the principal
        /// row also removes the dependent SRHistoryDouble rows. Only the dependent-side navigation
        /// is added here, so the principal gets no collection back to these rows from this method.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType) {
            Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey runtimeForeignKey = declaringEntityType.AddForeignKey(new []{declaringEntityType.FindProperty("AttributeId")}, principalEntityType.FindKey(new []{principalEntityType.FindProperty("Id")}), principalEntityType, Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade, false, false, false, false);
            // Dependent-side reference typed as EavAttribute, reached through the _attribute field
            // declared on EavValue<double>.
            declaringEntityType.AddNavigation("Attribute", runtimeForeignKey, true, typeof(LordaLin.Imms.Data.Entities.EavAttribute), typeof(LordaLin.Imms.Data.Entities.EavValue<double>).GetProperty("Attribute", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly), typeof(LordaLin.Imms.Data.Entities.EavValue<double>).GetField("_attribute", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly), Microsoft.EntityFrameworkCore.PropertyAccessMode.Field, false, true);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links HistoryId to the principal's Id key with Cascade delete, so deleting an SRHistory
        /// row deletes its double values. Unlike CreateForeignKey1, this method wires navigations
        /// on both ends.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType) {
            Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey runtimeForeignKey = declaringEntityType.AddForeignKey(new []{declaringEntityType.FindProperty("HistoryId")}, principalEntityType.FindKey(new []{principalEntityType.FindProperty("Id")}), principalEntityType, Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade, false, false, false, false);
            // Reference from each value row to its owning SRHistory, read through the history
            // field.
            declaringEntityType.AddNavigation("History", runtimeForeignKey, true, typeof(LordaLin.Imms.Data.Entities.SRHistory), typeof(LordaLin.Imms.Data.Entities.SRHistoryDouble).GetProperty("History", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly), typeof(LordaLin.Imms.Data.Entities.SRHistoryDouble).GetField("history", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly), Microsoft.EntityFrameworkCore.PropertyAccessMode.Field, false, true);
            // Inverse collection on SRHistory, read through its doubleFields field. Passing false
            // for the dependent flag places this navigation on the principal side of the same
            // foreign key.
            principalEntityType.AddNavigation("DoubleFields", runtimeForeignKey, false, typeof(System.Collections.Generic.ICollection<LordaLin.Imms.Data.Entities.SRHistoryDouble>), typeof(LordaLin.Imms.Data.Entities.SRHistory).GetProperty("DoubleFields", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly), typeof(LordaLin.Imms.Data.Entities.SRHistory).GetField("doubleFields", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly), Microsoft.EntityFrameworkCore.PropertyAccessMode.Field, false, true);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Supplies the relational mapping that the property and key setup above does not cover.
        /// </summary>
        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType) {
            // The null function name, schema, SQL query, view name and view schema leave the
            // entity mapped only to a table, in the provider's default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is the only non-null mapping annotation, so every query and save for
            // this entity targets the SRHistoryDouble table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "SRHistoryDouble");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }

    }
}
