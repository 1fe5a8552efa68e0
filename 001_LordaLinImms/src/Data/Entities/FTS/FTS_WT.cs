/*
 * Maps a search row holding a name and number for Entity Framework Core; Configure keys it by the
 * inherited RowId and gives the inherited Match its own column name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities.FTS {
    public class FTS_WT : FTS_EntityBase, IEntityTypeConfiguration<FTS_WT> {
        public string Name { get; set; }
        public string Number { get; set; }
        public void Configure(EntityTypeBuilder<FTS_WT> entity) {
            entity.HasKey(fts => fts.RowId);
            entity.Property(fts => fts.Match).HasColumnName("FTS_WT");
        }
    }
}
