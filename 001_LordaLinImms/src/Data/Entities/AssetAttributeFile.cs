/*
 * Maps a file attribute value that belongs to one asset. Configure applies the inherited value
 * mapping and links the row to its asset, adding no indexes.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ReactiveUI;

namespace LordaLin.Imms.Data.Entities
{
    public class AssetAttributeFile : EavFile, IEntityTypeConfiguration<AssetAttributeFile>
    {
        private Asset? asset;
        public long? AssetId { get; set; }
        public Asset? Asset { get => asset; set => SetProperty(ref asset, value); }

        public void Configure(EntityTypeBuilder<AssetAttributeFile> entity)
        {
            Configure<AssetAttributeFile>(entity);
            // Deleting an asset deletes its file values; AssetId is nullable, so a file row may
            // have no asset.
            entity
                .HasOne(p => p.Asset)
                .WithMany(p => p.FileFields)
                .HasForeignKey(p => p.AssetId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
