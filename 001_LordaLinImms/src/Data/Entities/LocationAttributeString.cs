/*
 * Holds one string custom-field value for a location, adding a Location link to the inherited
 * EavString data and mapping it for EF.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class LocationAttributeString
        : EavString
        , IEntityTypeConfiguration<LocationAttributeString>
    {
        private Location? location;
        public long? LocationId { get; set; }
        public Location? Location
        {
            get => location;
            set => SetProperty(ref location, value);
        }

        public void Configure(EntityTypeBuilder<LocationAttributeString> entity)
        {
            Configure<LocationAttributeString>(entity);

                // WithMany names StringFields, so these rows fill that collection, and deleting
                // the location cascades to them.
                entity.HasOne(p => p.Location).WithMany(p => p.StringFields).HasForeignKey(p => p.LocationId).OnDelete(DeleteBehavior.Cascade);
            // Only Uuid is indexed here, with no attribute-value index like the numeric and
            // datetime types have.
            entity.HasIndex(p => p.Uuid).IsUnique(true);
        }
    }
}
