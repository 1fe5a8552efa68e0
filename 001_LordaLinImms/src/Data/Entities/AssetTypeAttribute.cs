/*
 * Maps the link between an asset type and an asset attribute, with an optional value owner saved
 * as the enum's name text instead of its number.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Data.Entities
{
    public class AssetTypeAttribute : EavAssociation<AssetAttribute>, IEntityTypeConfiguration<AssetTypeAttribute>
    {
        private AssetType assetType;
        private AssetEavValueOwner? valueOwner;

        public long? AssetTypeId { get; set; }
        
        public AssetType AssetType { get => assetType; set => SetProperty(ref assetType, value); }

        public AssetEavValueOwner? ValueOwner { get => valueOwner; set => SetProperty(ref valueOwner, value); }

        public void Configure(EntityTypeBuilder<AssetTypeAttribute> entity)
        {
            base.Configure(entity);

            // Deleting either the attribute or the asset type also deletes this link row, so no
            // link outlives either end.
            entity.HasOne(p => p.Attribute)
                .WithMany()
                .HasForeignKey(p => p.AttributeId)
                .OnDelete(DeleteBehavior.Cascade);

            entity.HasOne(p => p.AssetType)
                .WithMany()
                .HasForeignKey(p => p.AssetTypeId)
                .OnDelete(DeleteBehavior.Cascade);

            // Because the enum is stored by member name, renaming an AssetEavValueOwner member
            // leaves existing rows holding a name that no longer matches.
            entity.Property(p => p.ValueOwner)
                .HasConversion<string>();
        }
    }
}
