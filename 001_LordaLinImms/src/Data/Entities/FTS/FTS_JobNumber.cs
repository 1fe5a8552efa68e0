/*
 * Maps a search row holding a composite job number for Entity Framework Core, keying it by the
 * inherited RowId and storing the inherited Match under its own column name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities.FTS {
    public class FTS_JobNumber : FTS_EntityBase, IEntityTypeConfiguration<FTS_JobNumber> {
        public string CompositeJobNumber { get; set; }

        public void Configure(EntityTypeBuilder<FTS_JobNumber> entity) {
            entity.HasKey(fts => fts.RowId);
            entity.Property(fts => fts.Match).HasColumnName("FTS_JobNumber");
        }
    }
}
