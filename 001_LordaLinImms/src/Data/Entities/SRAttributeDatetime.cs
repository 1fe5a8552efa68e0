/*
 * Stores a date and time field value for one SR record. EF Core ties it to the parent's TimeFields
 * and cascades deletes from the parent.
 */
using System.ComponentModel.DataAnnotations;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRAttributeDatetime : EavDatetime, IEntityTypeConfiguration<SRAttributeDatetime>
{
    SR? srValue;

    public long? SrId { get; set; }

    [BackingField(nameof(srValue))]
    public SR? Sr { get => srValue;
        set => SetProperty(ref srValue, value); }

    public void Configure(EntityTypeBuilder<SRAttributeDatetime> entity)
    {
        Configure<SRAttributeDatetime>(entity);

        entity.HasOne(p => p.Sr)
            .WithMany(p => p.TimeFields)
            .HasForeignKey(p => p.SrId)
            .OnDelete(DeleteBehavior.Cascade);

        entity
            .HasIndex(p => p.Uuid)
            .IsUnique();

        // Non-unique index on attribute and stored date, used when filtering records by one
        // field's time value.
        entity
            .HasIndex(p => new
            {
                p.AttributeId,
                p.Value,
            });
    }
}
