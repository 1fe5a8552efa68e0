/*
 * Registers the asset-side choice set as its own entity type; Configure adds nothing, so its
 * mapping comes from the ChoiceSet base and EF conventions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ReactiveUI;

namespace LordaLin.Imms.Data.Entities
{
    public class AssetAttributeChoiceSet : ChoiceSet, IEntityTypeConfiguration<AssetAttributeChoiceSet>
    {
        public void Configure(EntityTypeBuilder<AssetAttributeChoiceSet> entity)
        {
        }
    }
}
