/*
 * Describes to Entity Framework Core how SRCategoryFieldBehavior objects map onto the
 * SRCategoryFieldBehavior table, by building runtime metadata directly. Create registers the
 * entity type with its six scalar properties, a primary key on Id and two unique indexes.
 * CreateForeignKey1 then ties CategoryId to the Id key of SRCategory and adds navigations on both
 * ends. CreateAnnotations sets the relational mapping. CreateForeignKey1 finds CategoryId and the
 * principal's Id key by name, so it relies on Create having already run for this type and on
 * SRCategory already having its key.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class SRCategoryFieldBehaviorEntityType
    {
        /// <summary>
        /// The counts passed to AddEntityType declare up front how many members this type will get,
        /// including the one foreign key and one navigation that CreateForeignKey1 adds later, so
        /// they should change together with the members added below.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // With this change-tracking strategy, EF Core expects the entity to raise property
            // changing and changed notifications rather than relying on snapshot comparison, while
            // still keeping original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRCategoryFieldBehavior",
                typeof(SRCategoryFieldBehavior),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyBag: false,
                discriminatorProperty: null,
                discriminatorValue: null,
                derivedTypesCount: 0,
                propertyCount: 6,
                complexPropertyCount: 0,
                navigationCount: 1,
                skipNavigationCount: 0,
                servicePropertyCount: 0,
                foreignKeyCount: 1,
                unnamedIndexCount: 2,
                namedIndexCount: 0,
                keyCount: 1,
                triggerCount: 0);

            // Id lives on the DataEntity base and is read and written through its private id
            // field. With sentinel 0, an Id of 0 counts as unset, so the database generates a
            // value on insert. Changing Id after the entity has been saved throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Behavior is a nullable FieldBehavior held in _behavior, and it is converted to a
            // string value in the database column.
            var behavior = runtimeEntityType.AddProperty(
                "Behavior",
                typeof(FieldBehavior?),
                propertyInfo: typeof(SRCategoryFieldBehavior).GetProperty("Behavior", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRCategoryFieldBehavior).GetField("_behavior", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                providerPropertyType: typeof(string));

            // A CategoryId of 0 is treated as unset. Unlike Id, it may be changed and saved after
            // the row exists, which moves the row to another category.
            var categoryId = runtimeEntityType.AddProperty(
                "CategoryId",
                typeof(long),
                propertyInfo: typeof(SRCategoryFieldBehavior).GetProperty("CategoryId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRCategoryFieldBehavior).GetField("<CategoryId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: 0L);

            // Field is stored as a string like Behavior, and it forms half of the unique index
            // with CategoryId.
            var field = runtimeEntityType.AddProperty(
                "Field",
                typeof(SRField?),
                propertyInfo: typeof(SRCategoryFieldBehavior).GetProperty("Field", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRCategoryFieldBehavior).GetField("_field", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                providerPropertyType: typeof(string));

            // SyncId comes from DataEntity and is optional; the unique index below keeps non-null
            // values distinct.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is whatever DataSyncStatus value converts to provider value 0, so that
            // status counts as "not set" when EF decides whether to send a value.
            syncStatus.SetSentinelFromProviderValue(0);

            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            var index = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // At most one row may exist per category and field pair. For example, a second row
            // with CategoryId 5 and the same Field as an existing CategoryId 5 row violates this
            // index.
            var index0 = runtimeEntityType.AddIndex(
                new[] { categoryId, field },
                unique: true);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The relationship is required and cascades, so deleting an SRCategory also deletes
            // its behavior rows.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CategoryId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            // Category is the dependent-side reference, read and written through the _category
            // field.
            var category = declaringEntityType.AddNavigation("Category",
                runtimeForeignKey,
                onDependent: true,
                typeof(SRCategory),
                propertyInfo: typeof(SRCategoryFieldBehavior).GetProperty("Category", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRCategoryFieldBehavior).GetField("_category", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // DefaultBehaviors is the inverse collection on SRCategory, backed by its
            // defaultBehaviorsValue field, so loading or fixing up either end keeps the other in
            // step.
            var defaultBehaviors = principalEntityType.AddNavigation("DefaultBehaviors",
                runtimeForeignKey,
                onDependent: false,
                typeof(System.Collections.Generic.ICollection<SRCategoryFieldBehavior>),
                propertyInfo: typeof(SRCategory).GetProperty("DefaultBehaviors", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRCategory).GetField("defaultBehaviorsValue", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null values here mean the type is not mapped to a function, schema, SQL query or
            // view; only the table name below is set.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "SRCategoryFieldBehavior");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
