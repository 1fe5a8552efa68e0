/*
 * Builds the Entity Framework Core runtime metadata for the AssetHistoryDouble entity, so the
 * model can be loaded ready-made instead of being built from conventions. Create registers the
 * entity type, its seven scalar properties, its primary key and its four indexes.
 * CreateForeignKey1 and CreateForeignKey2 then link it to EavAttribute and AssetHistory, and
 * CreateAnnotations maps it to its table. The foreign-key methods look up "AttributeId",
 * "HistoryId" and the principal's "Id" by name, so Create must already have run on the declaring
 * type, and each principal type must already have its key. Every property and navigation here is
 * read and written through its backing field, not through its accessors.
 */
namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class AssetHistoryDoubleEntityType
    {
        /// <summary>
        /// A null baseEntityType registers the entity with no base entity type in the model. The
        /// counts passed to AddEntityType size its internal collections. They must stay equal to
        /// the Add calls below: 7 properties, 2 navigations (added by the foreign-key methods), 2
        /// foreign keys, 4 unnamed indexes and 1 key. The change-tracking strategy means EF Core
        /// expects the entity to raise both property-changing and property-changed notifications.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetHistoryDouble",
                typeof(global::LordaLin.Imms.Data.Entities.AssetHistoryDouble),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyCount: 7,
                navigationCount: 2,
                complexPropertyCount: 0,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                namedIndexCount: 0,
                keyCount: 1);
            // Id is declared on the DataEntity base class. With DeclaredOnly, reflection must name
            // that declaring type, or GetProperty and GetField return null. The database generates
            // the value on insert. Changing it after save throws. The 0L sentinel makes an Id of 0
            // count as "not set yet", so the store supplies the real value.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);
            // AttributeId lives on the generic base EavValue<double>. Its field is the hidden
            // auto-property backing field, so turning it into a property with an explicit field
            // would break this lookup. It is nullable and is the dependent side of the
            // EavAttribute foreign key in CreateForeignKey1.
            var attributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<double>).GetProperty("AttributeId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<double>).GetField("<AttributeId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // HistoryId is declared on AssetHistoryDouble itself rather than on a base class. It
            // holds the foreign key to AssetHistory that CreateForeignKey2 wires up.
            var historyId = runtimeEntityType.AddProperty(
                "HistoryId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetHistoryDouble).GetProperty("HistoryId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetHistoryDouble).GetField("<HistoryId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // SyncId is nullable and also carries the unique index index0 below.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // The sentinel is given as a provider value of 0 and converted back to the enum.
            // Whichever DataSyncStatus value is stored as 0 is therefore treated as the unset
            // default.
            syncStatus.SetSentinelFromProviderValue(0);
            // A maximum length of 36 fits the hyphenated text form of a UUID: 32 hex digits plus 4
            // hyphens. Uuid also gets a unique index below.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<double>).GetProperty("Uuid", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<double>).GetField("_uuid", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);
            // Value is declared on EavDouble, one level below EavValue<double>. The 0d sentinel is
            // the default value EF Core compares against when deciding whether Value was set.
            var value = runtimeEntityType.AddProperty(
                "Value",
                typeof(double),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavDouble).GetProperty("Value", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavDouble).GetField("_value", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: 0d);
            // The primary key is Id alone. The foreign-key methods find principals the same way,
            // by a key on their own "Id" property.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            // This non-unique index on HistoryId backs lookups of all values belonging to one
            // AssetHistory.
            var index = runtimeEntityType.AddIndex(
                new[] { historyId });
            // The unique index allows at most one row per non-null SyncId.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);
            // The unique index allows at most one row per Uuid.
            var index1 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);
            // This composite index is ordered AttributeId first, then Value. It serves filters on
            // AttributeId, or on AttributeId plus Value, but not filters on Value alone.
            var index2 = runtimeEntityType.AddIndex(
                new[] { attributeId, value });
            return runtimeEntityType;
        }

        /// <summary>
        /// Makes AttributeId a foreign key to the principal's key on "Id". FindKey returns null if
        /// that key was not registered first. Deleting an EavAttribute cascades to its rows here.
        /// Only the dependent-side Attribute navigation is added, so EavAttribute gets no
        /// collection back to these rows.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            var attribute = declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.EavAttribute),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<double>).GetProperty("Attribute", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<double>).GetField("_attribute", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Makes HistoryId a foreign key to AssetHistory's key on "Id", with cascade delete.
        /// Removing an AssetHistory therefore removes its double values. Unlike CreateForeignKey1,
        /// this method adds navigations on both ends.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("HistoryId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // History is the single-reference navigation on the dependent side. It is reached
            // through the field "history" declared on AssetHistoryDouble.
            var history = declaringEntityType.AddNavigation("History",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.AssetHistory),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetHistoryDouble).GetProperty("History", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetHistoryDouble).GetField("history", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // The inverse collection is added to the principal, so this call also changes
            // AssetHistory's metadata. Its declared type ICollection<AssetHistoryDouble> must
            // match the property on AssetHistory.
            var doubleFields = principalEntityType.AddNavigation("DoubleFields",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.AssetHistoryDouble>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetHistory).GetProperty("DoubleFields", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetHistory).GetField("doubleFields", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// The null annotations state that the entity maps to no function, raw SQL query or view,
        /// and that no explicit schema is set, so the provider's default schema applies. Only the
        /// table name is given.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssetHistoryDouble");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
