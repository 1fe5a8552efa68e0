/*
 * Maps a search row holding a revision comment and file name for Entity Framework Core; Configure
 * keys it by the inherited RowId and stores the inherited Match under this type's own column name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities.FTS {
    public class FTS_WorkFormRevision : FTS_EntityBase, IEntityTypeConfiguration<FTS_WorkFormRevision> {

        public string Comment { get; set; }
        public string FileName { get; set; }

        public void Configure(EntityTypeBuilder<FTS_WorkFormRevision> entity) {
            entity.HasKey(fts => fts.RowId);
            entity.Property(fts => fts.Match).HasColumnName("FTS_WorkFormRevision");
        }
    }
}
