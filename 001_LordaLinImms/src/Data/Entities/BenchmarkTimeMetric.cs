/*
 * Holds a named, described metric of one metric type that can be disabled, and maps it with Entity
 * Framework Core. Each setter routes through SetProperty with its property name, and Configure
 * applies the shared base mapping before adding the type-specific rules.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities {

    /// <summary>
    /// Represents a named, describable benchmark time metric of a given metric type.
    /// </summary>
    /// <seealso cref="IEntityTypeConfiguration{BenchmarkTimeMetric}" />
    public class BenchmarkTimeMetric : EntityWithId, INamed, IDescribed, ICanBeDisabled, IEntityTypeConfiguration<BenchmarkTimeMetric> {
        private string description;
        private bool disabled;
        private string name;
        private MetricType? type;

        [System.ComponentModel.DataAnnotations.MaxLength(8000)]
        public string Description
        {
            get => description;
            set => SetProperty(ref description, value, "Description");
        }

        public bool Disabled
        {
            get => disabled;
            set => SetProperty(ref disabled, value, "Disabled");
        }

        [System.ComponentModel.DataAnnotations.MaxLength(1000)]
        public string Name
        {
            get => name;
            set => SetProperty(ref name, value, "Name");
        }

        public MetricType? Type
        {
            get => type;
            set => SetProperty(ref type, value, "Type");
        }

        public void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<BenchmarkTimeMetric> entity) {
            // Runs the shared base mapping first so the settings below are layered on top of it.
            this.Configure<BenchmarkTimeMetric>(entity);
            // Stores the enum as its member name, so renaming a MetricType member leaves existing
            // rows holding the old text.
            entity.Property(x => x.Type).HasConversion<string>();
            // A second row saved with an already used Type value is rejected by the database.
            entity.HasIndex(i => i.Type).IsUnique();
        }
    }
}
