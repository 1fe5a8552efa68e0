/*
 * Maps a search row that adds no fields beyond FTS_EavAttributeBase for Entity Framework Core,
 * keyed by the inherited RowId, with Match stored under this type's own column name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities.FTS {
    public class FTS_SrAttributeDouble : FTS_EavAttributeBase, IEntityTypeConfiguration<FTS_SrAttributeDouble> {
        public void Configure(EntityTypeBuilder<FTS_SrAttributeDouble> entity) {
            entity.HasKey(fts => fts.RowId);
            entity.Property(fts => fts.Match).HasColumnName("FTS_SrAttributeDouble");
        }
    }
}
