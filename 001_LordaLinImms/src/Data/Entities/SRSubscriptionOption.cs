/*
 * Base for rows that attach one filter value to a subscription. Each subclass maps Subscription to
 * its own collection and adds its own value and index.
 */
using LordaLin.Imms.Data;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public abstract class SRSubscriptionOption : EntityWithId
{
    private SRSubscription? subscription;

    public long? SubscriptionId { get; set; }
    public SRSubscription? Subscription { get => subscription; set => SetProperty(ref subscription, value); }

    protected void Configure<T>(EntityTypeBuilder<T> entity) where T : SRSubscriptionOption
    {
        base.Configure(entity);
    }
}
