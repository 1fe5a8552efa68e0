/*
 * Links an SRState to a default notification, one row per state. Both foreign keys are nullable
 * and both relations cascade, so deleting the notification or the state deletes the row. The
 * notification side feeds its States collection, while the state side has no collection of these
 * rows in this mapping. No unique index is declared, so the same notification and state pair can
 * be stored twice.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

namespace LordaLin.Imms.Data.Entities;

public class SRDefaultNotificationState : EntityWithId, IEntityTypeConfiguration<SRDefaultNotificationState>
{
    private SRDefaultNotification? _notification;
    private SRState? _state;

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
    /// IMMS_SR_state
    /// </summary>
    public long? StateId { get; set; }
    /// <summary>
    /// IMMS_SR_state
    /// </summary>
    public SRState? State
    {
        get { return _state; }
        set { SetProperty(ref _state, value); }
    }

    /// <summary>
    /// Configures the entity of type <see cref="SRDefaultNotificationState"/>.
    /// </summary>
    public void Configure(EntityTypeBuilder<SRDefaultNotificationState> entity)
    {
        Configure<SRDefaultNotificationState>(entity);

        // Base:
        /* Relations */
        entity.HasOne(p => p.Notification)
            .WithMany(p => p!.States)
            .HasForeignKey(p => p.NotificationId)
            .OnDelete(DeleteBehavior.Cascade);
        // Cascading from SRState means that removing a state also removes it from each default
        // notification that lists it.
        entity.HasOne(p => p.State)
            .WithMany()
            .HasForeignKey(p => p.StateId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
