/*
 * Adds one priority value to a subscription's Priorities filter, at most once for each
 * subscription.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities;

public class SRSubscriptionPriority : SRSubscriptionOption, IEntityTypeConfiguration<SRSubscriptionPriority>
{
    private PriorityEnum? priorityEnum;

    public PriorityEnum? PriorityEnum { get => priorityEnum; set => SetProperty(ref priorityEnum, value); }

    public void Configure(EntityTypeBuilder<SRSubscriptionPriority> entity)
    {
        base.Configure(entity);
        // The enum is stored by member name rather than number. Renaming a member means older rows
        // no longer match it, while reordering members changes nothing.
        entity.Property(p => p.PriorityEnum).HasConversion<string>();
        entity.HasOne(p => p.Subscription).WithMany(p => p.Priorities).HasForeignKey(p => p.SubscriptionId).OnDelete(DeleteBehavior.ClientNoAction);
        // This index blocks the same priority from being added twice to one subscription.
        entity.HasIndex(p => new { p.SubscriptionId, p.PriorityEnum }).IsUnique();
    }
}
