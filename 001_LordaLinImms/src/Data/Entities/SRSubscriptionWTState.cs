/*
 * Adds one WT state to a subscription's WtStates filter, at most once for each subscription.
 * WTState has no collection of these rows.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRSubscriptionWTState : SRSubscriptionOption, IEntityTypeConfiguration<SRSubscriptionWTState>
{
    private WTState? state;

    public long? StateId { get; set; }
    public WTState? State { get => state; set => SetProperty(ref state, value); }

    public void Configure(EntityTypeBuilder<SRSubscriptionWTState> entity)
    {
        base.Configure(entity);
        entity.HasOne(p => p.Subscription).WithMany(p => p.WtStates).HasForeignKey(p => p.SubscriptionId).OnDelete(DeleteBehavior.ClientNoAction);
        // StateId here refers to WTState, not SRState, even though the property has the same name
        // as in the SR state option.
        entity.HasOne(p => p.State).WithMany().HasForeignKey(p => p.StateId).OnDelete(DeleteBehavior.ClientNoAction);
        entity.HasIndex(p => new { p.SubscriptionId, p.StateId }).IsUnique();
    }
}
