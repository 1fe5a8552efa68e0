/*
 * Links one subscription to one Location through its Locations collection. Cascading deletes from
 * both sides remove the link, and a unique index keeps each pair single.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class SRSubscriptionLocation : SRSubscriptionOption, 
        IEntityTypeConfiguration<SRSubscriptionLocation>
    {
        private Location _location;

        public long? LocationId { get; set; }

        public Location Location
        {
            get => _location;
            set => SetProperty(ref _location, value);
        }

        public void Configure(EntityTypeBuilder<SRSubscriptionLocation> entity)
        {
            Configure<SRSubscriptionLocation>(entity);

          entity
            .HasOne(p => p.Subscription)
            .WithMany(p => p.Locations)
            .HasForeignKey(p => p.SubscriptionId)
            .OnDelete(DeleteBehavior.Cascade);

          // Location keeps no collection of these rows; deleting a location deletes every link row
          // that points at it.
          entity
              .HasOne(p => p.Location)
              .WithMany()
              .HasForeignKey(p => p.LocationId)
              .OnDelete(DeleteBehavior.Cascade);

          // A given location can be attached to one subscription only once.
          entity
            .HasIndex(p => new { p.SubscriptionId, p.LocationId })
            .IsUnique();
        }
    }
}
