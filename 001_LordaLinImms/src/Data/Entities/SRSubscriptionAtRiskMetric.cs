/*
 * Links one subscription to one benchmark time metric as an entry in AtRiskMetrics, reusing the
 * metric key and unique pair index from its base class.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class SRSubscriptionAtRiskMetric : SRSubscriptionBenchmarkTimeMetric, 
        IEntityTypeConfiguration<SRSubscriptionAtRiskMetric>
    {
        public void Configure(EntityTypeBuilder<SRSubscriptionAtRiskMetric> entity)
        {
            Configure<SRSubscriptionAtRiskMetric>(entity);

          // Deleting the subscription deletes its at-risk metric rows.
          entity
            .HasOne(p => p.Subscription)
            .WithMany(p => p.AtRiskMetrics)
            .HasForeignKey(p => p.SubscriptionId)
            .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
