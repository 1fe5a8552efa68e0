/*
 * Builds the EF Core runtime metadata for the LaborRate entity: its properties, primary key,
 * indexes, its two foreign keys with navigations, and its table mapping. Create adds the entity
 * type and its scalar shape to the model and returns it. CreateForeignKey1 and CreateForeignKey2
 * then look those properties up by name and link them to the principal types' Id keys, so they
 * must run after Create and after the principal types have their keys. CreateAnnotations attaches
 * the relational mapping to the same entity type object.
 */
namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Static factory whose methods each add one slice of LaborRate metadata to a shared
    /// RuntimeModel, so the order in which they are called matters.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class LaborRateEntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // The counts size the entity's internal collections up front; the six properties, one
            // key, four indexes and two foreign keys added below match them. The change-tracking
            // strategy means EF relies on the entity raising property changing and changed
            // notifications instead of snapshot comparison, while still keeping original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.LaborRate",
                typeof(global::LordaLin.Imms.Data.Entities.LaborRate),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 6,
                navigationCount: 3,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id and the sync properties are declared on the DataEntity base class, which is why
            // reflection targets DataEntity with DeclaredOnly. Field access mode makes EF read and
            // write the field id directly, bypassing any logic in the property.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            var laborCategoryId = runtimeEntityType.AddProperty(
                "LaborCategoryId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.LaborRate).GetProperty("LaborCategoryId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.LaborRate).GetField("<LaborCategoryId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // The nullable RateTerm enum is stored as a string column, so renaming an enum member
            // changes the values written to, and expected in, the database.
            var rateTerm = runtimeEntityType.AddProperty(
                "RateTerm",
                typeof(global::LordaLin.Imms.Client.RateTerm?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.LaborRate).GetProperty("RateTerm", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.LaborRate).GetField("<RateTerm>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            var serviceTermsId = runtimeEntityType.AddProperty(
                "ServiceTermsId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.LaborRate).GetProperty("ServiceTermsId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.LaborRate).GetField("<ServiceTermsId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // The sentinel, the value treated as "not set", is obtained by converting provider
            // value 0 back into a DataSyncStatus rather than being given directly as a model
            // value.
            syncStatus.SetSentinelFromProviderValue(0);

            // Single-column primary key on Id; both foreign keys in this class point at keys of
            // this same shape on their principals.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique lookup index supporting the LaborCategory foreign key.
            var index = runtimeEntityType.AddIndex(
                new[] { laborCategoryId });

            // Non-unique lookup index supporting the ServiceTerms foreign key.
            var index0 = runtimeEntityType.AddIndex(
                new[] { serviceTermsId });

            // Each SyncId may appear on at most one LaborRate row.
            var index1 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // At most one rate may exist for each combination of term, category and service terms;
            // for example, a second row with the same RateTerm, LaborCategoryId 5 and
            // ServiceTermsId 7 would violate this index.
            var index2 = runtimeEntityType.AddIndex(
                new[] { rateTerm, laborCategoryId, serviceTermsId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links LaborRate.LaborCategoryId to LaborCategory.Id. Both FindProperty lookups and
        /// FindKey are null-forgiven, so Create must already have run for both entity types, and
        /// LaborCategory must already have its Id key.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LaborCategoryId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // Only the dependent-side navigation is added here; no inverse collection on
            // LaborCategory is registered by this method. EF populates the navigation through its
            // auto-property backing field.
            declaringEntityType.AddNavigation("LaborCategory",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.LaborCategory),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.LaborRate).GetProperty("LaborCategory", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.LaborRate).GetField("<LaborCategory>k__BackingField", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links LaborRate.ServiceTermsId to ServiceTerms.Id, with the same ordering requirement as
        /// CreateForeignKey1.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ServiceTermsId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // Dependent-side reference from a LaborRate to its ServiceTerms, populated through the
            // auto-property backing field.
            declaringEntityType.AddNavigation("ServiceTerms",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.ServiceTerms),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.LaborRate).GetProperty("ServiceTerms", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.LaborRate).GetField("<ServiceTerms>k__BackingField", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // Inverse collection on ServiceTerms. EF fills it through the _laborRates field rather
            // than the LaborRates property, so that field must stay assignable with a type
            // compatible with ICollection<LaborRate>.
            principalEntityType.AddNavigation("LaborRates",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.LaborRate>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ServiceTerms).GetProperty("LaborRates", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ServiceTerms).GetField("_laborRates", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to a table named LaborRate. The null schema leaves it in the database's
        /// default schema, and the null function, view and SQL query entries mean it is not read
        /// from a function, view or raw SQL.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "LaborRate");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
