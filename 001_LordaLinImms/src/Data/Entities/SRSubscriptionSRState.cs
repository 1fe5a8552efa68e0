/*
 * Adds one SR state to a subscription's States filter. Each state may appear once for each
 * subscription, and SRState keeps no collection back to these rows.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRSubscriptionSRState : SRSubscriptionOption, IEntityTypeConfiguration<SRSubscriptionSRState>
{
    private SRState? state;

    public long? StateId { get; set; }
    public SRState? State { get => state; set => SetProperty(ref state, value); }

    public void Configure(EntityTypeBuilder<SRSubscriptionSRState> entity)
    {
        base.Configure(entity);
        // Deleting a subscription that still has state rows leaves those rows as they are, and the
        // foreign key with no action rejects the delete.
        entity.HasOne(p => p.Subscription).WithMany(p => p.States).HasForeignKey(p => p.SubscriptionId).OnDelete(DeleteBehavior.ClientNoAction);
        entity.HasOne(p => p.State).WithMany().HasForeignKey(p => p.StateId).OnDelete(DeleteBehavior.ClientNoAction);
        entity.HasIndex(p => new { p.SubscriptionId, p.StateId }).IsUnique();
    }
}
