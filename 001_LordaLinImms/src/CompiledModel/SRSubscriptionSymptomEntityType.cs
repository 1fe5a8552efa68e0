/*
 * Builds the Entity Framework Core runtime metadata for SRSubscriptionSymptom, a row that links
 * one subscription to one symptom. Create registers the entity's five scalar properties, its
 * primary key and three indexes. CreateForeignKey1 and CreateForeignKey2 then link the entity to
 * its subscription and symptom principals and add navigations. CreateAnnotations maps the type to
 * a plain table. Create must run before either foreign-key method, because they look up properties
 * that only Create adds.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Infrastructure.Internal;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class SRSubscriptionSymptomEntityType
    {
        /// <summary>
        /// The counts passed to AddEntityType must match what this class adds: five properties, one
        /// key and three indexes here, plus two foreign keys and two navigations added later by
        /// CreateForeignKey1 and CreateForeignKey2.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRSubscriptionSymptom",
                typeof(SRSubscriptionSymptom),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Field access makes EF read and write the backing field directly and skip the
            // property accessors. The sentinel 0L marks an Id that is not yet set, so the value is
            // generated on insert. PropertySaveBehavior.Throw makes any change to Id after a save
            // raise an exception.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public |BindingFlags.NonPublic |BindingFlags.Instance |BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.Public |BindingFlags.NonPublic |BindingFlags.Instance |BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Both link columns are nullable, so a row may exist with no subscription or no
            // symptom.
            var subscriptionId = runtimeEntityType.AddProperty(
                "SubscriptionId",
                typeof(long?),
                propertyInfo: typeof(SRSubscriptionOption).GetProperty("SubscriptionId", BindingFlags.Public |BindingFlags.NonPublic |BindingFlags.Instance |BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRSubscriptionOption).GetField("<SubscriptionId>k__BackingField", BindingFlags.Public |BindingFlags.NonPublic |BindingFlags.Instance |BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var symptomId = runtimeEntityType.AddProperty(
                "SymptomId",
                typeof(long?),
                propertyInfo: typeof(SRSubscriptionSymptom).GetProperty("SymptomId", BindingFlags.Public |BindingFlags.NonPublic |BindingFlags.Instance |BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRSubscriptionSymptom).GetField("<SymptomId>k__BackingField", BindingFlags.Public |BindingFlags.NonPublic |BindingFlags.Instance |BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // SyncId and SyncStatus are read from fields declared on DataEntity, as Id is, rather
            // than on this entity.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public |BindingFlags.NonPublic |BindingFlags.Instance |BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.Public |BindingFlags.NonPublic |BindingFlags.Instance |BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public |BindingFlags.NonPublic |BindingFlags.Instance |BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.Public |BindingFlags.NonPublic |BindingFlags.Instance |BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // An enum value that converts to provider value 0 counts as unset, in the same way
            // that 0L does for Id.
            syncStatus.SetSentinelFromProviderValue(0);

            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // This non-unique index on SymptomId alone serves lookups by symptom. Lookups by
            // subscription can use the composite index below, which starts with SubscriptionId.
            var index = runtimeEntityType.AddIndex(
                new[] { symptomId });

            // At most one row may carry a given SyncId value.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // Makes each subscription and symptom pair unique, so the same symptom cannot be
            // linked twice to one subscription.
            var index1 = runtimeEntityType.AddIndex(
                new[] { subscriptionId, symptomId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// The principal type must already have a key on its Id property. Otherwise FindKey returns
        /// null, and the null-forgiving operator only hides the compiler warning. ClientNoAction
        /// means deleting a tracked subscription does not make EF delete these rows or set their
        /// SubscriptionId to null.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SubscriptionId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.ClientNoAction);

            // The dependent side gets a single Subscription reference, stored in the field named
            // subscription.
            declaringEntityType.AddNavigation("Subscription",
                runtimeForeignKey,
                onDependent: true,
                typeof(SRSubscription),
                propertyInfo: typeof(SRSubscriptionOption).GetProperty("Subscription", BindingFlags.Public |BindingFlags.NonPublic |BindingFlags.Instance |BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRSubscriptionOption).GetField("subscription", BindingFlags.Public |BindingFlags.NonPublic |BindingFlags.Instance |BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // The principal side gets the inverse collection, stored in the _symptoms field of
            // SRSubscription. Both navigations share one foreign key, so EF keeps them in step.
            principalEntityType.AddNavigation("Symptoms",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<SRSubscriptionSymptom>),
                propertyInfo: typeof(SRSubscription).GetProperty("Symptoms", BindingFlags.Public |BindingFlags.NonPublic |BindingFlags.Instance |BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRSubscription).GetField("_symptoms", BindingFlags.Public |BindingFlags.NonPublic |BindingFlags.Instance |BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Works like CreateForeignKey1, but for SymptomId. It adds only the dependent-side Symptom
        /// navigation, so Symptom has no collection pointing back to these rows.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SymptomId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.ClientNoAction);

            declaringEntityType.AddNavigation("Symptom",
                runtimeForeignKey,
                onDependent: true,
                typeof(Symptom),
                propertyInfo: typeof(SRSubscriptionSymptom).GetProperty("Symptom", BindingFlags.Public |BindingFlags.NonPublic |BindingFlags.Instance |BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRSubscriptionSymptom).GetField("symptom", BindingFlags.Public |BindingFlags.NonPublic |BindingFlags.Instance |BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Setting the function, SQL query and view annotations to null, with only a table name
        /// given, maps the entity to the SRSubscriptionSymptom table alone. A null schema leaves
        /// the table in the provider's default schema.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "SRSubscriptionSymptom");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
