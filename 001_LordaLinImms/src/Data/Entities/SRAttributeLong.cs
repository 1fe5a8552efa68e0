/*
 * Stores an integer field value for one SR record. EF Core ties it to the parent's LongFields and
 * cascades deletes from the parent.
 */
using System.ComponentModel.DataAnnotations;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRAttributeLong : EavLong, IEntityTypeConfiguration<SRAttributeLong>
{
    SR? srValue;

    public long? SrId { get; set; }

    [BackingField(nameof(srValue))]
    public SR? Sr { get => srValue;
        set => SetProperty(ref srValue, value); }

    public void Configure(EntityTypeBuilder<SRAttributeLong> entity)
    {
        Configure<SRAttributeLong>(entity);

        entity.HasOne(p => p.Sr)
            .WithMany(p => p.LongFields)
            .HasForeignKey(p => p.SrId)
            .OnDelete(DeleteBehavior.Cascade);

        entity
            .HasIndex(p => p.Uuid)
            .IsUnique();

        // Non-unique index on attribute and integer, used when filtering records by one field's
        // numeric value.
        entity
            .HasIndex(p => new
            {
                p.AttributeId,
                p.Value,
            });
    }
}
