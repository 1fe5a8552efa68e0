/*
 * Stores a text field value for one SR record. EF Core ties it to the parent's StringFields, and
 * deleting the parent removes it.
 */
using System.ComponentModel.DataAnnotations;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRAttributeString : EavString, IEntityTypeConfiguration<SRAttributeString>
{
    SR? srValue;

    public long? SrId { get; set; }

    [BackingField(nameof(srValue))]
    public SR? Sr { get => srValue;
        set => SetProperty(ref srValue, value); }

    public void Configure(EntityTypeBuilder<SRAttributeString> entity)
    {
        Configure<SRAttributeString>(entity);

        entity.HasOne(p => p.Sr)
            .WithMany(p => p.StringFields)
            .HasForeignKey(p => p.SrId)
            .OnDelete(DeleteBehavior.Cascade);

        // Only the Uuid is indexed. Text values get no attribute-value index, unlike the long,
        // double and datetime rows.
        entity
            .HasIndex(p => p.Uuid)
            .IsUnique();
    }
}
