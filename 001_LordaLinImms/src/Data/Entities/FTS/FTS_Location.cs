/*
 * Maps a search row holding a location name and description for Entity Framework Core; Configure
 * keys it by the inherited RowId and gives the inherited Match its own column name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities.FTS {
    public class FTS_Location : FTS_EntityBase, IEntityTypeConfiguration<FTS_Location> {
        public string Name { get; set; }
        public string Description { get; set; }

        public void Configure(EntityTypeBuilder<FTS_Location> entity) {
            entity.HasKey(fts => fts.RowId);
            entity.Property(fts => fts.Match).HasColumnName("FTS_Location");
        }
    }
}
