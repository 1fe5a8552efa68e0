/*
 * State entity for invoices, tying InvoiceStateReason and InvoiceLogicalState into EntityState;
 * Configure adds no mapping.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class InvoiceState : EntityState<InvoiceStateReason, InvoiceLogicalState>, IEntityTypeConfiguration<InvoiceState>
{
    
    public void Configure(EntityTypeBuilder<InvoiceState> entity)
    {
    }
}
