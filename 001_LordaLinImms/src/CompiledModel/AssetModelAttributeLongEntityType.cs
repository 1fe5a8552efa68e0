/*
 * Builds the EF Core runtime metadata for the AssetModelAttributeLong entity, which stores one
 * long-valued attribute row for an asset model. Create registers the entity type with its seven
 * scalar properties, its Id primary key and four indexes. CreateForeignKey1 and CreateForeignKey2
 * then attach the optional relationships to AssetModel and EavAttribute, along with their
 * navigations. CreateAnnotations maps the entity to its table. The foreign-key methods find the Id
 * and foreign-key properties by name, so Create must already have run for this type and for both
 * principal types.
 */
namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// This attribute marks the type as EF Core internal API, so EF Core's analyzer warns when
    /// application code references it directly.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class AssetModelAttributeLongEntityType
    {
        /// <summary>
        /// Passing null for baseEntityType registers the entity with no inheritance parent in the
        /// model.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // The counts must equal what is added below: seven properties, one key and four
            // indexes here, and two foreign keys and two navigations in the foreign-key methods.
            // The change-tracking strategy requires the entity class to raise both
            // property-changing and property-changed notifications, and it still keeps original
            // values for detecting changes.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetModelAttributeLong",
                typeof(global::LordaLin.Imms.Data.Entities.AssetModelAttributeLong),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 7,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id is declared on DataEntity, and DeclaredOnly lookups only search the declaring
            // type, so the reflection targets DataEntity. Field access makes EF read and write the
            // id field directly. An Id equal to the 0L sentinel counts as unset, so the database
            // generates the value on insert. Changing Id after the row is saved throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // AssetModelId is nullable, which lets the AssetModel relationship in
            // CreateForeignKey1 be optional. EF writes the auto-property's backing field directly.
            var assetModelId = runtimeEntityType.AddProperty(
                "AssetModelId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModelAttributeLong).GetProperty("AssetModelId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModelAttributeLong).GetField("<AssetModelId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // AttributeId is declared on the closed generic base EavValue<long>, so the lookup has
            // to use that exact constructed type.
            var attributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<long>).GetProperty("AttributeId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<long>).GetField("<AttributeId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SyncId is nullable, and the unique index below keeps each non-null value to a single
            // row.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SyncStatus is declared on DataEntity and stores an enum of type DataSyncStatus.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            // The sentinel is given as the provider value 0 and converted through the property's
            // value mapping, so whichever enum value maps to 0 is treated as not set.
            syncStatus.SetSentinelFromProviderValue(0);

            // Uuid is backed by the _uuid field on EavValue<long>. The 36-character limit sets the
            // column size, and a longer value would not fit.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<long>).GetProperty("Uuid", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<long>).GetField("_uuid", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);

            // Value is declared on EavLong rather than EavValue<long>. It is non-nullable, with 0L
            // as its unset sentinel.
            var value = runtimeEntityType.AddProperty(
                "Value",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavLong).GetProperty("Value", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavLong).GetField("_value", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: 0L);

            // The primary key is the single Id column.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The index variable is only a temporary; each AddIndex call registers its index on
            // the entity type, so reassigning the variable loses nothing. This first index is
            // non-unique and speeds up lookups by AssetModelId.
            var index = runtimeEntityType.AddIndex(
                new[] { assetModelId });

            // SyncId must be unique, so two rows sharing a SyncId are rejected.
            index = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // Uuid must be unique across all rows of this table.
            index = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // In this composite index, column order matters. A query filtering on AttributeId
            // alone, or on AttributeId = 5 together with a Value range, can use it, but a query
            // filtering on Value alone cannot seek on it.
            index = runtimeEntityType.AddIndex(
                new[] { attributeId, value });

            return runtimeEntityType;
        }

        /// <summary>
        /// The principal key is found from the principal's Id property. The ! operators only
        /// silence nullable warnings, so a principal without an Id would pass null on instead of
        /// failing here.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // The relationship is optional but cascades. Deleting an AssetModel deletes its rows
            // here, while rows with a null AssetModelId belong to no model.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetModelId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // This navigation on the dependent side lets each row reach its AssetModel through the
            // auto-property's backing field.
            var assetModel = declaringEntityType.AddNavigation("AssetModel",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.AssetModel),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModelAttributeLong).GetProperty("AssetModel", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModelAttributeLong).GetField("<AssetModel>k__BackingField", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // The inverse collection LongFields is added to the principal type over the same
            // foreign key, so EF keeps AssetModel.LongFields and
            // AssetModelAttributeLong.AssetModel in step.
            var longFields = principalEntityType.AddNavigation("LongFields",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.AssetModelAttributeLong>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetProperty("LongFields", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetField("<LongFields>k__BackingField", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// This follows the same pattern as CreateForeignKey1, joining AttributeId to the
        /// EavAttribute key found by its Id property.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // This relationship is also optional and cascading, so deleting an EavAttribute
            // removes the long values that refer to it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // Only the dependent-side navigation is registered, backed by _attribute on
            // EavValue<long>. EavAttribute has no collection navigation for these rows.
            var attribute = declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.EavAttribute),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<long>).GetProperty("Attribute", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<long>).GetField("_attribute", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// The annotations with null values state that the entity maps to no function, SQL query or
        /// view, and uses no explicit schema, which leaves the table as its only mapping.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Queries and saves for this entity target the table named AssetModelAttributeLong.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssetModelAttributeLong");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
