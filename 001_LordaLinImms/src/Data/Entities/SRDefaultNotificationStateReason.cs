/*
 * Links a default notification to an SRStateReason. Both relations are two-way: the row appears in
 * the notification's Reasons collection and in the reason's Notifications collection. Both foreign
 * keys are nullable and both relations cascade, so deleting either parent deletes the link row,
 * and nothing in this mapping stops duplicate pairs.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

namespace LordaLin.Imms.Data.Entities;

public class SRDefaultNotificationStateReason : EntityWithId, IEntityTypeConfiguration<SRDefaultNotificationStateReason>
{
    private SRDefaultNotification? _notification;
    private SRStateReason? _reason;

    /// <summary>
    /// IMMS_SR_default_notification
    /// </summary>
    public long? NotificationId { get; set; }
    /// <summary>
    /// IMMS_SR_default_notification
    /// </summary>
    public SRDefaultNotification? Notification
    {
        get { return _notification; }
        set { SetProperty(ref _notification, value); }
    }
    /// <summary>
    /// IMMS_SR_state_reason
    /// </summary>
    public long? ReasonId { get; set; }
    /// <summary>
    /// IMMS_SR_state_reason
    /// </summary>
    public SRStateReason? Reason
    {
        get { return _reason; }
        set { SetProperty(ref _reason, value); }
    }

    /// <summary>
    /// Configures the entity of type <see cref="SRDefaultNotificationStateReason"/>.
    /// </summary>
    public void Configure(EntityTypeBuilder<SRDefaultNotificationStateReason> entity)
    {
        Configure<SRDefaultNotificationStateReason>(entity);

        // Base:
        /* Relations */
        entity.HasOne(p => p.Notification)
            .WithMany(p => p!.Reasons)
            .HasForeignKey(p => p.NotificationId)
            .OnDelete(DeleteBehavior.Cascade);
        // Unlike the state link, the reason side has a Notifications collection. Loading a reason
        // with that collection therefore brings back these link rows, and through them their
        // notifications.
        entity.HasOne(p => p.Reason)
            .WithMany(p => p!.Notifications)
            .HasForeignKey(p => p.ReasonId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
