/*
 * Builds the Entity Framework Core runtime metadata for the ProductionCellPerson entity, so the
 * model does not have to be worked out from conventions when the program starts. Create registers
 * the entity type with its five properties, primary key and three indexes. CreateForeignKey1 and
 * CreateForeignKey2 then link it to its principal types and add the navigations to them, and
 * CreateAnnotations maps it to a table. Create must run first, because the foreign key methods
 * find their columns by name with null-forgiving lookups.
 */
namespace LordaLin.Imms.CompiledModel
{
    using System.Reflection;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.ChangeTracking;
    using Microsoft.EntityFrameworkCore.Storage;
    using Microsoft.EntityFrameworkCore.Storage.Json;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
    using LordaLin.Imms.Data;
    using LordaLin.Imms.Data.Entities;

    /// <summary>
    ///     The compiled version of the conceptual model:
    ///     <see cref="LordaLin.Imms.Data.Entities.ProductionCellPerson" />.
    /// </summary>
    [EntityFrameworkInternal]
    public class ProductionCellPersonEntityType
    {
        /// <summary>
        /// The counts given up front must match what is added to this type later: five properties
        /// here, one key, three unnamed indexes, and two foreign keys and two navigations added by
        /// the CreateForeignKey methods.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // With this change tracking strategy, EF Core expects the entity to raise
            // INotifyPropertyChanging and INotifyPropertyChanged, and to keep original values as
            // well.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.ProductionCellPerson",
                typeof(ProductionCellPerson),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyBag: false,
                derivedTypesCount: 0,
                propertyCount: 5,
                complexPropertyCount: 0,
                navigationCount: 2,
                skipNavigationCount: 0,
                servicePropertyCount: 0,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                namedIndexCount: 0,
                keyCount: 1,
                triggerCount: 0);

            // Id is reflected from the DataEntity base type and read and written through its
            // private field "id". It is generated on add, with sentinel 0L, so an entity whose Id
            // is still 0 is treated as having no key yet. Changing it after it has been saved
            // throws.
            var prop0 = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                valueGenerated: ValueGenerated.OnAdd,
                nullable: false,
                sentinel: 0L);

            // The backing field names are the compiler-generated ones for auto-properties; if
            // AssigneeId stopped being an auto-property, GetField would find nothing.
            var prop1 = runtimeEntityType.AddProperty(
                "AssigneeId",
                typeof(long?),
                propertyInfo: typeof(ProductionCellPerson).GetProperty("AssigneeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ProductionCellPerson).GetField("<AssigneeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                valueGenerated: ValueGenerated.Never,
                nullable: true);

            var prop2 = runtimeEntityType.AddProperty(
                "ProductionCellId",
                typeof(long?),
                propertyInfo: typeof(ProductionCellPerson).GetProperty("ProductionCellId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ProductionCellPerson).GetField("<ProductionCellId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                valueGenerated: ValueGenerated.Never,
                nullable: true);

            // SyncId comes from DataEntity like Id, but it is never generated by the store and it
            // may be null.
            var prop3 = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                valueGenerated: ValueGenerated.Never,
                nullable: true);

            // SyncStatus cannot be null. Its sentinel is whichever DataSyncStatus value converts
            // to the provider value 0.
            runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                valueGenerated: ValueGenerated.Never,
                nullable: false).SetSentinelFromProviderValue(0);

            // The primary key is Id alone, and the foreign key methods look up this key on their
            // principal types.
            var key = runtimeEntityType.AddKey(
                new[] { prop0 });
            runtimeEntityType.SetPrimaryKey(key);

            // Each foreign key column gets its own non-unique index, so several rows can share an
            // assignee or a production cell.
            var index = runtimeEntityType.AddIndex(
                new[] { prop1 });

            var index0 = runtimeEntityType.AddIndex(
                new[] { prop2 });

            // Only SyncId is indexed as unique.
            var index1 = runtimeEntityType.AddIndex(
                new[] { prop3 },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links AssigneeId to the principal's key on Id. FindKey with the null-forgiving operator
        /// expects the principal type to have already been created with a key on exactly Id.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssigneeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false);

            // The navigation exists only on the dependent side, because no inverse navigation is
            // added to the principal. FieldDuringConstruction makes EF Core write _assignee
            // directly when it materializes an entity and use the Assignee property at other
            // times.
            var assigneePerson = declaringEntityType.AddNavigation("Assignee",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(ProductionCellPerson).GetProperty("Assignee", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ProductionCellPerson).GetField("_assignee", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.FieldDuringConstruction);
            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Follows the same pattern as CreateForeignKey1, with ProductionCellId pointing at the
            // principal's Id, so the same precondition on the principal's key applies.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ProductionCellId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false);

            // The navigation is typed as ProductionCell and backed by _productionCell, and it is
            // added only to this dependent type.
            var productionCell = declaringEntityType.AddNavigation("ProductionCell",
                runtimeForeignKey,
                onDependent: true,
                typeof(ProductionCell),
                propertyInfo: typeof(ProductionCellPerson).GetProperty("ProductionCell", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ProductionCellPerson).GetField("_productionCell", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.FieldDuringConstruction);
            return runtimeForeignKey;
        }

        /// <summary>
        /// A null schema, view, function and SQL query leave the entity mapped only to the table
        /// ProductionCellPerson in the default schema.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "ProductionCellPerson");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
