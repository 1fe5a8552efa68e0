/*
 * Logical-state entity for InvoiceState; all members come from LogicalState, and Configure applies
 * just the base mapping.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class InvoiceLogicalState : LogicalState<InvoiceState>, IEntityTypeConfiguration<InvoiceLogicalState>
{
    public void Configure(EntityTypeBuilder<InvoiceLogicalState> entity)
    {
        base.Configure(entity);
    }
}
