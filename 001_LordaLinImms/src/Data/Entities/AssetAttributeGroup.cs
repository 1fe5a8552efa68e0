/*
 * Registers the asset-side attribute group as its own entity type; Configure adds nothing beyond
 * the AttributeGroup base and EF conventions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ReactiveUI;

namespace LordaLin.Imms.Data.Entities
{
    public class AssetAttributeGroup : AttributeGroup, IEntityTypeConfiguration<AssetAttributeGroup>
    {
        public void Configure(EntityTypeBuilder<AssetAttributeGroup> entity)
        {
        }
    }
}
