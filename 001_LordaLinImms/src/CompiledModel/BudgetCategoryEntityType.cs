/*
 * Builds the Entity Framework Core runtime metadata for the BudgetCategory entity, so the model is
 * assembled from explicit calls instead of being discovered by convention. Create registers the
 * entity type with its thirteen scalar properties, its primary key on Id and five indexes.
 * CreateForeignKey1 and CreateForeignKey2 then look those properties up by name and link them to a
 * principal entity's Id key. For that reason they must run after Create, and after the principal
 * type has its own key. CreateAnnotations maps the type to the BudgetCategory table and ends with
 * an optional Customize hook.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public partial class BudgetCategoryEntityType
    {
        /// <summary>
        /// Returns the entity type after every property, the primary key and all indexes are
        /// attached. The counts passed to AddEntityType size the metadata collections in advance.
        /// Each property is bound to both its public property and its backing field, so Entity
        /// Framework can read and write the field directly.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.BudgetCategory",
                typeof(LordaLin.Imms.Data.Entities.BudgetCategory),
                baseEntityType,
                changeTrackingStrategy: Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 13,
                navigationCount: 3,
                foreignKeyCount: 2,
                unnamedIndexCount: 5,
                keyCount: 1);

            // Id and the sync members are looked up on DataEntity instead of BudgetCategory. With
            // BindingFlags.DeclaredOnly, reflection only finds members on the type that declares
            // them, so looking them up on the entity class would return null. OnAdd with sentinel
            // 0L means a new entity whose Id is still 0 gets a database-generated value on insert.
            // Throw means changing Id after it has been saved raises an exception.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);
            // Created, LastModified and Updated all pass through DateTimeValueConverter between
            // the CLR value and the stored value. Any change to that converter therefore affects
            // how all three columns are written and read.
            var created = runtimeEntityType.AddProperty(
                "Created",
                typeof(global::System.DateTime?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.BudgetCategory).GetProperty("Created", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.BudgetCategory).GetField("_created", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new LordaLin.Imms.Data.DateTimeValueConverter());
            // The field name is the compiler-named backing field of an auto-property. Renaming the
            // property or turning it into a hand-written property would make GetField return null.
            var createdById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.BudgetCategory).GetProperty("CreatedById", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.BudgetCategory).GetField("<CreatedById>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            // Description is capped at 8000 characters. That cap affects the column type the
            // provider chooses and any validation based on the length.
            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.BudgetCategory).GetProperty("Description", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.BudgetCategory).GetField("_description", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 8000);
            // Because Disabled is a non-nullable bool, false is the sentinel value that marks it
            // as not explicitly set.
            var disabled = runtimeEntityType.AddProperty(
                "Disabled",
                typeof(bool),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.BudgetCategory).GetProperty("Disabled", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.BudgetCategory).GetField("_disabled", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: false);
            var lastModified = runtimeEntityType.AddProperty(
                "LastModified",
                typeof(global::System.DateTime?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.BudgetCategory).GetProperty("LastModified", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.BudgetCategory).GetField("_lastModified", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new LordaLin.Imms.Data.DateTimeValueConverter());
            // Name is nullable here, but the unique index added below still forbids two categories
            // from sharing the same non-null name.
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.BudgetCategory).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.BudgetCategory).GetField("_name", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            // SyncId is nullable and gets its own unique index below, so each non-null sync
            // identifier can belong to only one category.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            // No variable is kept for SyncStatus because no key or index refers to it. The
            // sentinel is given as the provider value 0 and converted back to the enum, so the
            // enum member that maps to 0 counts as unset.
            runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)).SetSentinelFromProviderValue(0);
            var updateNotes = runtimeEntityType.AddProperty(
                "UpdateNotes",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.BudgetCategory).GetProperty("UpdateNotes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.BudgetCategory).GetField("_updateNotes", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            var updated = runtimeEntityType.AddProperty(
                "Updated",
                typeof(global::System.DateTime?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.BudgetCategory).GetProperty("Updated", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.BudgetCategory).GetField("_updated", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new LordaLin.Imms.Data.DateTimeValueConverter());
            var updatedById = runtimeEntityType.AddProperty(
                "UpdatedById",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.BudgetCategory).GetProperty("UpdatedById", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.BudgetCategory).GetField("<UpdatedById>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            // Uuid is limited to 36 characters and is unique among non-null values through the
            // index below.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.BudgetCategory).GetProperty("Uuid", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.BudgetCategory).GetField("_uuid", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 36);

            // The key is made from Id alone and then promoted to primary key. CreateForeignKey1
            // and CreateForeignKey2 find a principal's key the same way, by FindKey on the Id
            // property.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            // The non-unique indexes on CreatedById and UpdatedById back the two foreign keys
            // added later, so lookups of categories by creator or updater can use an index.
            runtimeEntityType.AddIndex(
                new[] { createdById });

            // Three unique indexes enforce uniqueness for Name, SyncId and Uuid separately.
            // Inserting a second category with an existing value in any one of them fails at the
            // database.
            runtimeEntityType.AddIndex(
                new[] { name },
                unique: true);

            runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            runtimeEntityType.AddIndex(
                new[] { updatedById });

            runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links CreatedById to the principal's Id key and adds the CreatedBy navigation. The
        /// principal is passed in, and the navigation is typed as User. FindProperty and FindKey
        /// return null if Create has not run or if the principal has no key on Id, so the call
        /// order matters.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // required is false, which matches the nullable long? property: a category may have no
            // creator. Restrict means the database refuses to delete a principal row while
            // categories still reference it, instead of cascading the delete or clearing the
            // reference.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict,
                required: false);

            // onDependent true places the navigation on BudgetCategory, the side that holds the
            // foreign key. eagerLoaded false means CreatedBy is filled only when a query asks for
            // it. Public and NonPublic are both searched for the backing field.
            declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.BudgetCategory).GetProperty("CreatedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.BudgetCategory).GetField("_createdBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// This method mirrors CreateForeignKey1 for UpdatedById and the UpdatedBy navigation, with
        /// the same optional, restrict-on-delete relationship to the principal's Id.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdatedById") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict,
                required: false);

            declaringEntityType.AddNavigation("UpdatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.BudgetCategory).GetProperty("UpdatedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.BudgetCategory).GetField("_updatedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// The null annotations state that the type is not mapped to a function, a SQL query or a
        /// view, and has no explicit schema. Only the table name is set.
        /// </summary>
        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "BudgetCategory");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

            // Customize runs last, so any adjustments it makes see the annotations already added.
            Customize(runtimeEntityType);
        }

        /// <summary>
        /// As a partial method with no return value, Customize may have no body in any part of the
        /// class. In that case the call in CreateAnnotations does nothing.
        /// </summary>
        static partial void Customize(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType);
    }
}
