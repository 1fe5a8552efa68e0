/*
 * Maps a search row holding a work form name and description for Entity Framework Core; Configure
 * keys it by the inherited RowId and gives the inherited Match its own column name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities.FTS {
    public class FTS_WorkForm : FTS_EntityBase, IEntityTypeConfiguration<FTS_WorkForm> {
        public string Name { get; set; }
        public string Description { get; set; }

        public void Configure(EntityTypeBuilder<FTS_WorkForm> entity) {
            entity.HasKey(fts => fts.RowId);
            entity.Property(fts => fts.Match).HasColumnName("FTS_WorkForm");
        }
    }
}
