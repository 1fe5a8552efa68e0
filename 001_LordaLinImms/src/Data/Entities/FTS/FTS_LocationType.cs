/*
 * Maps a search row holding a location type name for Entity Framework Core, keyed by the inherited
 * RowId, with the inherited Match stored under a column named for this type.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities.FTS {
    public class FTS_LocationType : FTS_EntityBase, IEntityTypeConfiguration<FTS_LocationType> {
        public string Name { get; set; }

        public void Configure(EntityTypeBuilder<FTS_LocationType> entity) {
            entity.HasKey(fts => fts.RowId);
            entity.Property(fts => fts.Match).HasColumnName("FTS_LocationType");
        }
    }
}
