/*
 * Maps a file-valued row of an asset history entry for Entity Framework Core. Configure applies
 * the base mapping first, then links each row to its attribute and to its history record, both
 * with cascading delete.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities
{
    public class AssetHistoryFile : EavFile, IEntityTypeConfiguration<AssetHistoryFile>
    {
        /// <summary>
        /// The property is stored in a column named AssetHistoryId.
        /// </summary>
        [Column("AssetHistoryId")]
        public long? HistoryId { get; set; }
        private AssetHistory? _history;
        public AssetHistory? History
        {
            get => _history;
            set => SetProperty(ref _history, value);
        }

        public void Configure(EntityTypeBuilder<AssetHistoryFile> entity)
        {
            base.Configure(entity);

            // The cast makes the relationship target AssetAttribute, whose HistoryFiles collection
            // holds these rows.
            entity.HasOne(p => (AssetAttribute)p.Attribute)
                .WithMany(p => p.HistoryFiles)
                .HasForeignKey(p => p.AttributeId)
                .OnDelete(DeleteBehavior.Cascade);
            entity.HasOne(p => p.History)
                .WithMany(p => p.FileFields)
                .HasForeignKey(p => p.HistoryId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
