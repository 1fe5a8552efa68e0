/*
 * Adds SR notification and subscription links to the generic state reason bound to SRState; its EF
 * Core configuration only delegates to the shared setup.
 */
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Numerics;

namespace LordaLin.Imms.Data.Entities;

public class SRStateReason : StateReason<SRState>, IEntityTypeConfiguration<SRStateReason>
{
    #region property: Notifications 

    #region member data: Notifications

    private ICollection<SRDefaultNotificationStateReason> notifications;

    #endregion

    #region property definition: Notifications

    /// <summary>
    /// InverseProperty pins this collection to the Reason navigation on
    /// SRDefaultNotificationStateReason, so EF Core pairs the two as one relationship instead of
    /// inferring the pairing.
    /// </summary>
    [InverseProperty(nameof(SRDefaultNotificationStateReason.Reason))]
    public ICollection<SRDefaultNotificationStateReason> Notifications
    {
        get => this.notifications;
        set => this.SetProperty(ref this.notifications, value);
    }

    #endregion

    #endregion
    #region property: Subscriptions 

    #region member data: Subscriptions

    private ICollection<SRSubscriptionSRStateReason> subscriptions;

    #endregion

    #region property definition: Subscriptions

    /// <summary>
    /// Pinned in the same way to SRSubscriptionSRStateReason.Reason, which keeps subscriptions
    /// apart from notifications.
    /// </summary>
    [InverseProperty(nameof(SRSubscriptionSRStateReason.Reason))]
    public ICollection<SRSubscriptionSRStateReason> Subscriptions
    {
        get => this.subscriptions;
        set => this.SetProperty(ref this.subscriptions, value);
    }

    #endregion

    #endregion
    #region method: Configure

    #region method definition: Configure

    public new void Configure(EntityTypeBuilder<SRStateReason> entity)
    {
        this.Configure<SRStateReason>(entity);
    }
    #endregion

    #endregion
}
