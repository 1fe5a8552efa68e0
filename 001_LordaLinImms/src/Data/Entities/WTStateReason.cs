/*
 * Specializes StateReason for WTState and adds the collection of subscriptions that point at this
 * reason.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities;

public class WTStateReason : StateReason<WTState>,
    IEntityTypeConfiguration<WTStateReason>
{
    private ICollection<SRSubscriptionWTStateReason>? subscriptions;

    /// <summary>
    /// Names the Reason navigation on SRSubscriptionWTStateReason as this collection's other end,
    /// so EF pairs the two instead of inferring a separate relationship.
    /// </summary>
    [InverseProperty("Reason")]
    public ICollection<SRSubscriptionWTStateReason>? Subscriptions
    {
        get => subscriptions;
        set => SetProperty(ref subscriptions, value);
    }

    public void Configure(EntityTypeBuilder<WTStateReason> entity)
    {
        base.Configure(entity);
    }
}
