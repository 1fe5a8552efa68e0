/*
 * Stores a file field for one SR record. EF Core links it to the parent's FileFields and cascades
 * deletes from the parent. Unlike the typed value rows nearby, no Uuid or value index is declared
 * here.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRAttributeFile : EavFile, IEntityTypeConfiguration<SRAttributeFile>
{
    SR? srValue;

    public long? SrId { get; set; }

    [BackingField(nameof(srValue))]
    public SR? Sr { get => srValue;
        set => SetProperty(ref srValue, value); }

    public void Configure(EntityTypeBuilder<SRAttributeFile> entity)
    {
        Configure<SRAttributeFile>(entity);

        entity.HasOne(p => p.Sr)
            .WithMany(p => p.FileFields)
            .HasForeignKey(p => p.SrId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
