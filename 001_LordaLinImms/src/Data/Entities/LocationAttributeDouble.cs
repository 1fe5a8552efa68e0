/*
 * Holds one double custom-field value for a location, adding a Location link to the inherited
 * EavDouble data and mapping it for EF.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class LocationAttributeDouble
        : EavDouble
        , IEntityTypeConfiguration<LocationAttributeDouble>
    {
        private Location? location;
        public long? LocationId { get; set; }
        public Location? Location
        {
            get => location;
            set => SetProperty(ref location, value);
        }

        public void Configure(EntityTypeBuilder<LocationAttributeDouble> entity)
        {
            Configure<LocationAttributeDouble>(entity);

                // WithMany names DoubleFields, so these rows fill that collection, and deleting
                // the location cascades to them.
                entity.HasOne(p => p.Location).WithMany(p => p.DoubleFields).HasForeignKey(p => p.LocationId).OnDelete(DeleteBehavior.Cascade);
            entity.HasIndex(p => p.Uuid).IsUnique(true);
            // Non-unique index over attribute and value for queries that compare a numeric field's
            // value.
            entity.HasIndex(p => new { p.AttributeId, p.Value });
        }
    }
}
