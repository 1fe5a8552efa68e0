/*
 * Maps a string-valued row of an asset history entry for Entity Framework Core. Configure applies
 * the base mapping first, then adds a cascading link to the history record.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class AssetHistoryString : EavString, IEntityTypeConfiguration<AssetHistoryString>
    {
        public long? HistoryId { get; set; }
        private AssetHistory? _history;
        public AssetHistory? History
        {
            get => _history;
            set => SetProperty(ref _history, value);
        }

        public void Configure(EntityTypeBuilder<AssetHistoryString> entity)
        {
            base.Configure(entity);

            entity.HasOne(p => p.History)
                .WithMany(p => p.StringFields)
                .HasForeignKey(p => p.HistoryId)
                .OnDelete(DeleteBehavior.Cascade);
            // A repeated Uuid is rejected; unlike the long rows, no attribute-and-value index is
            // declared.
            entity.HasIndex(p => p.Uuid).IsUnique();
        }
    }
}
