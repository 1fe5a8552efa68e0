/*
 * Maps a choice value that belongs to an EAV attribute and can be disabled, along with the filter
 * rows that restrict it.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Data.Entities
{
    public class AttributeChoice : Choice, ICanBeDisabled, IEntityTypeConfiguration<AttributeChoice>
    {

        private EavAttribute attribute;

        private bool disabled;
        private ICollection<AttributeChoiceFilter> filterBy;

        public long? AttributeId { get; set; }
        
        /// <summary>
        /// Left out of JSON, like FilterBy, so serializing a choice does not walk back into its
        /// attribute or its filter rows.
        /// </summary>
        [JsonIgnore]
        public EavAttribute Attribute { get => attribute; set => SetProperty(ref attribute, value); }
        
        public bool Disabled { get => disabled; set => SetProperty(ref disabled, value); }

        /// <summary>
        /// These are the filter rows in which this choice is the one being filtered, paired with
        /// AttributeChoiceFilter.Filtered.
        /// </summary>
        [JsonIgnore]
        [InverseProperty(nameof(AttributeChoiceFilter.Filtered))]
        public ICollection<AttributeChoiceFilter> FilterBy { get => filterBy; set => SetProperty(ref filterBy, value); }

        public void Configure(EntityTypeBuilder<AttributeChoice> entity)
        {
            base.Configure(entity);

            // Deleting an attribute deletes all of its choices.
            entity.HasOne(p => p.Attribute)
                .WithMany(p => p.ChoiceValues)
                .HasForeignKey(p => p.AttributeId)
                .OnDelete(DeleteBehavior.Cascade);

            entity.HasIndex(p => p.Uuid)
              .IsUnique();

            // These indexes are not unique, so several choices of one attribute may share a
            // Magnitude or a Value.
            entity.HasIndex(p => new { p.AttributeId, p.Magnitude });

            entity.HasIndex(p => new { p.AttributeId, p.Value });

        }
    }
}
