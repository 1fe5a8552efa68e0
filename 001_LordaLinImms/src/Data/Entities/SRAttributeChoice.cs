/*
 * Stores one choice value for an SR record. EF Core maps it to the parent's ChoiceFields, so
 * deleting the parent deletes these rows.
 */
using System.ComponentModel.DataAnnotations;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRAttributeChoice : EavChoiceValue, IEntityTypeConfiguration<SRAttributeChoice>
{
    SR? srValue;

    public long? SrId { get; set; }

    [BackingField(nameof(srValue))]
    public SR? Sr { get => srValue;
        set => SetProperty(ref srValue, value); }

    public void Configure(EntityTypeBuilder<SRAttributeChoice> entity)
    {
        Configure<SRAttributeChoice>(entity);

        entity.HasOne(p => p.Sr)
            .WithMany(p => p.ChoiceFields)
            .HasForeignKey(p => p.SrId)
            .OnDelete(DeleteBehavior.Cascade);

        // Every choice row must have a distinct Uuid.
        entity
            .HasIndex(p => p.Uuid)
            .IsUnique();

        // Non-unique index that speeds queries filtering by attribute and chosen value together.
        entity
            .HasIndex(p => new
            {
                p.AttributeId,
                p.ValueId,
            });
    }
}
