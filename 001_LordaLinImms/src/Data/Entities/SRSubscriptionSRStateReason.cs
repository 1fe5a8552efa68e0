/*
 * Adds one SR state reason to a subscription's StateReasons filter. It also registers the row in
 * the reason's own Subscriptions collection, so it can be reached from both sides.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRSubscriptionSRStateReason : SRSubscriptionOption, IEntityTypeConfiguration<SRSubscriptionSRStateReason>
{
    private SRStateReason? reason;

    public long? ReasonId { get; set; }
    public SRStateReason? Reason { get => reason; set => SetProperty(ref reason, value); }

    public void Configure(EntityTypeBuilder<SRSubscriptionSRStateReason> entity)
    {
        base.Configure(entity);
        entity.HasOne(p => p.Subscription).WithMany(p => p.StateReasons).HasForeignKey(p => p.SubscriptionId).OnDelete(DeleteBehavior.ClientNoAction);
        // No unique index is declared on subscription and reason here, so the schema does not stop
        // the same pair being stored twice.
        entity.HasOne(p => p.Reason).WithMany(p => p.Subscriptions).HasForeignKey(p => p.ReasonId).OnDelete(DeleteBehavior.ClientNoAction);
    }
}
