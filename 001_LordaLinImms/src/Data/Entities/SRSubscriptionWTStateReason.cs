/*
 * Adds one WT state reason to a subscription's WtStateReasons filter. It also registers the row in
 * the reason's Subscriptions collection, so it can be reached from both sides.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRSubscriptionWTStateReason : SRSubscriptionOption, IEntityTypeConfiguration<SRSubscriptionWTStateReason>
{
    private WTStateReason? reason;

    public long? ReasonId { get; set; }
    public WTStateReason? Reason { get => reason; set => SetProperty(ref reason, value); }

    public void Configure(EntityTypeBuilder<SRSubscriptionWTStateReason> entity)
    {
        base.Configure(entity);
        entity.HasOne(p => p.Subscription).WithMany(p => p.WtStateReasons).HasForeignKey(p => p.SubscriptionId).OnDelete(DeleteBehavior.ClientNoAction);
        // As with the SR state reason rows, no unique index is declared on subscription and
        // reason, so duplicate pairs are not blocked by the schema.
        entity.HasOne(p => p.Reason).WithMany(p => p.Subscriptions).HasForeignKey(p => p.ReasonId).OnDelete(DeleteBehavior.ClientNoAction);
    }
}
