/*
 * Maps a search row with Name and ClearName strings, keyed by RowId; Configure points Match at a
 * column named "FTS_AssetModel" through nameof, which ties the column to the class name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities.FTS;

public class FTS_AssetModel : FTS_EntityBase,
    IEntityTypeConfiguration<FTS_AssetModel>
{
    public string? Name { get; set; }
    public string? ClearName { get; set; }

    public void Configure(EntityTypeBuilder<FTS_AssetModel> entity)
    {
        entity.HasKey(fts => fts.RowId);
        entity.Property(fts => fts.Match).HasColumnName(nameof(FTS_AssetModel));
    }
}
