using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities {

    /// <summary>
    /// Represents a billable labor entity linked to a labor activity, storing the labor category, description, duration, and hourly rate.
    /// Includes metadata for categorization, support for entity configuration, and database index definitions in Entity Framework Core.
    /// </summary>
    public class BillableLabor : EntityWithId, IHasUUID, IDescribed, ICanBeDisabled, IEntityTypeConfiguration<BillableLabor> {
        private LaborCategory category;
        private string description;
        private bool disabled;
        private int? duration;
        private Price hourlyRate;
        private RateTerm? rate;
        private ImmsEntityUpdate update;
        private string uuid;
        private Activity activity;

        /// <summary>
        /// Gets/sets ID of category, this is not null under proper usage.
        /// </summary>
        public long? CategoryId { get; set; }

        public LaborCategory Category
        {
            get => category;
            set => SetProperty(ref category, value, "Category");
        }

        [MaxLength(8000)]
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

        public int? Duration
        {
            get => duration;
            set => SetProperty(ref duration, value, "Duration");
        }

        public Price HourlyRate
        {
            get => hourlyRate;
            set => SetProperty(ref hourlyRate, value, "HourlyRate");
        }

        /// <summary>
        /// Gets/sets rate term, hour, day or week.
        /// </summary>
        public RateTerm? Rate
        {
            get => rate;
            set => SetProperty(ref rate, value, "Rate");
        }

        public long? UpdateId { get; set; }

        public ImmsEntityUpdate Update
        {
            get => update;
            set => SetProperty(ref update, value, "Update");
        }

        [MaxLength(36)]
        public string Uuid
        {
            get => uuid;
            set => SetProperty(ref uuid, value, "Uuid");
        }

        /// <summary>
        /// Gets/sets navigational activity property.
        /// </summary>
        public Activity Activity
        {
            get => activity;
            set => SetProperty(ref activity, value, "Activity");
        }

        /// <summary>
        /// Configures the entity type <see cref="BillableLabor"/> within the given entity type builder,
        /// including its properties, relationships, and indexes.
        /// </summary>
        /// <param name="entity">The entity type builder used to configure the <see cref="BillableLabor"/> entity.</param>
        public void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<BillableLabor> entity) {
            // Base configuration runs first; the rules below extend it.
            this.Configure<BillableLabor>(entity);
            entity.HasIndex(i => i.Uuid).IsUnique();
            // The rate term is stored by enum name, so renaming RateTerm members breaks reading
            // existing rows.
            entity.Property(x => x.Rate).HasConversion<string>();

            // HourlyRate is an owned value, stored in this entity's table rather than in its own,
            // and Price.Configure sets up its columns. It has no identity of its own and cannot be
            // shared between entries.
            Price.Configure(entity: entity.OwnsOne(x => x.HourlyRate));
            // Deleting a labor category nulls CategoryId instead of removing billable entries, so
            // the "not null under proper usage" rule can be broken by a category delete.
            entity.HasOne(x => x.Category).WithMany().HasForeignKey(x => x.CategoryId).OnDelete(DeleteBehavior.SetNull);
            // Entries hang off an update record; deleting that update keeps the entries but
            // detaches them.
            entity.HasOne(x => x.Update).WithMany(x => x.BillableLaborEntries).HasForeignKey(x => x.UpdateId).OnDelete(DeleteBehavior.SetNull);
        }
    }
}
