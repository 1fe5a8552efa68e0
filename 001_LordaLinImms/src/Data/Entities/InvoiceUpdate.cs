/*
 * Invoice-specific update entity whose StateUpdate hides the base one. Reading casts with as, so a
 * base value of another record type reads as null.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class InvoiceUpdate : ImmsEntityUpdate, IEntityTypeConfiguration<InvoiceUpdate>
{
    public new InvoiceStateUpdateRecord StateUpdate
    {
        get { return base.StateUpdate as InvoiceStateUpdateRecord; }
        set { base.StateUpdate = value; }
    }

    public void Configure(EntityTypeBuilder<InvoiceUpdate> entity)
    {
        base.Configure(entity);
    }
}
