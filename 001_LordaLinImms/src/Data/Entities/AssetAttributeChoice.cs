/*
 * Maps a choice-type attribute value that belongs to one asset. Configure applies the inherited
 * value mapping, then ties each row to its asset and adds two indexes.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ReactiveUI;

namespace LordaLin.Imms.Data.Entities
{
    public class AssetAttributeChoice : EavChoiceValue, IEntityTypeConfiguration<AssetAttributeChoice>
    {
        private Asset? asset;
        public long? AssetId { get; set; }
        public Asset? Asset { get => asset; set => SetProperty(ref asset, value); }

        public void Configure(EntityTypeBuilder<AssetAttributeChoice> entity)
        {
            Configure<AssetAttributeChoice>(entity);
            // Cascade means deleting an asset also deletes its choice values; AssetId is nullable,
            // so a row may exist with no asset.
            entity
                .HasOne(p => p.Asset)
                .WithMany(p => p.ChoiceFields)
                .HasForeignKey(p => p.AssetId)
                .OnDelete(DeleteBehavior.Cascade);
            // Each value row must carry a distinct Uuid; a second row with the same Uuid is
            // rejected when saved.
            entity
                .HasIndex(p => p.Uuid)
                .IsUnique();
            // Left non-unique because many assets can hold the same choice for the same attribute;
            // it serves lookups by attribute, or by attribute and value.
            entity
                .HasIndex(p => new { p.AttributeId, p.ValueId });
        }
    }
}
