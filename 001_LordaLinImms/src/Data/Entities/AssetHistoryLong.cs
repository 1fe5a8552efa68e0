/*
 * Maps a long-valued row of an asset history entry for Entity Framework Core. Configure applies
 * the base mapping first, then adds a cascading link to the history record and two indexes.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class AssetHistoryLong : EavLong, IEntityTypeConfiguration<AssetHistoryLong>
    {
        public long? HistoryId { get; set; }
        private AssetHistory? _history;
        public AssetHistory? History
        {
            get => _history;
            set => SetProperty(ref _history, value);
        }

        public void Configure(EntityTypeBuilder<AssetHistoryLong> entity)
        {
            base.Configure(entity);

            entity.HasOne(p => p.History)
                .WithMany(p => p.LongFields)
                .HasForeignKey(p => p.HistoryId)
                .OnDelete(DeleteBehavior.Cascade);
            // Two rows with the same Uuid are rejected by the database.
            entity.HasIndex(p => p.Uuid).IsUnique();
            // Serves queries that filter on attribute and value together.
            entity.HasIndex(p => new { p.AttributeId, p.Value });
        }
    }
}
