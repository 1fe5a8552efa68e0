/*
 * Maps a search row with one Name string, keyed by RowId; Match goes to a column named
 * "FTS_DrawingSet", so renaming the class renames that column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities.FTS;

public class FTS_DrawingSet : FTS_EntityBase,
    IEntityTypeConfiguration<FTS_DrawingSet>
{
    public string? Name { get; set; }

    public void Configure(EntityTypeBuilder<FTS_DrawingSet> entity)
    {
        entity.HasKey(fts => fts.RowId);
        entity.Property(fts => fts.Match).HasColumnName(nameof(FTS_DrawingSet));
    }
}
