/*
 * Maps an asset-specific deployment update that can point to an asset history entry and exposes
 * the inherited state update as the asset record type.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Data.Entities
{
    public class AssetUpdate : DeploymentUpdate, IEntityTypeConfiguration<AssetUpdate>
    {
        private AssetHistory history;

        /// <summary>
        /// The key is stored in a column named AssetUpdate_HistoryId instead of HistoryId.
        /// </summary>
        [Column(nameof(AssetUpdate) + "_" + nameof(HistoryId))]
        public long? HistoryId { get; set; }
        
        public AssetHistory History { get => history; set => SetProperty(ref history, value); }

        /// <summary>
        /// The as cast makes this return null when the base holds a state update of another type;
        /// setting passes the value straight to the base.
        /// </summary>
        public new AssetStateUpdateRecord StateUpdate { get => base.StateUpdate as AssetStateUpdateRecord; set => base.StateUpdate = value; }

        public void Configure(EntityTypeBuilder<AssetUpdate> entity)
        {
            base.Configure(entity);
            
            // Deleting the history entry sets HistoryId to null and keeps the update.
            entity.HasOne(p => p.History)
                .WithMany()
                .HasForeignKey(p => p.HistoryId)
                .OnDelete(DeleteBehavior.SetNull);

        }
    }
}
