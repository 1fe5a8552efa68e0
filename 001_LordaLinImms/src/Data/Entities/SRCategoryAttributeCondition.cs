/*
 * Holds a choice condition for one category attribute link. Deleting the link cascades to these
 * rows.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRCategoryAttributeCondition : EavConditionChoice, IEntityTypeConfiguration<SRCategoryAttributeCondition>
{
    public void Configure(EntityTypeBuilder<SRCategoryAttributeCondition> entity)
    {
        Configure<SRCategoryAttributeCondition>(entity);

        // This mirrors the HasMany mapping in SRCategoryAttribute. The cast is needed because
        // Association is declared on the base type.
        entity.HasOne(p => (SRCategoryAttribute)p.Association)
            .WithMany(p => p.ChoiceConditions)
            .HasForeignKey(p => p.AssociationId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
