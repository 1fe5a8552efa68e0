/*
 * Maps the link between an asset attribute and a contract, using the generic attribute-contract
 * base closed over AssetAttribute.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ReactiveUI;
using System;

namespace LordaLin.Imms.Data.Entities
{
    public class AssetAttributeContract : EavAttributeContract<AssetAttribute>, IEntityTypeConfiguration<AssetAttributeContract>
    {
        public void Configure(EntityTypeBuilder<AssetAttributeContract> entity)
        {
            Configure<AssetAttributeContract>(entity);
            // Deleting an attribute deletes its contract links.
            entity
                .HasOne(p => p.Attribute)
                .WithMany(p => p.Contracts)
                .HasForeignKey(p => p.AttributeId)
                .OnDelete(DeleteBehavior.Cascade);
            // A unique pair means a contract can be linked to the same attribute only once; a
            // duplicate fails when saved.
            entity
                .HasIndex(p => new { p.AttributeId, p.ContractId })
                .IsUnique();
        }
    }
}
