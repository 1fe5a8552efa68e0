/*
 * Records one invoice state change, using the update, state, reason and transition types given to
 * StateUpdateRecord, plus a link to its Invoice. Many records may point at one invoice, and
 * deleting the invoice only nulls their InvoiceId, so the history rows stay.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class InvoiceStateUpdateRecord : StateUpdateRecord<InvoiceStateUpdateRecord, InvoiceUpdate, InvoiceState, InvoiceStateReason, InvoiceMachineTransition>, IEntityTypeConfiguration<InvoiceStateUpdateRecord>
{
    private Invoice _Invoice;

    public long? InvoiceId { get; set; }

    public Invoice Invoice
    {
        get { return _Invoice; }
        set { SetProperty(ref _Invoice, value); }
    }

    public void Configure(EntityTypeBuilder<InvoiceStateUpdateRecord> entity)
    {
        base.Configure(entity);

        entity.HasOne(p => p.Invoice)
            .WithMany()
            .HasForeignKey(p => p.InvoiceId)
            .OnDelete(DeleteBehavior.SetNull);
    }
}
