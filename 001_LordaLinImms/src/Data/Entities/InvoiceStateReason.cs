/*
 * Reason entity attached to an InvoiceState through StateReason. It adds Subscriptions: the
 * SRSubscriptionInvoiceStateReason rows whose Reason property points at this reason, paired by
 * InverseProperty. Configure applies only the base mapping.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class InvoiceStateReason : StateReason<InvoiceState>, IEntityTypeConfiguration<InvoiceStateReason>
{
    private ICollection<SRSubscriptionInvoiceStateReason> _Subscriptions;

    [InverseProperty(nameof(SRSubscriptionInvoiceStateReason.Reason))]
    public ICollection<SRSubscriptionInvoiceStateReason> Subscriptions {
        get { return _Subscriptions; }
        set { SetProperty(ref _Subscriptions, value); }
    }
    
    public void Configure(EntityTypeBuilder<InvoiceStateReason> entity)
    {
        base.Configure(entity);
    }
}
