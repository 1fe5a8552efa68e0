/*
 * Maps a past-due metric row by reusing the base time-metric mapping. It then ties the inherited
 * Subscription link to that subscription's PastDueMetrics collection, with no client-side delete
 * handling.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRSubscriptionPastDueMetric : SRSubscriptionBenchmarkTimeMetric, IEntityTypeConfiguration<SRSubscriptionPastDueMetric>
{
    public void Configure(EntityTypeBuilder<SRSubscriptionPastDueMetric> entity)
    {
        base.Configure(entity);
        entity.HasOne(p => p.Subscription).WithMany(p => p.PastDueMetrics).HasForeignKey(p => p.SubscriptionId).OnDelete(DeleteBehavior.ClientNoAction);
    }
}
