/*
 * Builds the Entity Framework Core runtime metadata for ContractWorkForm, a link row that ties one
 * Contract to one WorkForm by their ids. Create registers the entity type with its five
 * properties, primary key and three indexes. CreateForeignKey1 and CreateForeignKey2 then attach
 * the required cascading foreign keys and their navigations, and CreateAnnotations maps the type
 * to its table. The foreign key methods look properties up by name with FindProperty, so Create
 * must already have run on the same declaring entity type, and each principal must already have
 * its Id key. The counts given to AddEntityType correspond to what this file adds: five
 * properties, two navigations on this type, two foreign keys, three indexes and one key.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// The attribute marks the type as EF Core infrastructure rather than API meant for direct
    /// application use.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class ContractWorkFormEntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // With this change tracking strategy, EF relies on the entity raising property
            // changing and changed notifications instead of snapshot comparison, while still
            // keeping original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.ContractWorkForm",
                typeof(global::LordaLin.Imms.Data.Entities.ContractWorkForm),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id is declared on the base DataEntity and read through its private field "id". The
            // database generates it on insert. Because its sentinel is 0L, an Id of 0 counts as
            // not yet set. Changing Id after the row is saved makes EF throw.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // ContractId is stored in the compiler backing field of the auto-property. A sentinel
            // of 0 means a link row whose ContractId is still 0 is treated as having no contract
            // set.
            var contractId = runtimeEntityType.AddProperty(
                "ContractId",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ContractWorkForm).GetProperty("ContractId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ContractWorkForm).GetField("<ContractId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: 0L);

            // SyncId comes from the base class and is nullable, so a row can exist before it has
            // any sync id. When set, it is covered by the unique index below.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            // The sentinel is given as the stored value 0 and converted back through the
            // property's mapping. Whichever DataSyncStatus value stores as 0 is therefore treated
            // as unset.
            syncStatus.SetSentinelFromProviderValue(0);
            
            var workFormId = runtimeEntityType.AddProperty(
                "WorkFormId",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ContractWorkForm).GetProperty("WorkFormId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ContractWorkForm).GetField("<WorkFormId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: 0L);

            // The key is the surrogate Id alone, not the ContractId and WorkFormId pair.
            // Uniqueness of the pair is enforced separately by index1.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // No two link rows may carry the same SyncId.
            var index = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // This non-unique index serves lookups by work form. Lookups by contract can use
            // index1, whose leading column is ContractId.
            var index0 = runtimeEntityType.AddIndex(
                new[] { workFormId });

            // Each contract can be linked to a given work form only once. For example, a second
            // row with ContractId 5 and WorkFormId 9 breaks this index.
            var index1 = runtimeEntityType.AddIndex(
                new[] { contractId, workFormId },
                unique: true);
            return runtimeEntityType;
        }

        /// <summary>
        /// Links ContractId to the Id key of the Contract entity type. The FindKey call requires
        /// that key to exist on the principal already. Cascade delete removes a contract's link
        /// rows together with the contract, and required means a link row cannot exist without one.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ContractId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true);

            // Only the dependent-side Contract navigation is added, read through the private field
            // "contract". No inverse collection on Contract is registered here.
            var contract = declaringEntityType.AddNavigation("Contract",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Contract),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ContractWorkForm).GetProperty("Contract", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ContractWorkForm).GetField("contract", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Mirrors CreateForeignKey1 for WorkFormId. Deleting a WorkForm cascades to its link
            // rows.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("WorkFormId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true);

            // The WorkForm reference on the link row is read through the private field "workForm".
            var workForm = declaringEntityType.AddNavigation("WorkForm",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.WorkForm),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ContractWorkForm).GetProperty("WorkForm", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ContractWorkForm).GetField("workForm", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // The inverse navigation lives on WorkForm and is backed by its field "con". Its
            // elements are ContractWorkForm link rows, not Contract entities, so reaching a
            // contract takes one more hop through each row's Contract.
            var contracts = principalEntityType.AddNavigation("Contracts",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.ContractWorkForm>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkForm).GetProperty("Contracts", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkForm).GetField("con", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to the table "ContractWorkForm" with a null schema, so the provider's
        /// default schema applies. It sets no view, table-valued function or raw SQL query mapping.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "ContractWorkForm");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
