/*
 * Maps how an asset type attribute link behaves in each asset state, storing the behavior as its
 * enum name.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities
{
    public class AssetTypeAttributeStateBehavior : EavStateBehavior<AssetTypeAttribute, AssetState>, IEntityTypeConfiguration<AssetTypeAttributeStateBehavior>
    {
        public void Configure(EntityTypeBuilder<AssetTypeAttributeStateBehavior> entity)
        {
            base.Configure(entity);

            entity.HasOne(p => p.Association)
                .WithMany()
                .HasForeignKey(p => p.AssociationId)
                .OnDelete(DeleteBehavior.Cascade);

            entity.Property(p => p.Behavior)
                .HasConversion<string>();

            // Only one behavior row may exist for each pair of link and state, and deleting the
            // link removes all of its rows.
            entity.HasIndex(p => new { p.AssociationId, p.StateId })
              .IsUnique();
        }
    }
}
