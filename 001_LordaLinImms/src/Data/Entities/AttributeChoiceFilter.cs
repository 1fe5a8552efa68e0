/*
 * Maps a directed pair of attribute choices, in which the FilterBy choice restricts the Filtered
 * choice.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

#pragma warning disable CS1591

namespace LordaLin.Imms.Data.Entities
{
    public class AttributeChoiceFilter : EntityWithId, IEntityTypeConfiguration<AttributeChoiceFilter>
    {
        private AttributeChoice filterBy;

        private AttributeChoice filtered;

        /// <summary>
        /// Although the type is nullable, Required makes Entity Framework store the column as not
        /// null; the same holds for FilteredId.
        /// </summary>
        [Required]
        public long? FilterById { get; set; }
        
        public AttributeChoice FilterBy { get => filterBy; set => SetProperty(ref filterBy, value); }

        [Required]
        public long? FilteredId { get; set; }
        
        public AttributeChoice Filtered { get => filtered; set => SetProperty(ref filtered, value); }

        public void Configure(EntityTypeBuilder<AttributeChoiceFilter> entity)
        {
            base.Configure(entity);

            // Deleting either choice deletes the pair; only the Filtered side has an inverse
            // collection on AttributeChoice.
            entity.HasOne(p => p.FilterBy)
                .WithMany()
                .HasForeignKey(p => p.FilterById)
                .OnDelete(DeleteBehavior.Cascade);

            entity.HasOne(p => p.Filtered)
                .WithMany(p => p.FilterBy)
                .HasForeignKey(p => p.FilteredId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
