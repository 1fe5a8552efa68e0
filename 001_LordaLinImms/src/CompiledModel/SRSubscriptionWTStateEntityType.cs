/*
 * Builds the Entity Framework Core runtime metadata for the SRSubscriptionWTState entity. This
 * covers its five properties, its primary key, three indexes, two foreign keys with their
 * navigations, and its relational mapping annotations. Create must run first, because
 * CreateForeignKey1 and CreateForeignKey2 look up "StateId", "SubscriptionId" and the principal's
 * "Id" by name and need those properties and keys to exist already. Every property and navigation
 * is read and written through its backing field rather than its accessor.
 */
using System.Collections.Generic;
using System.Reflection;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class SRSubscriptionWTStateEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts must match what is added below: five properties, two navigations declared
            // on this type, two foreign keys, three indexes and one key. With this tracking
            // strategy the entity has to raise both changing and changed notifications.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRSubscriptionWTState",
                typeof(SRSubscriptionWTState),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id and its field "id" are declared on DataEntity, so the DeclaredOnly lookups target
            // that type. A value of 0 marks the key as unset so the store generates it on add, and
            // changing it after saving throws.
            var Id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            var StateId = runtimeEntityType.AddProperty(
                "StateId",
                typeof(long?),
                propertyInfo: typeof(SRSubscriptionWTState).GetProperty("StateId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRSubscriptionWTState).GetField("<StateId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // SubscriptionId and its backing field are declared on SRSubscriptionOption; a
            // DeclaredOnly lookup on any other type would return null.
            var SubscriptionId = runtimeEntityType.AddProperty(
                "SubscriptionId",
                typeof(long?),
                propertyInfo: typeof(SRSubscriptionOption).GetProperty("SubscriptionId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRSubscriptionOption).GetField("<SubscriptionId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var SyncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var SyncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // A SyncStatus whose stored value is 0 counts as the unset value rather than as an
            // explicitly chosen status.
            SyncStatus.SetSentinelFromProviderValue(0);

            var key = runtimeEntityType.AddKey(
                new[] { Id });
            runtimeEntityType.SetPrimaryKey(key);

            // This is a non-unique index over the StateId foreign-key column, so many rows may
            // share one state.
            var index = runtimeEntityType.AddIndex(
                new[] { StateId });

            // This index makes each non-null SyncId appear on at most one row.
            var index0 = runtimeEntityType.AddIndex(
                new[] { SyncId },
                unique: true);

            // Each subscription–state pair can appear only once. For example, a second row with
            // SubscriptionId 7 and StateId 3 is rejected, while rows with (7, 4) or (8, 3) are
            // allowed.
            var index1 = runtimeEntityType.AddIndex(
                new[] { SubscriptionId, StateId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links StateId to the principal's Id key and adds only the dependent-side State
        /// navigation, with no inverse collection. ClientNoAction means EF Core neither deletes nor
        /// nulls tracked dependents when the principal is deleted.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("StateId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.ClientNoAction);

            declaringEntityType.AddNavigation("State",
                runtimeForeignKey,
                onDependent: true,
                typeof(WTState),
                propertyInfo: typeof(SRSubscriptionWTState).GetProperty("State", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRSubscriptionWTState).GetField("state", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links SubscriptionId to the principal's Id key. Unlike CreateForeignKey1, it adds
        /// navigations on both ends: Subscription on this entity and a WtStates collection on the
        /// principal.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SubscriptionId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.ClientNoAction);

            declaringEntityType.AddNavigation("Subscription",
                runtimeForeignKey,
                onDependent: true,
                typeof(SRSubscription),
                propertyInfo: typeof(SRSubscriptionOption).GetProperty("Subscription", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRSubscriptionOption).GetField("subscription", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // This inverse collection lets the principal reach its rows through the _wtStates
            // field. A principal that does not declare WtStates and _wtStates as shown would make
            // these lookups return null.
            principalEntityType.AddNavigation("WtStates",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<SRSubscriptionWTState>),
                propertyInfo: typeof(SRSubscription).GetProperty("WtStates", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRSubscription).GetField("_wtStates", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Only the table name is set; the null entries record that the entity is not mapped to a
        /// schema, view, function or SQL query.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "SRSubscriptionWTState");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
