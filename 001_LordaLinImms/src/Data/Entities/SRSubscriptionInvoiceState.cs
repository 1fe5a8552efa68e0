/*
 * Links one subscription to one InvoiceState through its InvoiceStates collection. Deleting either
 * the state or the subscription removes the link, and each pair is unique.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class SRSubscriptionInvoiceState : SRSubscriptionOption, 
        IEntityTypeConfiguration<SRSubscriptionInvoiceState>
    {
        private InvoiceState _state;

        public long? StateId { get; set; }

        public InvoiceState State
        {
            get => _state;
            set => SetProperty(ref _state, value);
        }

        public void Configure(EntityTypeBuilder<SRSubscriptionInvoiceState> entity)
        {
            Configure<SRSubscriptionInvoiceState>(entity);

          entity
            .HasOne(p => p.Subscription)
            .WithMany(p => p.InvoiceStates)
            .HasForeignKey(p => p.SubscriptionId)
            .OnDelete(DeleteBehavior.Cascade);

          // InvoiceState has no inverse collection, so the link is navigable only from this side.
          entity
              .HasOne(p => p.State)
              .WithMany()
              .HasForeignKey(p => p.StateId)
              .OnDelete(DeleteBehavior.Cascade);

          // Adding the same invoice state twice to one subscription fails when saved.
          entity
            .HasIndex(p => new { p.SubscriptionId, p.StateId })
            .IsUnique();
        }
    }
}
