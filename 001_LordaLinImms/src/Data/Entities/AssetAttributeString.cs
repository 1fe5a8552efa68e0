/*
 * Maps a text attribute value that belongs to one asset. Configure applies the inherited value
 * mapping, links the row to its asset and makes Uuid unique.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ReactiveUI;

namespace LordaLin.Imms.Data.Entities
{
    public class AssetAttributeString : EavString, IEntityTypeConfiguration<AssetAttributeString>
    {
        private Asset? asset;
        public long? AssetId { get; set; }
        public Asset? Asset { get => asset; set => SetProperty(ref asset, value); }

        public void Configure(EntityTypeBuilder<AssetAttributeString> entity)
        {
            Configure<AssetAttributeString>(entity);
            // Deleting an asset deletes its string values; AssetId is nullable, so a row may have
            // no asset.
            entity
                .HasOne(p => p.Asset)
                .WithMany(p => p.StringFields)
                .HasForeignKey(p => p.AssetId)
                .OnDelete(DeleteBehavior.Cascade);
            // Only Uuid is indexed; lookups by string value get no index from this mapping.
            entity
                .HasIndex(p => p.Uuid)
                .IsUnique();
        }
    }
}
