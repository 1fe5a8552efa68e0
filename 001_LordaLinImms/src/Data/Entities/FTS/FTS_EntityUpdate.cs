/*
 * Maps a search row with one Description string, keyed by RowId; Match goes to a column named
 * "FTS_EntityUpdate", so renaming the class renames that column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities.FTS;

public class FTS_EntityUpdate : FTS_EntityBase,
    IEntityTypeConfiguration<FTS_EntityUpdate>
{
    public string? Description { get; set; }

    public void Configure(EntityTypeBuilder<FTS_EntityUpdate> entity)
    {
        entity.HasKey(fts => fts.RowId);
        entity.Property(fts => fts.Match).HasColumnName(nameof(FTS_EntityUpdate));
    }
}
