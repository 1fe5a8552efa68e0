/*
 * Builds Entity Framework Core runtime metadata for the BillableLabor entity from reflected
 * members. Create registers the entity with its ten scalar properties, its primary key and its
 * indexes. CreateForeignKey1 and CreateForeignKey2 add the relationships to LaborCategory and
 * ImmsEntityUpdate, and CreateAnnotations maps the entity to the BillableLabor table. The
 * foreign-key methods look up properties and keys by name, so Create must already have run for
 * this entity and for each principal entity before they are called.
 */
namespace LordaLin.Imms.CompiledModel
{
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute] public class BillableLaborEntityType
    {
        /// <summary>
        /// Returns the new entity type so the caller can pass it back into the foreign-key and
        /// annotation methods. baseEntityType defaults to null, which registers BillableLabor with
        /// no base type in the model even though some of its CLR members are declared on
        /// DataEntity.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // Registers the entity under its full CLR name with a non-shared CLR type. The
            // change-tracking strategy means the entity is expected to raise both changing and
            // changed notifications while EF keeps original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.BillableLabor",
                typeof(global::LordaLin.Imms.Data.Entities.BillableLabor),
                baseEntityType,
                sharedClrType: false,
                Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                null,
                false,
                null,
                null,
                0, 10, 0, 4, 0, 0, 2, 4, 0, 1, 0);

            // Id, SyncId and SyncStatus are reflected from DataEntity rather than BillableLabor,
            // because DeclaredOnly lookups only find members declared on that exact type. With
            // Field access, EF reads and writes the private id field directly and bypasses the
            // property setter. OnAdd with a sentinel of 0L makes an Id of 0 count as unset, so a
            // new entity with Id 0 gets a generated key on insert. The Throw after-save behavior
            // makes saving a changed Id on an existing row fail.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty(
                    "Id",
                    global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField(
                    "id",
                    global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Nullable foreign-key column for the category relationship built in
            // CreateForeignKey1. It is backed by the compiler's auto-property field, so the field
            // name must change if the property becomes a full property with its own field.
            var categoryId = runtimeEntityType.AddProperty(
                "CategoryId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BillableLabor).GetProperty(
                    "CategoryId",
                    global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BillableLabor).GetField(
                    "<CategoryId>k__BackingField",
                    global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // The maxLength of 8000 limits the Description column size. Any check against longer
            // strings falls to the database, not to this metadata.
            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BillableLabor).GetProperty(
                    "Description",
                    global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BillableLabor).GetField(
                    "description",
                    global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                maxLength: 8000);

            // A sentinel of false means a new entity with Disabled left false is treated as not
            // having that value set.
            var disabled = runtimeEntityType.AddProperty(
                "Disabled",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BillableLabor).GetProperty(
                    "Disabled",
                    global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BillableLabor).GetField(
                    "disabled",
                    global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: false);

            // A null Duration maps to a null column value.
            var duration = runtimeEntityType.AddProperty(
                "Duration",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BillableLabor).GetProperty(
                    "Duration",
                    global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BillableLabor).GetField(
                    "duration",
                    global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // Rate is a nullable RateTerm in the model, but providerPropertyType string makes the
            // database column hold a string. A conversion between the two therefore has to exist
            // elsewhere in the model setup.
            var rate = runtimeEntityType.AddProperty(
                "Rate",
                typeof(global::LordaLin.Imms.Client.RateTerm?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BillableLabor).GetProperty(
                    "Rate",
                    global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BillableLabor).GetField(
                    "rate",
                    global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // SyncId comes from DataEntity and gets a unique index further down, so two rows
            // cannot share the same non-null SyncId.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty(
                    "SyncId",
                    global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField(
                    "syncId",
                    global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // The result is not kept in a variable because no key, index or foreign key below
            // refers to SyncStatus. Its sentinel is set from the provider value 0, so it is
            // converted into the model type rather than given as a DataSyncStatus directly.
            runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty(
                    "SyncStatus",
                    global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField(
                    "syncStatus",
                    global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field).SetSentinelFromProviderValue((object?)0);

            // UpdateId is the nullable foreign key used by CreateForeignKey2. Like CategoryId, it
            // is backed by the auto-property field.
            var updateId = runtimeEntityType.AddProperty(
                "UpdateId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BillableLabor).GetProperty(
                    "UpdateId",
                    global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BillableLabor).GetField(
                    "<UpdateId>k__BackingField",
                    global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // maxLength 36 bounds the column. The unique index added below rejects a second row
            // with the same Uuid.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BillableLabor).GetProperty(
                    "Uuid",
                    global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BillableLabor).GetField(
                    "uuid",
                    global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);

            // The single-column key on Id becomes the primary key. The foreign-key methods find
            // the principal side's key by its Id property, so each principal entity needs a
            // matching Id key.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The non-unique indexes on CategoryId and UpdateId back the two foreign keys. They
            // allow many BillableLabor rows to point at the same category or update.
            var index = runtimeEntityType.AddIndex(
                new[] { categoryId });

            // The unique index on SyncId keeps synchronized rows distinct by their sync
            // identifier.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index1 = runtimeEntityType.AddIndex(
                new[] { updateId });

            // The unique index on Uuid enforces one row per Uuid value.
            var index2 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links CategoryId to the Id key of the principal entity, which the navigation type shows
        /// is LaborCategory. The FindProperty and FindKey results are asserted non-null, so Create
        /// must already have registered these properties and keys.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // With SetNull, deleting a category clears CategoryId on dependent labor entries
            // instead of deleting them. unique false makes the relationship many-to-one.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CategoryId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull,
                unique: false);
            // Only the dependent side gets a navigation here, so LaborCategory has no collection
            // of labor entries in this model. PreferProperty makes EF go through the Category
            // property when it can, unlike the field-only access used for the scalar properties.
            // eagerLoaded false means the category is not loaded unless a query asks for it.
            declaringEntityType.AddNavigation("Category",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.LaborCategory),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BillableLabor).GetProperty("Category", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BillableLabor).GetField("category", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferProperty,
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links UpdateId to the Id key of ImmsEntityUpdate with the same SetNull, many-to-one
        /// rules as the category relationship. The FindProperty and FindKey lookups have the same
        /// ordering requirement on Create.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull,
                unique: false);
            // The Update reference navigation on BillableLabor and the BillableLaborEntries
            // collection on ImmsEntityUpdate share one foreign key. This makes them two ends of
            // one relationship, so EF keeps them consistent when either side changes.
            declaringEntityType.AddNavigation("Update",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BillableLabor).GetProperty("Update", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BillableLabor).GetField("update", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferProperty,
                eagerLoaded: false);
            // The collection navigation is declared on the principal, so onDependent is false. The
            // reflected property and the billableLaborEntries field belong to ImmsEntityUpdate,
            // and both must keep these exact names for the lookups to succeed.
            principalEntityType.AddNavigation("BillableLaborEntries",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.BillableLabor>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetProperty("BillableLaborEntries", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetField("billableLaborEntries", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferProperty,
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Gives the relational provider its mapping: a table with no function, SQL query or view
        /// mapping.
        /// </summary>
        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the provider's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is set explicitly as BillableLabor, so changing the entity's CLR name
            // would not rename the table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "BillableLabor");
            // The null view name and view schema mean the entity is not mapped to a view, so
            // queries and saves go to the table.
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
