/*
 * Maps a search row holding a file name for Entity Framework Core; Configure keys it by the
 * inherited RowId and stores the inherited Match under a column named for this type.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities.FTS
{
    public class FTS_WorkFormData : FTS_EntityBase, IEntityTypeConfiguration<FTS_WorkFormData> {
        public string FileName { get; set; }

        public void Configure(EntityTypeBuilder<FTS_WorkFormData> entity) {
            entity.HasKey(fts => fts.RowId);
            entity.Property(fts => fts.Match).HasColumnName("FTS_WorkFormData");
        }
    }
}
