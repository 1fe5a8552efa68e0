/*
 * Declares the logical-state entity for AssetState, reusing LogicalState's members and applying
 * only the base mapping in Configure.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class InventoryLogicalState : LogicalState<AssetState>, IEntityTypeConfiguration<InventoryLogicalState>
{
    public void Configure(EntityTypeBuilder<InventoryLogicalState> entity)
    {
        base.Configure(entity);
    }
}
