/*
 * Adds one SR category to a subscription's Categories filter. The category side keeps no
 * collection of these rows, and the index allows each category once for each subscription.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRSubscriptionSRCategory : SRSubscriptionOption, IEntityTypeConfiguration<SRSubscriptionSRCategory>
{
    private SRCategory? category;

    public long? CategoryId { get; set; }
    public SRCategory? Category { get => category; set => SetProperty(ref category, value); }

    public void Configure(EntityTypeBuilder<SRSubscriptionSRCategory> entity)
    {
        base.Configure(entity);
        entity.HasOne(p => p.Subscription).WithMany(p => p.Categories).HasForeignKey(p => p.SubscriptionId).OnDelete(DeleteBehavior.ClientNoAction);
        // ClientNoAction means that deleting a category while rows still point to it is left to
        // the database foreign key.
        entity.HasOne(p => p.Category).WithMany().HasForeignKey(p => p.CategoryId).OnDelete(DeleteBehavior.ClientNoAction);
        entity.HasIndex(p => new { p.SubscriptionId, p.CategoryId }).IsUnique();
    }
}
