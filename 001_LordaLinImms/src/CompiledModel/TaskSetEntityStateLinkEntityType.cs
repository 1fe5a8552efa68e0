/*
 * Describes the entity TaskSetEntityStateLink to Entity Framework Core's runtime model, so the
 * mapping is read from code at startup rather than built by convention. Create registers the type
 * with its six properties, primary key and three indexes. CreateForeignKey1 and CreateForeignKey2
 * then find the ScopeStateId and TaskSetTemplateId properties by name and tie them to the Id key
 * of EntityState and TaskSetTemplate, so Create must run on both sides first. CreateAnnotations
 * maps the type to its table.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class TaskSetEntityStateLinkEntityType
    {
        /// <summary>
        /// Id, SyncId and SyncStatus are looked up on DataEntity, not TaskSetEntityStateLink,
        /// because BindingFlags.DeclaredOnly finds only members declared on the exact type given,
        /// and these three are inherited.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // With this change tracking strategy, EF expects the entity to raise property-changing
            // and property-changed notifications instead of comparing snapshots, so entity setters
            // must raise them for edits to be saved.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.TaskSetEntityStateLink",
                typeof(TaskSetEntityStateLink),
                baseEntityType,
                false,
                ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                null,
                false,
                null,
                null,
                0,
                6,
                0,
                3,
                0,
                0,
                2,
                3,
                0,
                1,
                0);

            // PropertyAccessMode.Field makes EF read and write the field "id" directly, bypassing
            // any logic in the Id setter. An Id of 0, the sentinel, tells EF the key is unset, so
            // the store generates one on insert. Changing Id after the row is saved throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            var autoTransition = runtimeEntityType.AddProperty(
                "AutoTransition",
                typeof(bool),
                propertyInfo: typeof(TaskSetEntityStateLink).GetProperty("AutoTransition", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(TaskSetEntityStateLink).GetField("autoTransition", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            // The field named here is the auto-property's hidden backing field, so renaming the
            // property or giving it an explicit field breaks this lookup. Nullable, so a link need
            // not have a scope state.
            var scopeStateId = runtimeEntityType.AddProperty(
                "ScopeStateId",
                typeof(long?),
                propertyInfo: typeof(TaskSetEntityStateLink).GetProperty("ScopeStateId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(TaskSetEntityStateLink).GetField("<ScopeStateId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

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
            // The sentinel is given as the stored value 0 rather than as a DataSyncStatus member,
            // so it passes through the property's value mapping to get the enum value EF treats as
            // unset.
            syncStatus.SetSentinelFromProviderValue(0);

            var taskSetTemplateId = runtimeEntityType.AddProperty(
                "TaskSetTemplateId",
                typeof(long?),
                propertyInfo: typeof(TaskSetEntityStateLink).GetProperty("TaskSetTemplateId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(TaskSetEntityStateLink).GetField("<TaskSetTemplateId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Id alone is the primary key, and it is the only key defined here.
            runtimeEntityType.SetPrimaryKey(key);

            // This plain index on ScopeStateId serves lookups and joins through the ScopeState
            // foreign key.
            var index = runtimeEntityType.AddIndex(
                new[] { scopeStateId });

            // No two links may share a SyncId.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // A template can be linked to a given scope state only once. For example,
            // (TaskSetTemplateId 5, ScopeStateId 7) may appear in one row, while (5, 8) and (6, 7)
            // are still allowed.
            var index1 = runtimeEntityType.AddIndex(
                new[] { taskSetTemplateId, scopeStateId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links ScopeStateId to EntityState's Id key. Cascade means deleting an EntityState also
        /// deletes its links. Only the dependent-side navigation ScopeState is added, so
        /// EntityState gets no inverse collection here.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ScopeStateId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("ScopeState",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.EntityState),
                propertyInfo: typeof(TaskSetEntityStateLink).GetProperty("ScopeState", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(TaskSetEntityStateLink).GetField("scopeState", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links TaskSetTemplateId to TaskSetTemplate's Id key with cascade delete. Unlike
        /// CreateForeignKey1, it registers navigations on both ends.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TaskSetTemplateId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("TaskSetTemplate",
                runtimeForeignKey,
                onDependent: true,
                typeof(TaskSetTemplate),
                propertyInfo: typeof(TaskSetEntityStateLink).GetProperty("TaskSetTemplate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(TaskSetEntityStateLink).GetField("taskSetTemplate", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // This is the inverse collection on the template. EF fills it through the field
            // _entityStates rather than the EntityStates property, so the field must hold a usable
            // collection whenever EF loads or fixes up links.
            principalEntityType.AddNavigation("EntityStates",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<TaskSetEntityStateLink>),
                propertyInfo: typeof(TaskSetTemplate).GetProperty("EntityStates", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(TaskSetTemplate).GetField("_entityStates", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// The type maps to the table TaskSetEntityStateLink. A null schema leaves the provider's
        /// default schema in place, and the null view, function and SQL query entries mean it is
        /// never read from those sources.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "TaskSetEntityStateLink");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
