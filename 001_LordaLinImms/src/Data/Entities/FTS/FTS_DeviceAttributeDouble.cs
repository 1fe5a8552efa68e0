/*
 * Maps a search row holding the inherited Value, keyed by RowId; Match goes to a column named
 * "FTS_DeviceAttributeDouble", so renaming the class renames that column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities.FTS;

public class FTS_DeviceAttributeDouble : FTS_EavAttributeBase,
    IEntityTypeConfiguration<FTS_DeviceAttributeDouble>
{
    public void Configure(EntityTypeBuilder<FTS_DeviceAttributeDouble> entity)
    {
        entity.HasKey(fts => fts.RowId);
        entity.Property(fts => fts.Match).HasColumnName(nameof(FTS_DeviceAttributeDouble));
    }
}
