/*
 * Maps a search row with one FileName string, keyed by RowId; Match goes to a column named
 * "FTS_EavFile", so renaming the class renames that column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities.FTS;

public class FTS_EavFile : FTS_EntityBase,
    IEntityTypeConfiguration<FTS_EavFile>
{
    public string? FileName { get; set; }

    public void Configure(EntityTypeBuilder<FTS_EavFile> entity)
    {
        entity.HasKey(fts => fts.RowId);
        entity.Property(fts => fts.Match).HasColumnName(nameof(FTS_EavFile));
    }
}
