/*
 * Holds one long custom-field value for a location, adding a Location link to the inherited
 * EavLong data and mapping it for EF.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class LocationAttributeLong
        : EavLong
        , IEntityTypeConfiguration<LocationAttributeLong>
    {
        private Location? location;
        public long? LocationId { get; set; }
        public Location? Location
        {
            get => location;
            set => SetProperty(ref location, value);
        }

        public void Configure(EntityTypeBuilder<LocationAttributeLong> entity)
        {
            Configure<LocationAttributeLong>(entity);

                // WithMany names LongFields, so these rows fill that collection, and deleting the
                // location cascades to them.
                entity.HasOne(p => p.Location).WithMany(p => p.LongFields).HasForeignKey(p => p.LocationId).OnDelete(DeleteBehavior.Cascade);
            entity.HasIndex(p => p.Uuid).IsUnique(true);
            // Non-unique index over attribute and value for queries that filter a long field by
            // its value.
            entity.HasIndex(p => new { p.AttributeId, p.Value });
        }
    }
}
