/*
 * Builds the runtime Entity Framework Core metadata for the SRSubscriptionSRState entity, which
 * links a subscription to a state. Create must run first: it registers the entity type, its five
 * properties, its primary key and three indexes on the model. CreateForeignKey1 and
 * CreateForeignKey2 then find the "StateId" and "SubscriptionId" properties by name, so they
 * depend on Create having added them and on each principal type already having a key on "Id".
 * CreateAnnotations maps the type to its table. Members are located by reflection with
 * DeclaredOnly, so each lookup must name the class that actually declares the member.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618

#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class SRSubscriptionSRStateEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts passed here size the type's internal storage and must match what is added
            // below: five properties, the State and Subscription navigations, two foreign keys,
            // three indexes and one key. The States navigation is counted on SRSubscription, not
            // here. The notification-based change tracking strategy requires entity instances to
            // raise property changing and changed events.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRSubscriptionSRState",
                typeof(SRSubscriptionSRState),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id and its "id" field come from DataEntity. Field access makes EF read and write the
            // field directly. A value equal to the sentinel 0 counts as unset, so on insert the
            // database supplies the key, and changing Id after it has been saved throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);
            var stateId = runtimeEntityType.AddProperty(
                "StateId",
                typeof(long?),
                propertyInfo: typeof(SRSubscriptionSRState).GetProperty("StateId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRSubscriptionSRState).GetField("<StateId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // Both the property and its auto-property backing field are resolved on
            // SRSubscriptionOption; with DeclaredOnly, looking them up on SRSubscriptionSRState
            // would return null.
            var subscriptionId = runtimeEntityType.AddProperty(
                "SubscriptionId",
                typeof(long?),
                propertyInfo: typeof(SRSubscriptionOption).GetProperty("SubscriptionId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRSubscriptionOption).GetField("<SubscriptionId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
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
            // The SyncStatus value whose provider form is 0 is treated as unset, in the same way
            // 0L is for Id.
            syncStatus.SetSentinelFromProviderValue(0);
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            // Non-unique index on StateId alone, supporting lookups from the state side of the
            // link.
            var index = runtimeEntityType.AddIndex(
                new[] { stateId });
            // Unique index: no two rows may share the same SyncId.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);
            // Unique composite index: a given subscription can be linked to a given state only
            // once, so inserting the same pair twice fails.
            var index1 = runtimeEntityType.AddIndex(
                new[] { subscriptionId, stateId },
                unique: true);
            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // ClientNoAction means EF neither deletes nor nulls out tracked links when their
            // SRState is deleted.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("StateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.ClientNoAction);

            // Navigation on the dependent only; no inverse collection on SRState is registered in
            // this method.
            var state = declaringEntityType.AddNavigation("State",
                runtimeForeignKey,
                onDependent: true,
                typeof(SRState),
                propertyInfo: typeof(SRSubscriptionSRState).GetProperty("State", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(SRSubscriptionSRState).GetField("state", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!);

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Same delete behavior as the state key, so deleting an SRSubscription leaves its link
            // rows untouched by EF.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SubscriptionId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.ClientNoAction);

            // Like SubscriptionId, the Subscription property and its "subscription" field are read
            // from SRSubscriptionOption.
            var subscription = declaringEntityType.AddNavigation("Subscription",
                runtimeForeignKey,
                onDependent: true,
                typeof(SRSubscription),
                propertyInfo: typeof(SRSubscriptionOption).GetProperty("Subscription", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(SRSubscriptionOption).GetField("subscription", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!);
            // The inverse collection lives on the principal SRSubscription and is backed by its
            // "_states" field, so EF fills States through that field.
            var states = principalEntityType.AddNavigation("States",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<SRSubscriptionSRState>),
                propertyInfo: typeof(SRSubscription).GetProperty("States", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(SRSubscription).GetField("_states", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null for the function, schema, SQL query and view annotations means the entity maps
            // to neither a function, a SQL query nor a view, and its table uses the default
            // schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "SRSubscriptionSRState");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
