/*
 * Abstract base for subscription rows that point at a BenchmarkTimeMetric. Derived types call this
 * Configure, which runs the SRSubscriptionOption configuration and then adds the metric
 * relationship and a unique index.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities
{
    public abstract class SRSubscriptionBenchmarkTimeMetric : SRSubscriptionOption
    {
        private BenchmarkTimeMetric _metric;

        public long? MetricId { get; set; }

        public BenchmarkTimeMetric Metric
        {
            get => _metric;
            set => SetProperty(ref _metric, value);
        }

        protected void Configure<T>(EntityTypeBuilder<T> entity)
            where T : SRSubscriptionBenchmarkTimeMetric
        {
            base.Configure<T>(entity);

          // Metric has no inverse collection; deleting a metric deletes every row that refers to
          // it.
          entity
              .HasOne(p => p.Metric)
              .WithMany()
              .HasForeignKey(p => p.MetricId)
              .OnDelete(DeleteBehavior.Cascade);

          // Linking the same metric twice to one subscription fails when saved.
          entity
            .HasIndex(p => new { p.SubscriptionId, p.MetricId })
            .IsUnique();
        }
    }
}
