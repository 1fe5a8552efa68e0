/*
 * Maps a search row with one Name string, keyed by RowId; Match goes to a column named
 * "FTS_Drawing", so renaming the class renames that column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities.FTS;

public class FTS_Drawing : FTS_EntityBase,
    IEntityTypeConfiguration<FTS_Drawing>
{
    public string? Name { get; set; }

    public void Configure(EntityTypeBuilder<FTS_Drawing> entity)
    {
        entity.HasKey(fts => fts.RowId);
        entity.Property(fts => fts.Match).HasColumnName(nameof(FTS_Drawing));
    }
}
