/*
 * Links a subscription to an InvoiceStateReason. Unlike the other link types shown here, the
 * reason side has its own Subscriptions collection, and this configuration declares no unique pair
 * index.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class SRSubscriptionInvoiceStateReason : SRSubscriptionOption, 
        IEntityTypeConfiguration<SRSubscriptionInvoiceStateReason>
    {
        private InvoiceStateReason _reason;

        public long? ReasonId { get; set; }

        public InvoiceStateReason Reason
        {
            get => _reason;
            set => SetProperty(ref _reason, value);
        }

        public void Configure(EntityTypeBuilder<SRSubscriptionInvoiceStateReason> entity)
        {
            Configure<SRSubscriptionInvoiceStateReason>(entity);

          entity
            .HasOne(p => p.Subscription)
            .WithMany(p => p.InvoiceStateReasons)
            .HasForeignKey(p => p.SubscriptionId)
            .OnDelete(DeleteBehavior.Cascade);

          // Pairs with InvoiceStateReason.Subscriptions so the link can also be navigated from the
          // reason; deleting a reason deletes these rows.
          entity
              .HasOne(p => p.Reason)
              .WithMany(p => p.Subscriptions)
              .HasForeignKey(p => p.ReasonId)
              .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
