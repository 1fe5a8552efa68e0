/*
 * Builds the Entity Framework Core runtime metadata for the SRCategory entity, so the model is not
 * discovered by reflection over conventions when the context starts. Create registers the entity
 * type, its fourteen scalar properties, a column-name override for Type and an index on
 * PermissionId. CreateForeignKey1 then links PermissionId to a principal entity's Id key and adds
 * the Permission navigation. CreateAnnotations maps the type to the EntityCategory table. The
 * foreign key step looks up properties by name, so Create must have run on both the dependent and
 * the principal entity types first.
 */
using System;
using System.Reflection;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class SRCategoryEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // SRCategory rows live in the EntityCategory table, where the DTYPE column holds
            // "SRCategory" to tell them apart from other types mapped to that table. The counts
            // presize the metadata collections and must match what is added below. This
            // change-tracking strategy relies on the entity raising property changing and changed
            // notifications, while EF Core still keeps original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRCategory",
                typeof(SRCategory),
                baseEntityType,
                propertyCount: 14,
                navigationCount: 5,
                foreignKeyCount: 1,
                unnamedIndexCount: 1,
                discriminatorProperty: "DTYPE",
                discriminatorValue: "SRCategory",
                derivedTypesCount: 0,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyBag: false);

            // Nullable enum with a string provider type, so the column holds text rather than an
            // integer. PropertyAccessMode.Field makes EF Core read and write billingTypeValue
            // directly and skip the property accessors, which matters if those accessors raise
            // notifications.
            var billingType = runtimeEntityType.AddProperty(
                "BillingType",
                typeof(SRCategoryBillingType?),
                propertyInfo: typeof(SRCategory).GetProperty("BillingType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRCategory).GetField("billingTypeValue", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // For a non-nullable bool, a sentinel of false is the value EF Core treats as "not
            // set" when deciding whether to use a database default.
            var createdManually = runtimeEntityType.AddProperty(
                "CreatedManually",
                typeof(bool),
                propertyInfo: typeof(SRCategory).GetProperty("CreatedManually", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRCategory).GetField("createdManuallyValue", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            var enforceBudgetFunding = runtimeEntityType.AddProperty(
                "EnforceBudgetFunding",
                typeof(bool),
                propertyInfo: typeof(SRCategory).GetProperty("EnforceBudgetFunding", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRCategory).GetField("enforceBudgetFundingValue", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            // Nullable int: a null in the database stays null here and does not become 0.
            var estimateColumnOffset = runtimeEntityType.AddProperty(
                "EstimateColumnOffset",
                typeof(int?),
                propertyInfo: typeof(SRCategory).GetProperty("EstimateColumnOffset", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRCategory).GetField("estimateColumnOffsetValue", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Reference-typed string mapped as nullable, so the column allows NULL.
            var estimateFieldName = runtimeEntityType.AddProperty(
                "EstimateFieldName",
                typeof(string),
                propertyInfo: typeof(SRCategory).GetProperty("EstimateFieldName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRCategory).GetField("estimateFieldNameValue", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Like BillingType, this enum is persisted as text through its string provider type.
            var estimateLookupType = runtimeEntityType.AddProperty(
                "EstimateLookupType",
                typeof(SREstimateLookupType?),
                propertyInfo: typeof(SRCategory).GetProperty("EstimateLookupType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRCategory).GetField("estimateLookupTypeValue", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            var estimateRowOffset = runtimeEntityType.AddProperty(
                "EstimateRowOffset",
                typeof(int?),
                propertyInfo: typeof(SRCategory).GetProperty("EstimateRowOffset", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRCategory).GetField("estimateRowOffsetValue", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var estimateType = runtimeEntityType.AddProperty(
                "EstimateType",
                typeof(SREstimateType?),
                propertyInfo: typeof(SRCategory).GetProperty("EstimateType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRCategory).GetField("estimateTypeValue", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // Nullable string column, read and written through estimateWorksheetNameValue.
            var estimateWorksheetName = runtimeEntityType.AddProperty(
                "EstimateWorksheetName",
                typeof(string),
                propertyInfo: typeof(SRCategory).GetProperty("EstimateWorksheetName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRCategory).GetField("estimateWorksheetNameValue", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var includeMetrics = runtimeEntityType.AddProperty(
                "IncludeMetrics",
                typeof(bool),
                propertyInfo: typeof(SRCategory).GetProperty("IncludeMetrics", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRCategory).GetField("includeMetricsValue", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            // Nullable int, so categories with no value keep NULL in the column rather than 0.
            var order = runtimeEntityType.AddProperty(
                "Order",
                typeof(int?),
                propertyInfo: typeof(SRCategory).GetProperty("Order", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRCategory).GetField("orderValue", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Unlike the other properties, this one is backed by the auto-property's generated
            // field. It is also the foreign key column used by CreateForeignKey1.
            var permissionId = runtimeEntityType.AddProperty(
                "PermissionId",
                typeof(long?),
                propertyInfo: typeof(SRCategory).GetProperty("PermissionId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRCategory).GetField("<PermissionId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var requireBudget = runtimeEntityType.AddProperty(
                "RequireBudget",
                typeof(bool),
                propertyInfo: typeof(SRCategory).GetProperty("RequireBudget", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRCategory).GetField("requireBudgetValue", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            // Enum persisted as text. The overrides that follow set the name of its column.
            var type = runtimeEntityType.AddProperty(
                "Type",
                typeof(MaintenanceCategoryType?),
                propertyInfo: typeof(SRCategory).GetProperty("Type", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRCategory).GetField("typeValue", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));
            // Per-table override store for the Type property, keyed by the table it applies to.
            var typeOverrides = new StoreObjectDictionary<RuntimeRelationalPropertyOverrides>();
            // In the EntityCategory table the Type property maps to a column named SRCategory_Type
            // and not Type. The true flag records that the column name is overridden.
            var typeEntityCategory = new RuntimeRelationalPropertyOverrides(
                type,
                StoreObjectIdentifier.Table("EntityCategory", null),
                true,
                "SRCategory_Type");
            typeOverrides.Add(StoreObjectIdentifier.Table("EntityCategory", null), typeEntityCategory);
            // Attaching the overrides as an annotation is how relational metadata picks up the
            // per-table column name at runtime.
            type.AddAnnotation("Relational:RelationalOverrides", typeOverrides);

            // Unnamed, non-unique index on the foreign key column, which speeds lookups of the
            // categories that belong to a given permission.
            runtimeEntityType.AddIndex(new[] { permissionId });

            return runtimeEntityType;
        }

        /// <summary>
        /// The principal entity type must already contain a key made of its Id property. Otherwise
        /// FindKey cannot find it and the foreign key has nothing to point at.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The relationship is optional: required false allows a null PermissionId. Cascade
            // delete still applies, so deleting a Permission also deletes the SRCategory rows that
            // reference it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PermissionId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false,
                requiredDependent: false);

            // The navigation sits on the dependent side, so SRCategory.Permission holds the
            // referenced principal. Like the scalar properties, it is accessed through its backing
            // field permissionValue.
            var permission = declaringEntityType.AddNavigation("Permission",
                runtimeForeignKey,
                onDependent: true,
                typeof(Permission),
                propertyInfo: typeof(SRCategory).GetProperty("Permission", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRCategory).GetField("permissionValue", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Stores relational mapping data on the entity type. Null values mean there is no explicit
        /// schema, view, function or raw SQL query, so the type maps only to a table.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows for this type are stored in the EntityCategory table, the same table named in
            // the Type column override above.
            runtimeEntityType.AddAnnotation("Relational:TableName", "EntityCategory");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
