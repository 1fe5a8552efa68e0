/*
 * Records how a category attribute behaves in a given SR state. EF Core links each row to its
 * association and removes it when the association is deleted.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRCategoryAttributeStateBehavior : EavStateBehavior<SRCategoryAttribute, SRState>, IEntityTypeConfiguration<SRCategoryAttributeStateBehavior>
{
    public void Configure(EntityTypeBuilder<SRCategoryAttributeStateBehavior> entity)
    {
        Configure<SRCategoryAttributeStateBehavior>(entity);

        // Behavior is stored as its enum member name.
        entity.Property(p => p.Behavior)
            .HasConversion<string>();

        entity.HasOne(p => p.Association)
            .WithMany(p => p.StateBehaviors)
            .HasForeignKey(p => p.AssociationId)
            .OnDelete(DeleteBehavior.Cascade);

        // Unique per association and state, so one attribute link can have only one behavior in
        // each state.
        entity.HasIndex(p => new
            {
                p.AssociationId,
                p.StateId,
            })
            .IsUnique();
    }
}
