/*
 * Maps a search row holding a name, number and external number for Entity Framework Core;
 * Configure keys it by the inherited RowId and renames the column behind the inherited Match
 * property.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities.FTS {
    public class FTS_SR : FTS_EntityBase, IEntityTypeConfiguration<FTS_SR> {
        public string Name { get; set; }
        public string Number { get; set; }
        public string ExternalNumber { get; set; }

        public void Configure(EntityTypeBuilder<FTS_SR> entity) {
            entity.HasKey(fts => fts.RowId);
            entity.Property(fts => fts.Match).HasColumnName("FTS_SR");
        }
    }
}
