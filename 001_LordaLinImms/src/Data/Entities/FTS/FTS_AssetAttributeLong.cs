/*
 * Maps a search row holding the inherited Value, keyed by RowId; Match goes to a column named
 * "FTS_AssetAttributeLong", so renaming the class renames that column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities.FTS;

public class FTS_AssetAttributeLong : FTS_EavAttributeBase,
    IEntityTypeConfiguration<FTS_AssetAttributeLong>
{
    public void Configure(EntityTypeBuilder<FTS_AssetAttributeLong> entity)
    {
        entity.HasKey(fts => fts.RowId);
        entity.Property(fts => fts.Match).HasColumnName(nameof(FTS_AssetAttributeLong));
    }
}
