/*
 * Builds Entity Framework Core runtime metadata for two entity types on a RuntimeModel.
 * DeviceFieldFormulaIncompliance is registered with a DTYPE discriminator and two long string
 * columns, and is mapped into the DeviceIncompliance table. DeviceHistoryChoice gets its own
 * table, with a primary key, five indexes and three optional foreign keys. Each Create method must
 * run before that type's CreateForeignKey methods, because they find properties and keys by name.
 * CreateAnnotations then sets the relational mapping for each type. Locals such as fields, tokens
 * and the index variables are assigned but never read, which is why warning 219 is silenced here
 * along with the obsolete-member warnings 612 and 618.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// The EntityFrameworkInternal attribute marks this class as internal EF API, so code outside
    /// the model setup that calls it directly gets analyzer warnings.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class DeviceFieldFormulaIncomplianceEntityType
    {
        /// <summary>
        /// Registers the type with discriminator column DTYPE and value
        /// "DeviceFieldFormulaIncompliance", so rows holding that DTYPE value materialize as this
        /// type. propertyCount of 2 covers only Fields and Tokens; any inherited properties come
        /// through the baseEntityType the caller passes.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // ChangingAndChangedNotificationsWithOriginalValues makes EF rely on
            // INotifyPropertyChanging and INotifyPropertyChanged events from the entity instead of
            // snapshot comparison, while still keeping original values. The entity class has to
            // raise both events, or edits go undetected.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DeviceFieldFormulaIncompliance",
                typeof(global::LordaLin.Imms.Data.Entities.DeviceFieldFormulaIncompliance),
                baseEntityType,
                discriminatorProperty: "DTYPE",
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                discriminatorValue: "DeviceFieldFormulaIncompliance",
                propertyCount: 2);

            // With PropertyAccessMode.Field, EF reads and writes the private field "fields"
            // directly and bypasses the Fields property, so any logic in its getter or setter does
            // not run during materialization or saving. The column is nullable. Its maxLength of
            // 10485760 equals 10 × 1,048,576 characters.
            var fields = runtimeEntityType.AddProperty(
                "Fields",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceFieldFormulaIncompliance).GetProperty("Fields", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceFieldFormulaIncompliance).GetField("fields", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                maxLength: 10485760);

            // Tokens is mapped the same way as Fields, through the private field "tokens", with
            // the same nullability and length cap.
            var tokens = runtimeEntityType.AddProperty(
                "Tokens",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceFieldFormulaIncompliance).GetProperty("Tokens", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceFieldFormulaIncompliance).GetField("tokens", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                maxLength: 10485760);

            // The returned entity type is what the caller later passes to CreateAnnotations.
            return runtimeEntityType;
        }

        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // A null FunctionName, SqlQuery, ViewName and ViewSchema mean the type maps only to a
            // table, not to a function, raw query or view. A null Schema leaves the provider's
            // default schema in effect.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name differs from the type name. The DTYPE discriminator set in Create
            // tells EF which type each row of DeviceIncompliance belongs to.
            runtimeEntityType.AddAnnotation("Relational:TableName", "DeviceIncompliance");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }

    /// <summary>
    /// The same internal-API marking as the class above applies here.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class DeviceHistoryChoiceEntityType
    {
        /// <summary>
        /// This type has no discriminator, so it maps to a table of its own. The counts match what
        /// is added: seven properties, five indexes and one key here, plus three foreign keys and
        /// the three dependent-side navigations Attribute, History and Value from
        /// CreateForeignKey1-3. ChoiceFields is added to the principal type, not to this one.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DeviceHistoryChoice",
                typeof(global::LordaLin.Imms.Data.Entities.DeviceHistoryChoice),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 7,
                navigationCount: 3,
                foreignKeyCount: 3,
                unnamedIndexCount: 5,
                keyCount: 1);

            // Id is declared on the DataEntity base class and backed by the field "id". Because of
            // ValueGenerated.OnAdd together with sentinel 0L, an entity whose Id is still 0 is
            // treated as new, and the store generates the value on insert.
            // PropertySaveBehavior.Throw makes any change to Id after saving throw instead of
            // being written.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // AttributeId is declared on EavValue<AttributeChoice> and set through its
            // auto-property backing field. It is nullable because CreateForeignKey1 makes the
            // Attribute relationship optional.
            var AttributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::LordaLin.Imms.Data.Entities.AttributeChoice>).GetProperty("AttributeId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::LordaLin.Imms.Data.Entities.AttributeChoice>).GetField("<AttributeId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // HistoryId is the only foreign-key column declared on DeviceHistoryChoice itself. It
            // is nullable, matching the optional History relationship built in CreateForeignKey2.
            var HistoryId = runtimeEntityType.AddProperty(
                "HistoryId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceHistoryChoice).GetProperty("HistoryId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceHistoryChoice).GetField("<HistoryId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SyncId comes from DataEntity through the field "syncId". It is nullable and covered
            // by the unique index index0.
            var SyncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SyncStatus is a non-nullable DataSyncStatus enum from DataEntity, read and written
            // through the field "syncStatus".
            var SyncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // The sentinel is taken from stored value 0, so whichever enum value corresponds to 0
            // counts as "not set" when EF decides whether the property was assigned.
            SyncStatus.SetSentinelFromProviderValue(0);

            // Uuid lives on EavValue<AttributeChoice> in the field _uuid. Its limit of 36
            // characters fits the hyphenated text form of a UUID, which is 32 hex digits plus 4
            // hyphens.
            var Uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::LordaLin.Imms.Data.Entities.AttributeChoice>).GetProperty("Uuid", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::LordaLin.Imms.Data.Entities.AttributeChoice>).GetField("_uuid", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);

            // ValueId is declared on the intermediate class EavChoiceValue rather than on the
            // generic base. It is nullable to match the optional Value relationship.
            var ValueId = runtimeEntityType.AddProperty(
                "ValueId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavChoiceValue).GetProperty("ValueId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavChoiceValue).GetField("<ValueId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // The primary key is Id alone. The CreateForeignKey methods look up the matching Id
            // key on each principal type in the same way.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // This non-unique index on HistoryId supports loading all choices of one history and
            // the cascade delete from DeviceHistory.
            var index = runtimeEntityType.AddIndex(
                new[] { HistoryId });

            // The unique index on SyncId stops two rows from sharing a non-null sync identifier.
            var index0 = runtimeEntityType.AddIndex(
                new[] { SyncId },
                unique: true);

            // The unique index on Uuid stops two rows from sharing a non-null Uuid.
            var index1 = runtimeEntityType.AddIndex(
                new[] { Uuid },
                unique: true);

            // This index on ValueId alone serves lookups by chosen value and the restrict check
            // when an AttributeChoice is deleted.
            var index2 = runtimeEntityType.AddIndex(
                new[] { ValueId });

            // This composite index leads with AttributeId, so it serves queries filtered by
            // attribute, or by attribute and value together. It is not unique, so the same
            // attribute and value pair may repeat.
            var index3 = runtimeEntityType.AddIndex(
                new[] { AttributeId, ValueId });

            return runtimeEntityType;
        }

        /// <summary>
        /// Links AttributeId to the principal's Id key. FindKey returns the key only if the
        /// principal already has one on Id, so the principal's Create must run first. Cascade means
        /// deleting the principal attribute deletes these rows. required false lets AttributeId
        /// stay null.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // Attribute is the only navigation for this relationship, so EavAttribute has no
            // collection pointing back here. Because eagerLoaded is false, the navigation stays
            // empty unless a query includes it or it is loaded explicitly.
            declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.EavAttribute),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::LordaLin.Imms.Data.Entities.AttributeChoice>).GetProperty("Attribute", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::LordaLin.Imms.Data.Entities.AttributeChoice>).GetField("_attribute", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links HistoryId to the Id of DeviceHistory with cascade delete, so removing a history
        /// row removes its choice rows too. Unlike the Attribute relationship, this one gets
        /// navigations on both ends.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("HistoryId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // History is read and written through the private field "history" on
            // DeviceHistoryChoice.
            declaringEntityType.AddNavigation("History",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.DeviceHistory),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceHistoryChoice).GetProperty("History", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceHistoryChoice).GetField("history", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            // onDependent false puts ChoiceFields on the principal, DeviceHistory, as a collection
            // backed by its field choiceFields. EF keeps this collection and History consistent
            // through the single foreign key.
            principalEntityType.AddNavigation("ChoiceFields",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.DeviceHistoryChoice>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceHistory).GetProperty("ChoiceFields", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceHistory).GetField("choiceFields", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            // The foreign key is returned so the caller can finish wiring the model after the
            // navigations exist.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links ValueId to the principal's Id. DeleteBehavior.Restrict makes deleting an
        /// AttributeChoice that is still referenced fail, instead of removing these rows the way
        /// the Attribute and History cascades do.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey3(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ValueId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict,
                required: false);

            // Value is declared on EavChoiceValue and backed by the field _value. Like the other
            // navigations, it is not loaded unless requested.
            declaringEntityType.AddNavigation("Value",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.AttributeChoice),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavChoiceValue).GetProperty("Value", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavChoiceValue).GetField("_value", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            // The foreign key is returned so the caller can keep it alongside the other two
            // relationships.
            return runtimeForeignKey;
        }

        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // As for the type above, the null entries keep the mapping to a plain table in the
            // provider's default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // DeviceHistoryChoice is stored in a table whose name matches the type name.
            runtimeEntityType.AddAnnotation("Relational:TableName", "DeviceHistoryChoice");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
