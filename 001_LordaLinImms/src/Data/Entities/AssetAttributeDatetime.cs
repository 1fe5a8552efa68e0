/*
 * Maps a date-and-time attribute value that belongs to one asset. Configure applies the inherited
 * value mapping, links the row to its asset and indexes it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ReactiveUI;

namespace LordaLin.Imms.Data.Entities
{
    public class AssetAttributeDatetime : EavDatetime, IEntityTypeConfiguration<AssetAttributeDatetime>
    {
        private Asset? asset;
        public long? AssetId { get; set; }
        public Asset? Asset { get => asset; set => SetProperty(ref asset, value); }

        public void Configure(EntityTypeBuilder<AssetAttributeDatetime> entity)
        {
            Configure<AssetAttributeDatetime>(entity);
            // Deleting an asset deletes its date values; a null AssetId leaves the row with no
            // owner.
            entity
                .HasOne(p => p.Asset)
                .WithMany(p => p.TimeFields)
                .HasForeignKey(p => p.AssetId)
                .OnDelete(DeleteBehavior.Cascade);
            // No two date rows may share a Uuid.
            entity
                .HasIndex(p => p.Uuid)
                .IsUnique();
            // Lets queries filter a date attribute by value or range through an index that starts
            // with AttributeId.
            entity
                .HasIndex(p => new { p.AttributeId, p.Value });
        }
    }
}
