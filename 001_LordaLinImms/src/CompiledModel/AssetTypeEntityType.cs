/*
 * Describes the AssetType entity to Entity Framework Core's runtime model directly in code: its
 * columns, key, indexes, relationships and table mapping. Create registers fourteen scalar
 * properties, each bound to a backing field, and then builds the primary key and seven indexes
 * from the property handles it just created. The four CreateForeignKey methods link AssetType to
 * its principals by finding properties and keys by name, so Create must already have run for both
 * the dependent and the principal entity type. CreateAnnotations then maps the entity to the table
 * "AssetType".
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// The attribute marks the class as internal Entity Framework Core API. Callers outside the
    /// model-building code should not depend on its shape.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class AssetTypeEntityType
    {
        /// <summary>
        /// Adds AssetType to the model, optionally under a base entity type, and returns the entity
        /// type so that foreign keys and annotations can be attached afterwards. Every property,
        /// key and index lives on the returned RuntimeEntityType, and the local property handles
        /// exist only so the key and index calls at the end can reference them.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The counts match the calls below: 14 AddProperty calls, 7 AddIndex calls, 1 key, 4
            // foreign keys and 4 dependent-side navigations added in the CreateForeignKey methods.
            // If you add or remove a member, update the matching count. With changing-and-changed
            // notifications plus original values, the entity is expected to raise property-change
            // events instead of being snapshot-compared.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetType",
                typeof(global::LordaLin.Imms.Data.Entities.AssetType),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 14,
                navigationCount: 4,
                foreignKeyCount: 4,
                unnamedIndexCount: 7,
                keyCount: 1);

            // Id is read from DataEntity, not AssetType, because DeclaredOnly makes reflection
            // look only at the declaring class; naming any other class here would return null.
            // OnAdd with sentinel 0L means an entity added with Id 0 gets a value from the store,
            // while an entity added with Id 5 keeps 5. Throw after save makes changing the key of
            // a saved entity an error.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                sentinel: 0L);

            // The optional link to a budget category is nullable and never generated, so the
            // application supplies it. The backing field is the compiler-named auto-property
            // field, and reflection finds it only under that exact name.
            var budgetCategoryId = runtimeEntityType.AddProperty(
                "BudgetCategoryId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetType).GetProperty("BudgetCategoryId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetType).GetField("<BudgetCategoryId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never);

            // Holds the optional category link, which the cascading relationship in
            // CreateForeignKey2 depends on. As with BudgetCategoryId, access goes through the
            // auto-property backing field.
            var categoryId = runtimeEntityType.AddProperty(
                "CategoryId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetType).GetProperty("CategoryId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetType).GetField("<CategoryId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never);

            // The Created timestamp passes through DateTimeValueConverter when it is written and
            // read; the conversion rules belong to that class. The sentinel is null, so a null
            // value counts as "not set". Each timestamp property gets its own converter instance.
            var created = runtimeEntityType.AddProperty(
                "Created",
                typeof(global::System.DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetProperty("Created", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetField("_created", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                sentinel: null,
                maxLength: null,
                unicode: null,
                precision: null,
                scale: null,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // Holds the optional link to the User who created the row, declared on EntityType. It
            // is paired with CreatedBy in CreateForeignKey3 and with the non-unique index built
            // near the end of Create.
            var createdById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetProperty("CreatedById", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetField("<CreatedById>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never);

            // Description is capped at 8000 characters in the model, so longer strings can fail
            // validation or be truncated by the provider on save.
            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetProperty("Description", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetField("_description", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                maxLength: 8000);

            // Disabled is a non-nullable bool with sentinel false. Because of that sentinel, EF
            // Core cannot tell an explicit false apart from a value that was never set.
            var disabled = runtimeEntityType.AddProperty(
                "Disabled",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetProperty("Disabled", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetField("_disabled", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: false);

            // LastModified follows the same converter and null-sentinel setup as Created, with its
            // own converter instance.
            var lastModified = runtimeEntityType.AddProperty(
                "LastModified",
                typeof(global::System.DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetProperty("LastModified", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetField("_lastModified", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                sentinel: null,
                maxLength: null,
                unicode: null,
                precision: null,
                scale: null,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // Name is nullable here, but it carries a unique index below. Two asset types that
            // share a non-null name clash wherever the database enforces that index.
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetProperty("Name", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetField("_name", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never);

            // SyncId comes from DataEntity's field "syncId". It has a unique index below, so two
            // rows cannot carry the same non-null SyncId where that index is enforced.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never);

            // The result is not stored because no key or index uses SyncStatus. The sentinel is
            // given as the provider value 0 rather than as a DataSyncStatus member, so it is
            // compared after conversion to the stored form.
            runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never).SetSentinelFromProviderValue(0);

            // Updated uses the same DateTimeValueConverter setup as Created and LastModified, with
            // null as its "not set" sentinel.
            var updated = runtimeEntityType.AddProperty(
                "Updated",
                typeof(global::System.DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetProperty("Updated", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetField("_updated", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                sentinel: null,
                maxLength: null,
                unicode: null,
                precision: null,
                scale: null,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // Holds the optional link to the User who last changed the row. CreateForeignKey4
            // pairs it with the UpdatedBy navigation.
            var updatedById = runtimeEntityType.AddProperty(
                "UpdatedById",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetProperty("UpdatedById", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetField("<UpdatedById>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never);

            // A 36-character limit fits the usual hyphenated UUID text: 32 hex digits plus 4
            // hyphens. Uuid also has a unique index, so it can serve as an alternate identity
            // alongside Id and SyncId.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetProperty("Uuid", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetField("_uuid", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                maxLength: 36);

            // The key is built from the id handle returned earlier, so it must come after the Id
            // property is added.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Making this key primary is what lets the CreateForeignKey methods of dependents find
            // it. Those methods call FindKey on Id and expect a non-null result.
            runtimeEntityType.SetPrimaryKey(key);

            // Each foreign-key column gets a non-unique index, which speeds up lookups from
            // principal to dependents. The index on CategoryId also speeds up cascade deletes.
            var index = runtimeEntityType.AddIndex(
                new[] { budgetCategoryId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { categoryId });

            var index1 = runtimeEntityType.AddIndex(
                new[] { createdById });

            // Unique on Name: inserting a second AssetType named, say, "Laptop" fails at
            // SaveChanges wherever the database holds this index.
            var index2 = runtimeEntityType.AddIndex(
                new[] { name },
                unique: true);

            // Unique on SyncId. Together with the Uuid index, this gives three independent
            // uniqueness rules on the entity.
            var index3 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index4 = runtimeEntityType.AddIndex(
                new[] { updatedById });

            // Unique on Uuid. This is the last of the seven indexes counted in AddEntityType.
            var index5 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // The caller keeps this instance and passes it back to the CreateForeignKey methods
            // and to CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links AssetType.BudgetCategoryId to the principal's Id. The navigation types show that
        /// the principal must be the BudgetCategory entity type. Both entity types must already
        /// exist, because the properties and the key are looked up by name.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Both lookups use the null-forgiving operator. If Create has not run on either side,
            // the lookup returns null and the failure only shows up inside AddForeignKey. With
            // SetNull and required false, deleting a budget category clears BudgetCategoryId on
            // the dependents instead of deleting them.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("BudgetCategoryId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull,
                required: false);

            // This is the dependent-side reference from an asset type to its budget category,
            // stored in the field "budgetCategory".
            var budgetCategory = declaringEntityType.AddNavigation("BudgetCategory",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.BudgetCategory),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetType).GetProperty("BudgetCategory", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetType).GetField("budgetCategory", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly));

            // This is the inverse collection on BudgetCategory, held in its field "_assetTypes".
            // Fix-up keeps it in step with BudgetCategory references on tracked asset types.
            var assetTypes = principalEntityType.AddNavigation("AssetTypes",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.AssetType>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BudgetCategory).GetProperty("AssetTypes", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BudgetCategory).GetField("_assetTypes", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links AssetType.CategoryId to an AssetCategory. It is the only relationship here with
        /// Cascade delete, and it registers no inverse collection on the principal.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Cascade with required false: CategoryId may be null, but deleting a category also
            // deletes the asset types that point to it. For example, removing a category with
            // three tracked asset types marks all three as deleted.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CategoryId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // This reference is the only navigation for this relationship, stored in AssetType's
            // field "category".
            var category = declaringEntityType.AddNavigation("Category",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.AssetCategory),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetType).GetProperty("Category", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetType).GetField("category", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links CreatedById to a User. Here the dependent-side navigation is declared on
        /// EntityType, not AssetType.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey3(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // SetNull and optional: deleting a User clears CreatedById on tracked asset types, so
            // the asset types survive without a creator.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull,
                required: false);

            // CreatedBy is found on EntityType with DeclaredOnly, so it must stay declared on that
            // class. No inverse navigation is added on User for this relationship.
            var createdBy = declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetProperty("CreatedBy", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetField("_createdBy", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links UpdatedById to a User. It is built the same way as CreateForeignKey3 but uses the
        /// UpdatedBy navigation.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey4(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // With two separate foreign keys to the same User type, each must name its own column.
            // Otherwise EF Core could not tell CreatedBy and UpdatedBy apart.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull,
                required: false);

            // UpdatedBy is stored in EntityType's field "_updatedBy" and, like CreatedBy, has no
            // inverse on User.
            var updatedBy = declaringEntityType.AddNavigation("UpdatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetProperty("UpdatedBy", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetField("_updatedBy", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Attaches relational mapping to an entity type that already exists. Without the
        /// table-name annotation, the relational provider would not know where AssetType rows are
        /// stored.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // The null function, schema, SQL query and view entries mean none of those mappings
            // apply. A null schema leaves the choice to the provider's default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows map to the table "AssetType". Renaming the table requires changing this string
            // and the database together.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssetType");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
