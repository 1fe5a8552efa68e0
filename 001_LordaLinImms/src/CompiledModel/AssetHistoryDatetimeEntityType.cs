/*
 * Builds Entity Framework Core runtime metadata for the AssetHistoryDatetime entity, a row that
 * holds one date-time value tied to an attribute and to an asset history record. Create registers
 * the entity type with its seven properties, its primary key and four indexes. CreateForeignKey1
 * and CreateForeignKey2 then add the links to EavAttribute and to AssetHistory, and
 * CreateAnnotations maps the type to its table. The foreign key methods look up "AttributeId",
 * "HistoryId" and the principal's "Id" by name. So Create must already have run on this type, and
 * the principal types must already have their Id keys, before those methods are called.
 */
namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class AssetHistoryDatetimeEntityType
    {
        /// <summary>
        /// Creates the entity type and fills in its scalar shape; relationships are left to the
        /// foreign key methods. The counts passed to AddEntityType match what this class adds:
        /// seven properties, one key, four indexes, and two navigations and two foreign keys from
        /// the methods below. The change tracking strategy means EF relies on the entity raising
        /// changing and changed notifications, with original values kept, rather than on comparing
        /// snapshots.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetHistoryDatetime",
                typeof(global::LordaLin.Imms.Data.Entities.AssetHistoryDatetime),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 7,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id is declared on the DataEntity base and read through its private field "id", as
            // are SyncId and SyncStatus. OnAdd with sentinel 0L means an entity inserted with Id 0
            // gets a store-generated key. Throw means SaveChanges fails if Id is modified after
            // the row has been saved.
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
            // Declared on the generic EavValue<DateTime> base and stored in its auto-property
            // backing field. Being nullable makes the attribute link optional, which matches
            // required: false in CreateForeignKey1.
            var attributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::System.DateTime>).GetProperty("AttributeId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::System.DateTime>).GetField("<AttributeId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // Unlike the other columns, HistoryId is declared on AssetHistoryDatetime itself; it
            // is the dependent side of the AssetHistory link in CreateForeignKey2.
            var historyId = runtimeEntityType.AddProperty(
                "HistoryId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetHistoryDatetime).GetProperty("HistoryId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetHistoryDatetime).GetField("<HistoryId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // A non-nullable enum column, so every row carries a DataSyncStatus value.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: false);
            // The enum value whose stored form is 0 is treated as this property's unset value.
            syncStatus.SetSentinelFromProviderValue(0);
            // Uuid allows at most 36 characters, the length of a hyphenated GUID in text form. It
            // has a unique index below, so two rows with the same Uuid cannot both be stored.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::System.DateTime>).GetProperty("Uuid", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::System.DateTime>).GetField("_uuid", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                maxLength: 36,
                nullable: true);
            // Value is declared on EavDatetime, and every read and write passes through
            // DateTimeValueConverter between the DateTime and its stored form.
            var value = runtimeEntityType.AddProperty(
                "Value",
                typeof(global::System.DateTime),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavDatetime).GetProperty("Value", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavDatetime).GetField("_value", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: false,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());
            // The sentinel is given as a provider value, so it is passed back through the
            // converter to get the DateTime that counts as unset.
            value.SetSentinelFromProviderValue(new global::System.DateTime(1, 1, 1, 4, 57, 0, 0, global::System.DateTimeKind.Utc));

            // A single-column primary key on Id; the foreign key methods find this key by the "Id"
            // property on the principal types.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // A non-unique index, since many date-time rows can belong to one history record.
            var index = runtimeEntityType.AddIndex(
                new[] { historyId });

            // SyncId is unique across rows, even though it is nullable.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index1 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // A composite index with AttributeId first and Value second, so lookups that filter on
            // an attribute and then on its date-time value can use it. Swapping the column order
            // changes which queries it serves.
            var index2 = runtimeEntityType.AddIndex(
                new[] { attributeId, value });

            return runtimeEntityType;
        }

        /// <summary>
        /// Links AttributeId to the Id key of the principal type passed in, EavAttribute. Cascade
        /// means deleting an attribute deletes its date-time rows, and required: false lets a row
        /// have no attribute.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // Only the dependent-side Attribute navigation is added here, accessed through the
            // "_attribute" field on EavValue<DateTime>. This method registers no inverse
            // collection on the principal.
            declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.EavAttribute),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::System.DateTime>).GetProperty("Attribute", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::System.DateTime>).GetField("_attribute", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links HistoryId to the Id key of AssetHistory. Cascade means deleting a history record
        /// also deletes its date-time rows, and required: false allows rows with a null HistoryId.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("HistoryId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // The History reference on each date-time row, read and written through its private
            // "history" field.
            declaringEntityType.AddNavigation("History",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.AssetHistory),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetHistoryDatetime).GetProperty("History", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetHistoryDatetime).GetField("history", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            // The inverse collection on AssetHistory, so loading or fixing up either side of this
            // link keeps History and TimeFields consistent. It uses the "timeFields" field rather
            // than the property.
            principalEntityType.AddNavigation("TimeFields",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.AssetHistoryDatetime>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetHistory).GetProperty("TimeFields", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetHistory).GetField("timeFields", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping after the entity type exists. The null function, schema, SQL
        /// query and view entries leave the type mapped only to a table, in the default schema.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows are stored in a table named AssetHistoryDatetime, the same as the class name.
            // Renaming the class does not rename the table unless this value changes too.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssetHistoryDatetime");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
