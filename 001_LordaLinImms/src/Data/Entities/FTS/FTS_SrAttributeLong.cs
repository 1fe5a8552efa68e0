/*
 * Maps a search row adding no fields to FTS_EavAttributeBase for Entity Framework Core; it is
 * keyed by inherited RowId and Match gets this type's column name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities.FTS {
    public class FTS_SrAttributeLong : FTS_EavAttributeBase, IEntityTypeConfiguration<FTS_SrAttributeLong> {
        public void Configure(EntityTypeBuilder<FTS_SrAttributeLong> entity) {
            entity.HasKey(fts => fts.RowId);
            entity.Property(fts => fts.Match).HasColumnName("FTS_SrAttributeLong");
        }
    }
}
