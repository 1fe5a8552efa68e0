/*
 * Maps a search row whose only own text is the inherited Value, keyed by RowId; Match goes to a
 * column named "FTS_AssetAttributeDouble", so renaming the class renames that column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities.FTS;

public class FTS_AssetAttributeDouble : FTS_EavAttributeBase,
    IEntityTypeConfiguration<FTS_AssetAttributeDouble>
{
    public void Configure(EntityTypeBuilder<FTS_AssetAttributeDouble> entity)
    {
        entity.HasKey(fts => fts.RowId);
        entity.Property(fts => fts.Match).HasColumnName(nameof(FTS_AssetAttributeDouble));
    }
}
