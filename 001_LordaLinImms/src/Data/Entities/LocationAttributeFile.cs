/*
 * Holds one file custom-field value for a location, linking the inherited EavFile data to a
 * Location through a nullable LocationId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class LocationAttributeFile
        : EavFile
        , IEntityTypeConfiguration<LocationAttributeFile>
    {
        private Location? location;
        public long? LocationId { get; set; }
        public Location? Location
        {
            get => location;
            set => SetProperty(ref location, value);
        }

        public void Configure(EntityTypeBuilder<LocationAttributeFile> entity)
        {
            Configure<LocationAttributeFile>(entity);

                // WithMany names FileFields, so these rows fill that collection; no index is added
                // here beyond the inherited mapping.
                entity.HasOne(p => p.Location).WithMany(p => p.FileFields).HasForeignKey(p => p.LocationId).OnDelete(DeleteBehavior.Cascade);
        }
    }
}
