/*
 * Registers the SRSubscriptionAtRiskMetric entity in an EF Core runtime model with its own primary
 * key, five columns, three indexes and two optional many-to-one links: to BenchmarkTimeMetric
 * through MetricId and to SRSubscription through SubscriptionId. Its columns are reflected from
 * the classes that declare them (DataEntity, SRSubscriptionOption and
 * SRSubscriptionBenchmarkTimeMetric). Create must run before both CreateForeignKey methods, which
 * look up MetricId and SubscriptionId by name. Each principal type must already carry its key on
 * Id. CreateAnnotations maps the type to its table.
 */
using System.Collections.Generic;
using System.Reflection;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class SRSubscriptionAtRiskMetricEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // No discriminator is given here. The counts match what this class adds, and the two
            // navigations it counts are Metric and Subscription.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRSubscriptionAtRiskMetric",
                typeof(SRSubscriptionAtRiskMetric),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // DeclaredOnly lookups find only members on the class that declares them, hence
            // DataEntity here. The database generates Id on insert while it still holds the
            // sentinel 0. A nonzero Id set before saving is sent as given, and changing Id after
            // it is saved throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Nullable, so a row may exist without a metric. Like SubscriptionId below, it is
            // reflected from the class that declares it.
            var metricId = runtimeEntityType.AddProperty(
                "MetricId",
                typeof(long?),
                propertyInfo: typeof(SRSubscriptionBenchmarkTimeMetric).GetProperty("MetricId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRSubscriptionBenchmarkTimeMetric).GetField("<MetricId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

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
            // The sentinel is whatever enum value the provider value 0 converts to, so EF treats
            // that status as the unset default rather than as an explicit value.
            syncStatus.SetSentinelFromProviderValue(0);

            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // This index is non-unique and separate from the composite index below, whose leading
            // column is SubscriptionId. It gives lookups and cascades by MetricId alone an index
            // of their own.
            runtimeEntityType.AddIndex(
                new[] { metricId });

            // Unique, so two rows cannot carry the same SyncId.
            runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // A subscription may list a given metric only once. Saving a second row with
            // SubscriptionId 7 and MetricId 3 beside an existing (7, 3) fails the unique index,
            // while (7, 4) or (8, 3) are accepted.
            runtimeEntityType.AddIndex(
                new[] { subscriptionId, metricId },
                unique: true);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // With cascade delete, deleting a BenchmarkTimeMetric also deletes every at-risk row
            // that references it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("MetricId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // Only the dependent-side Metric navigation is added, so BenchmarkTimeMetric has no
            // inverse collection and the link is navigable from this side only.
            var metric = declaringEntityType.AddNavigation("Metric",
                runtimeForeignKey,
                onDependent: true,
                typeof(BenchmarkTimeMetric),
                propertyInfo: typeof(SRSubscriptionBenchmarkTimeMetric).GetProperty("Metric", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRSubscriptionBenchmarkTimeMetric).GetField("_metric", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // With cascade delete, removing an SRSubscription also removes its at-risk metric
            // rows.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SubscriptionId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            var subscription = declaringEntityType.AddNavigation("Subscription",
                runtimeForeignKey,
                onDependent: true,
                typeof(SRSubscription),
                propertyInfo: typeof(SRSubscriptionOption).GetProperty("Subscription", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRSubscriptionOption).GetField("subscription", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // The inverse AtRiskMetrics collection is added to SRSubscription's entity type,
            // backed by its _atRiskMetrics field, so a subscription can load its at-risk rows.
            var atRiskMetrics = principalEntityType.AddNavigation("AtRiskMetrics",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<SRSubscriptionAtRiskMetric>),
                propertyInfo: typeof(SRSubscription).GetProperty("AtRiskMetrics", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRSubscription).GetField("_atRiskMetrics", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name equals the class name. The null entries leave schema, function, SQL
            // query and view mappings unset.
            runtimeEntityType.AddAnnotation("Relational:TableName", "SRSubscriptionAtRiskMetric");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
