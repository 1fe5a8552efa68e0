/*
 * Holds one choice-type custom-field value for a location, adding a Location link to the inherited
 * EavChoiceValue data and mapping that link.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class LocationAttributeChoice
        : EavChoiceValue
        , IEntityTypeConfiguration<LocationAttributeChoice>
    {
        private Location? location;
        public long? LocationId { get; set; }
        public Location? Location
        {
            get => location;
            set => SetProperty(ref location, value);
        }

        public void Configure(EntityTypeBuilder<LocationAttributeChoice> entity)
        {
            Configure<LocationAttributeChoice>(entity);

                // WithMany names ChoiceFields, so these rows fill that collection, and deleting
                // the location deletes its choice values.
                entity.HasOne(p => p.Location).WithMany(p => p.ChoiceFields).HasForeignKey(p => p.LocationId).OnDelete(DeleteBehavior.Cascade);
            entity.HasIndex(p => p.Uuid).IsUnique(true);
            // The non-unique index on (AttributeId, ValueId) serves queries that filter on both
            // columns.
            entity.HasIndex(p => new { p.AttributeId, p.ValueId});
        }
    }
}
