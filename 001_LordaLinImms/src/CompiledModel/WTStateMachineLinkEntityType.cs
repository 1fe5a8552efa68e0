/*
 * Builds the EF Core runtime metadata for the WTStateMachineLink entity, a link row that ties a
 * category, a contract and a state machine together through three nullable foreign keys. Create
 * must run first: it registers the six scalar properties, the primary key and the four indexes on
 * the model. The three CreateForeignKey methods then look those properties up by name and wire
 * each one to the "Id" key of an entity type that must already be registered. CreateAnnotations
 * maps the type to the WTStateMachineLink table in the default schema.
 */
namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class WTStateMachineLinkEntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The counts pre-size the entity's collections and must match what is added below: six
            // properties (Id, CategoryId, ContractId, MachineId, SyncId, SyncStatus), three
            // dependent-side navigations (Category, Contract, Machine), one key, three foreign
            // keys and four indexes. Under this change-tracking strategy, EF Core expects the CLR
            // type to raise property-changing and property-changed notifications.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.WTStateMachineLink",
                typeof(global::LordaLin.Imms.Data.Entities.WTStateMachineLink),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 6,
                navigationCount: 3,
                keyCount: 1,
                foreignKeyCount: 3,
                unnamedIndexCount: 4);
            // Id lives on the shared DataEntity base and is read and written through its private
            // "id" field, not the property setter. The value 0 counts as "not set", so the store
            // generates the key on insert. After a save, changing Id throws instead of being
            // written.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);
            // CategoryId and MachineId are declared on the generic base
            // CategoryStateMachineLink<WTStateMachine, SRCategory>, so their reflection lookups
            // target that closed generic type and its compiler backing fields. With DeclaredOnly,
            // the lookups would find nothing on WTStateMachineLink itself.
            var categoryId = runtimeEntityType.AddProperty(
                "CategoryId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.CategoryStateMachineLink<global::LordaLin.Imms.Data.Entities.WTStateMachine, global::LordaLin.Imms.Data.Entities.SRCategory>).GetProperty("CategoryId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.CategoryStateMachineLink<global::LordaLin.Imms.Data.Entities.WTStateMachine, global::LordaLin.Imms.Data.Entities.SRCategory>).GetField("<CategoryId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // ContractId, unlike the other two link columns, is declared directly on
            // WTStateMachineLink. It is nullable, so a link can exist without a contract.
            var contractId = runtimeEntityType.AddProperty(
                "ContractId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WTStateMachineLink).GetProperty("ContractId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WTStateMachineLink).GetField("<ContractId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            var machineId = runtimeEntityType.AddProperty(
                "MachineId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.CategoryStateMachineLink<global::LordaLin.Imms.Data.Entities.WTStateMachine, global::LordaLin.Imms.Data.Entities.SRCategory>).GetProperty("MachineId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.CategoryStateMachineLink<global::LordaLin.Imms.Data.Entities.WTStateMachine, global::LordaLin.Imms.Data.Entities.SRCategory>).GetField("<MachineId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // SyncId and SyncStatus come from DataEntity, like Id. They are held in variables only
            // when a key or index below refers to them.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field)
                .SetSentinelFromProviderValue(0);
            // The primary key is the single Id column. It must be set as primary after AddKey,
            // because SetPrimaryKey takes an existing key.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            // These plain indexes on ContractId and MachineId support lookups by contract or by
            // machine. Many links may share a contract or a machine.
            var index = runtimeEntityType.AddIndex(
                new[] { contractId });
            var index0 = runtimeEntityType.AddIndex(
                new[] { machineId });
            // The unique index on SyncId allows at most one link row per sync identifier.
            var index1 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);
            // The composite unique index allows each category and contract pair only once. For
            // example, with CategoryId 5 and ContractId 9 already stored, a second row with 5 and
            // 9 is rejected whatever its MachineId. MachineId is not part of the pair.
            var index2 = runtimeEntityType.AddIndex(
                new[] { categoryId, contractId },
                unique: true);
            return runtimeEntityType;
        }

        /// <summary>
        /// Links CategoryId to the SRCategory "Id" key. Cascade deletes every link row for a
        /// category when that category is deleted. It also adds both ends of the relationship:
        /// Category on the link, backed by "_category" in the generic base, and the inverse
        /// WtMachines collection on SRCategory, backed by "wtMachinesValue".
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CategoryId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);
            var category = declaringEntityType.AddNavigation("Category",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.SRCategory),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.CategoryStateMachineLink<global::LordaLin.Imms.Data.Entities.WTStateMachine, global::LordaLin.Imms.Data.Entities.SRCategory>).GetProperty("Category", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.CategoryStateMachineLink<global::LordaLin.Imms.Data.Entities.WTStateMachine, global::LordaLin.Imms.Data.Entities.SRCategory>).GetField("_category", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            var wtMachines = principalEntityType.AddNavigation("WtMachines",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.WTStateMachineLink>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRCategory).GetProperty("WtMachines", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRCategory).GetField("wtMachinesValue", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links ContractId to the Contract "Id" key with cascade delete, so removing a contract
        /// removes its links. Only the dependent-side Contract navigation is added, backed by the
        /// "contract" field on WTStateMachineLink. No collection is added on Contract.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ContractId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);
            var contract = declaringEntityType.AddNavigation("Contract",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Contract),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WTStateMachineLink).GetProperty("Contract", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WTStateMachineLink).GetField("contract", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links MachineId to the WTStateMachine "Id" key with cascade delete. The Machine
        /// navigation is backed by "_machine" in the generic base, and no inverse navigation is
        /// added to the machine type.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey3(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("MachineId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);
            var machine = declaringEntityType.AddNavigation("Machine",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.WTStateMachine),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.CategoryStateMachineLink<global::LordaLin.Imms.Data.Entities.WTStateMachine, global::LordaLin.Imms.Data.Entities.SRCategory>).GetProperty("Machine", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.CategoryStateMachineLink<global::LordaLin.Imms.Data.Entities.WTStateMachine, global::LordaLin.Imms.Data.Entities.SRCategory>).GetField("_machine", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // The null function, schema, SQL query, view and view schema leave the entity mapped
            // only to a table in the default schema. It has no view, function or raw SQL source.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "WTStateMachineLink");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
