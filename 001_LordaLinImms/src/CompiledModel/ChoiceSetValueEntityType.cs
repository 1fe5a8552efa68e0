/*
 * Builds the Entity Framework Core runtime metadata for ChoiceSetValue: its seven mapped
 * properties, its primary key and four indexes, its foreign key to ChoiceSet, and its table
 * mapping. Create must run first. It returns the entity type, which CreateForeignKey1 then takes
 * as the dependent side together with the already built ChoiceSet type, and CreateAnnotations
 * completes it with relational names. Every property is read and written through a backing field
 * found by reflection. Some of those fields are declared on DataEntity and Choice rather than on
 * ChoiceSetValue itself.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class ChoiceSetValueEntityType
    {
        /// <summary>
        /// Registers the entity type on the given model and fills in its properties, key and
        /// indexes. Pass baseEntityType only when ChoiceSetValue is mapped as a derived type, and
        /// keep the returned object for the later foreign-key and annotation calls.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The counts declare how many properties, navigations, foreign keys, unnamed indexes
            // and keys the type will hold. The 7 matches the AddProperty calls below and the 4
            // matches the AddIndex calls, so adding or removing one means updating the matching
            // count.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.ChoiceSetValue",
                typeof(global::LordaLin.Imms.Data.Entities.ChoiceSetValue),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 7,
                navigationCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 4,
                keyCount: 1);

            // The key is declared on DataEntity and accessed through its private id field. It is
            // assigned on insert, a value of 0 marks it as not yet set, and changing it after
            // saving throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // This is a nullable foreign key to ChoiceSet, stored in the auto-property's backing
            // field; a null value means the row is linked to no ChoiceSet.
            var choiceSetId = runtimeEntityType.AddProperty(
                "ChoiceSetId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ChoiceSetValue).GetProperty("ChoiceSetId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ChoiceSetValue).GetField("<ChoiceSetId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // Magnitude, Uuid and Value are declared on Choice, so their lookups reflect over
            // Choice and rely on ChoiceSetValue instances carrying those inherited members.
            var magnitude = runtimeEntityType.AddProperty(
                "Magnitude",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Choice).GetProperty("Magnitude", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Choice).GetField("_magnitude", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // SyncId comes from DataEntity's syncId field and may be null; the unique index
            // further down applies to it.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // SyncStatus holds the DataSyncStatus enum kept in DataEntity's syncStatus field.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // The sentinel is given as the stored value 0 and converted back to the enum, so
            // whichever DataSyncStatus member is stored as 0 is the one EF Core treats as unset.
            syncStatus.SetSentinelFromProviderValue(0);

            // The 36-character cap fits the hyphenated text form of a GUID, which is 32 hex digits
            // plus 4 hyphens; the value may also be null.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Choice).GetProperty("Uuid", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Choice).GetField("_uuid", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36,
                sentinel: null);

            // Value may be null and, unlike Uuid, has no length limit set here.
            var value = runtimeEntityType.AddProperty(
                "Value",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Choice).GetProperty("Value", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Choice).GetField("_value", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // Id alone forms the primary key, and SetPrimaryKey needs the key object that AddKey
            // returned.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            // Any given non-null SyncId may appear on only one row. The index has no name, so it
            // counts toward unnamedIndexCount.
            runtimeEntityType.AddIndex(
                new[] { syncId },
                name: null,
                unique: true);

            // Uuid is unique as well, so two rows cannot share the same non-null identifier text.
            var index = runtimeEntityType.AddIndex(
                new[] { uuid },
                name: null,
                unique: true);

            // This composite index is not unique and leads with ChoiceSetId, so lookups of a set's
            // values by magnitude, or by set alone, can use it.
            var index0 = runtimeEntityType.AddIndex(
                new[] { choiceSetId, magnitude });

            // The second composite index pairs the set with Value. It is not unique, so the same
            // text may repeat within one set.
            var index1 = runtimeEntityType.AddIndex(
                new[] { choiceSetId, value });

            return runtimeEntityType;
        }

        /// <summary>
        /// Links ChoiceSetValue to ChoiceSet. declaringEntityType must be the type Create returned,
        /// and principalEntityType must be the ChoiceSet type with its Id key already added. The
        /// lookups below use the null-forgiving operator, so a missing property or key is passed
        /// straight on.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // unique: false allows many values per set, and deleting a ChoiceSet cascades to
            // delete its values.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ChoiceSetId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                unique: false);

            // The dependent side gets the single ChoiceSet reference navigation counted in Create,
            // backed by the _choiceSet field.
            declaringEntityType.AddNavigation("ChoiceSet", runtimeForeignKey, onDependent: true, typeof(global::LordaLin.Imms.Data.Entities.ChoiceSet), propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ChoiceSetValue).GetProperty("ChoiceSet", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ChoiceSetValue).GetField("_choiceSet", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // The principal side gets Values, a collection backed by ChoiceSet's _values field, so
            // both ends of the one foreign key can be navigated.
            principalEntityType.AddNavigation("Values", runtimeForeignKey, onDependent: false, typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.ChoiceSetValue>), propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ChoiceSet).GetProperty("Values", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ChoiceSet).GetField("_values", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Only the table name carries a value, while function, schema, SQL query, view and view
        /// schema are set to null, so the type maps to a plain table named ChoiceSetValue.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "ChoiceSetValue");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
